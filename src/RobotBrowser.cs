/*
 * Wraps a native browser frame in managed methods that load pages, read the HTML, URL and title,
 * click elements and switch page features on or off. RobotInit, reached through
 * InitializeWorkingSpace, builds and configures the frame and then stores its pointer in
 * _apiInstance. Every other method reads that pointer and forwards to a matching MainFrame_ or
 * CWindowWnd_ call. String arguments are copied into temporary unmanaged ANSI buffers, which are
 * freed after the native call. InitializeWorkingSpace must run first, and Dispose closes the frame
 * through DeleteFrame.
 */
using System;
using System.Runtime.InteropServices;

namespace BrowserKit
{
	[Serializable]
	public partial class RobotBrowser : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Native frame pointer; stays zero until RobotInit finishes, and the methods then return
		/// "", false or nothing instead of calling into the frame.
		/// </summary>
		private IntPtr _apiInstance;
		private string tempStr;
		private string name;
		private string keycode;
		public RobotBrowser()
		{

		}
		/// <summary>
		/// Builds the result with new string over the UTF-16 pointer that the native call returns,
		/// so the caller gets a managed copy. If anything in the try throws, the exception is
		/// dropped and null is returned, not "".
		/// </summary>
		public unsafe string GetHtml()
		{
			try
			{
				MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
				if(frame==null)
					return "";
				return new string(MainFrame_GetHTML(frame));
			}
			catch(System.Exception ex)
			{

			}
			return null;
		}
		/// <summary>
		/// The ANSI copy of url is valid only while MainFrame_SetURL runs, because it is freed
		/// right after that call returns.
		/// </summary>
		public unsafe void SetURL(string url)
		{
			try
			{
				MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
				if (frame == null)
					return;
				sbyte* l_url = (sbyte*)Marshal.StringToHGlobalAnsi(url).ToPointer();
				MainFrame_SetURL(frame, l_url);
				Marshal.FreeHGlobal((IntPtr)l_url);
			}
			catch (System.Exception ex)
			{

			}
		}
		/// <summary>
		/// Works like GetHtml: "" when there is no frame, a managed copy of the URL otherwise, and
		/// null if the try throws.
		/// </summary>
		public unsafe string GetURL()
		{
			try
			{
				MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
				if(frame==null)
					return "";
				return new string(MainFrame_GetURL(frame));
			}
			catch(System.Exception ex)
			{

			}
			return null;
		}
		/// <summary>
		/// Unlike GetHtml and GetURL, this has no try block, so an exception from the native call
		/// reaches the caller.
		/// </summary>
		public unsafe void EnableBox(bool mbBox)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame != null)
			{
				MainFrame_EnableBox(frame, mbBox);
			}
		}
		/// <summary>
		/// With no frame this returns true, so a caller polling before init, or after a failed
		/// init, sees the browser as closed.
		/// </summary>
		public unsafe bool IsClosed()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
			{
				return true;
			}
			return MainFrame_IsClosed(frame);
		}
		public unsafe bool ClickElementById(string id)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
			{
				return false;
			}
			sbyte* l_id = (sbyte*)Marshal.StringToHGlobalAnsi(id).ToPointer();
			bool ret = MainFrame_ClickElementById(frame, l_id);
			Marshal.FreeHGlobal((IntPtr)l_id);
			return ret;
		}
        /// <summary>
        /// className is marshalled as ANSI, as the id is in ClickElementById, and the method
        /// returns whatever the native call reports.
        /// </summary>
        public unsafe bool ClickElementsByClass(string className)
        {
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
            {
                return false;
            }
            sbyte* l_id = (sbyte*)Marshal.StringToHGlobalAnsi(className).ToPointer();
            bool ret = MainFrame_ClickElementsByClass(frame, l_id);
            Marshal.FreeHGlobal((IntPtr)l_id);
            return ret;
        }
        /// <summary>
        /// Writes through the caller's pointers. When there is no frame, *x and *y are left as they
        /// were, so callers should set them first.
        /// </summary>
        public unsafe void GetCursorPosition(int* x, int* y)
        {
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
			MainFrame_GetCursorPosition(frame,x,y);
        }
		public unsafe void SetCursorPosition(int x, int y)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
			MainFrame_SetCursorPosition(frame,x,y);
		}
		public unsafe void SetElementTextById(string id,string text)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
            // Two ANSI buffers are allocated, one for the id and one for the text, and both are
            // freed after the single native call.
            sbyte* l_id = (sbyte*)Marshal.StringToHGlobalAnsi(id).ToPointer();
            sbyte* l_text = (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();
            MainFrame_SetElementTextById(frame, l_id, l_text);
            Marshal.FreeHGlobal((IntPtr)l_id);
            Marshal.FreeHGlobal((IntPtr)l_text);
        }
		public unsafe bool ClickElementByName(string id)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
			{
				return false;
			}
			sbyte* l_id = (sbyte*)Marshal.StringToHGlobalAnsi(id).ToPointer();
			bool ret = MainFrame_ClickElementByName(frame, l_id);
			Marshal.FreeHGlobal((IntPtr)l_id);
			return ret;
		}
		public unsafe bool ClickElementByText(string id)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
			{
				return false;
			}
			// The text is converted twice, since MainFrame_ClickElementByText takes a char*
			// string. First it becomes ANSI through StringToHGlobalAnsi, then mbstowcs widens it.
			// A null id is treated as "".
			sbyte* l_id = (sbyte*)Marshal.StringToHGlobalAnsi(id ?? "").ToPointer();
			// count is the character count plus one for the terminator, and the buffer holds
			// count*2 bytes. For "abc", count is 4, 8 bytes are allocated and mbstowcs writes at
			// most 4 wide chars. For null, count is 1 and only the terminator fits.
			int count = (id == null ? 0 : id.Length) + 1;
			char* lng_id = (char*)malloc((uint)(count * 2));
			mbstowcs(lng_id, l_id, (uint)count);
			bool ret = MainFrame_ClickElementByText(frame, lng_id);
			// The wide buffer came from malloc, so it goes back through free, while the ANSI
			// buffer goes back through FreeHGlobal.
			free(lng_id);
            Marshal.FreeHGlobal((IntPtr)l_id);
			return ret;
		}
		public unsafe bool ClickElementByPoint(int x, int y)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return false;
			return MainFrame_ClickElementByPoint(frame, x, y);
		}
		public unsafe bool Click()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return false;
			return MainFrame_Click(frame);
		}
		/// <summary>
		/// There is no try here, so a throw from MainFrame_GetTitle reaches the caller, unlike in
		/// GetHtml and GetURL.
		/// </summary>
		public unsafe string GetTitle()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if(frame==null)
				return "";
            return new string(MainFrame_GetTitle(frame));
		}
		public unsafe void SetEnableScript(bool val)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
			MainFrame_SetEnableScript(frame,val);
		}
		public unsafe void SetEnableImage(bool val)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
            MainFrame_SetEnableImage(frame, val);
		}
		public unsafe void SetEnableCSS(bool val)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
            MainFrame_SetEnableCSS(frame, val);
		}
		public unsafe void SetEnableDefaultToolTip(bool val)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
            MainFrame_SetEnableDefaultToolTip(frame, val);
		}
		public unsafe void SetEnableBackForward(bool val)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
            MainFrame_SetEnableBackForward(frame, val);
		}
		public unsafe void SetUserAgent(string url)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			sbyte* l_url = (sbyte*)Marshal.StringToHGlobalAnsi(url).ToPointer();
			MainFrame_SetUserAgent(frame, l_url);
			Marshal.FreeHGlobal((IntPtr)l_url);
		}
		public unsafe void SetEnableImageUrl(string str)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			sbyte* l_url = (sbyte*)Marshal.StringToHGlobalAnsi(str).ToPointer();
			MainFrame_SetEnableImageUrl(frame, l_url);
			Marshal.FreeHGlobal((IntPtr)l_url);
		}
		public unsafe void SetSoftInfo(string info)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			sbyte* l_url = (sbyte*)Marshal.StringToHGlobalAnsi(info).ToPointer();
			MainFrame_SetSoftInfo(frame, l_url);
			Marshal.FreeHGlobal((IntPtr)l_url);
		}
		/// <summary>
		/// x is passed through unchanged, and this wrapper does no range check.
		/// </summary>
		public unsafe void SetPageTimeoutSeconds(int x)
		{
            MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
            if (frame == null)
                return;
            MainFrame_SetPageTimeoutSeconds(frame, x);
		}
		public unsafe bool LoadFinished()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame != null)
				return MainFrame_LoadFinished(frame);
			return false;
		}
		public unsafe void DisplayStadu(bool std)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			MainFrame_DisplayStadu(frame, std);
		}
		public unsafe void Close()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			MainFrame_Close(frame);
		}
		/// <summary>
		/// count is forwarded as given. With no frame, the answer is false rather than an error.
		/// </summary>
		public unsafe bool CanGoBack(int count)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return false;
			return MainFrame_CanGoBack(frame, count);
		}
		public unsafe bool GoBack()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return false;
			return MainFrame_GoBack(frame);
		}
		public unsafe bool CanGoForward(int count)
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return false;
			return MainFrame_CanGoForward(frame, count);
		}
		public unsafe bool GoForward()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return false;
			return MainFrame_GoForward(frame);
		}
		public unsafe void Refresh()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			MainFrame_Refresh(frame);
		}
		public unsafe void CancelLoad()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			MainFrame_CancelLoad(frame);
		}
		/// <summary>
		/// Calls MainFrame_Close, the same native call that Close makes, so disposing and closing
		/// have the same effect on the frame.
		/// </summary>
		public unsafe void DeleteFrame()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			MainFrame_Close(frame);
		}
		public unsafe void OnFinalMessage()
		{
			MainFrame* frame = (MainFrame*)_apiInstance.ToPointer();
			if (frame == null)
				return;
			MainFrame_OnFinalMessage(frame);
		}
		public void InitializeWorkingSpace(string url)
		{
			RobotInit(url);
		}
		/// <summary>
		/// Casts the frame pointer straight to CWindowWnd*, as RobotInit does for CenterWindow. The
		/// trailing true is passed through unchanged.
		/// </summary>
		public unsafe void ShowWindow(bool show)
		{
			void* frame = _apiInstance.ToPointer();
			if (frame == null)
				return;
			CWindowWnd_ShowWindow((CWindowWnd*)frame,show,true);
		}
        /// <summary>
        /// Builds and configures the frame, and only at the end publishes it in _apiInstance. Any
        /// exception is swallowed and leaves _apiInstance unchanged, so a failed init looks to
        /// every other method like no init at all.
        /// </summary>
        private unsafe void RobotInit(string url)
		{
			try {
				MainFrame* robot;
				{
					// @new(2984) is paired with MainFrame_Robot. constructed becomes true only
					// after MainFrame_Robot returns, so the finally block passes frame to delete
					// only when that call throws.
					MainFrame* frame = (MainFrame*)@new(2984);
					bool constructed = false;
					try {
					if (frame != null) 
					{
						robot = MainFrame_Robot(frame);
					}
					else
						{
							// A null result from @new leaves robot null, which skips all of the
							// setup below.
							robot = null;
						}
					constructed = true;
					}
					finally {
					if (!constructed)
						delete(frame);
					}
				}
				if (robot != null)
				{
					// ForceRefresh and DisplayStadu are set before MainFrame_Create receives the
					// URL. The calls after Create center the window, run OnFinalMessage, and turn
					// off images, default tooltips and back/forward navigation.
					MainFrame_ForceRefresh(robot, true);
					MainFrame_DisplayStadu(robot, false);
					sbyte* l_url = (sbyte*)Marshal.StringToHGlobalAnsi(url).ToPointer();
					MainFrame_Create(robot, l_url);
					Marshal.FreeHGlobal((IntPtr)l_url);
					CWindowWnd_CenterWindow((CWindowWnd*)robot);
					MainFrame_OnFinalMessage(robot);
					MainFrame_SetEnableImage(robot, false);
					MainFrame_SetEnableDefaultToolTip(robot, false);
					MainFrame_SetEnableBackForward(robot, false);
					// Assigned last, so a throw in any earlier setup call leaves _apiInstance
					// zero, and the public methods keep returning their no-frame results.
					_apiInstance = new IntPtr(robot);
				}
			}
			catch(System.Exception ex)
			{

			}
		}
		/// <summary>
		/// Closes the native frame through DeleteFrame when disposing; with no frame, DeleteFrame
		/// does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				DeleteFrame();
		}
		public void Dispose()
		{
			// Dispose(true) closes the frame through DeleteFrame. SuppressFinalize then tells the
			// garbage collector not to run a finalizer for this object.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
