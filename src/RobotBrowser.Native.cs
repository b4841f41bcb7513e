/*
 * Declares the native entry points that the rest of RobotBrowser calls: the frame's C functions,
 * which take an opaque frame or window pointer as their first argument, and the C runtime's
 * allocation and string conversion functions. Text goes into the frame as byte strings (sbyte*),
 * and most text comes back as UTF-16 (char*). Managed callers must encode strings before a call
 * and decode the returned buffers afterwards, using the msvcrt imports for memory and conversion.
 * Every declaration is extern and private, so only this class can reach the native side.
 */
using System.Runtime.InteropServices;

namespace BrowserKit
{
	/// <summary>
	/// The native half: the frame's C exports from RobotFrame and the C runtime calls from msvcrt.
	/// </summary>
	public unsafe partial class RobotBrowser
	{
		/// <summary>
		/// These empty structs are opaque pointer targets. Managed code never reads their fields;
		/// it only passes pointers of these types back to the native side.
		/// </summary>
		private struct MainFrame { }
		private struct CWindowWnd { }
		private struct HWND__ { }
		/// <summary>
		/// One library name shared by every frame import. The runtime resolves it to the platform's
		/// file name when a function is first called.
		/// </summary>
		private const string Frame = "RobotFrame";
		[DllImport(Frame)] private static extern MainFrame* MainFrame_Robot(MainFrame* frame);
		/// <summary>
		/// Takes the URL as a byte string and returns a native window handle pointer.
		/// </summary>
		[DllImport(Frame)] private static extern HWND__* MainFrame_Create(MainFrame* frame, sbyte* url);
		[DllImport(Frame)] private static extern void MainFrame_ForceRefresh(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_DisplayStadu(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_OnFinalMessage(MainFrame* frame);
		/// <summary>
		/// The window functions take a pointer type distinct from MainFrame, so a frame pointer has
		/// to be cast before it can be passed here.
		/// </summary>
		[DllImport(Frame)] private static extern void CWindowWnd_CenterWindow(CWindowWnd* wnd);
		[DllImport(Frame)] private static extern void CWindowWnd_ShowWindow(CWindowWnd* wnd, bool show, bool takeFocus);
		/// <summary>
		/// These getters return UTF-16 text, because C# char is 16 bits wide. The setters below
		/// take sbyte* byte strings, so text crosses the boundary in a different encoding in each
		/// direction.
		/// </summary>
		[DllImport(Frame)] private static extern char* MainFrame_GetHTML(MainFrame* frame);
		[DllImport(Frame)] private static extern char* MainFrame_GetURL(MainFrame* frame);
		[DllImport(Frame)] private static extern char* MainFrame_GetTitle(MainFrame* frame);
		[DllImport(Frame)] private static extern void MainFrame_SetURL(MainFrame* frame, sbyte* url);
		[DllImport(Frame)] private static extern void MainFrame_SetUserAgent(MainFrame* frame, sbyte* agent);
		[DllImport(Frame)] private static extern void MainFrame_SetEnableImageUrl(MainFrame* frame, sbyte* url);
		[DllImport(Frame)] private static extern void MainFrame_SetSoftInfo(MainFrame* frame, sbyte* info);
		[DllImport(Frame)] private static extern void MainFrame_EnableBox(MainFrame* frame, bool val);
		/// <summary>
		/// These bool returns and parameters use the default DllImport marshalling, a 4-byte Win32
		/// BOOL.
		/// </summary>
		[DllImport(Frame)] private static extern bool MainFrame_IsClosed(MainFrame* frame);
		[DllImport(Frame)] private static extern bool MainFrame_ClickElementById(MainFrame* frame, sbyte* id);
		[DllImport(Frame)] private static extern bool MainFrame_ClickElementsByClass(MainFrame* frame, sbyte* className);
		[DllImport(Frame)] private static extern bool MainFrame_ClickElementByName(MainFrame* frame, sbyte* name);
		/// <summary>
		/// Unlike the id, name and class lookups, the text lookup takes a wide string. Text such as
		/// the tests' "Nächste" therefore arrives as UTF-16.
		/// </summary>
		[DllImport(Frame)] private static extern bool MainFrame_ClickElementByText(MainFrame* frame, char* text);
		[DllImport(Frame)] private static extern bool MainFrame_ClickElementByPoint(MainFrame* frame, int x, int y);
		[DllImport(Frame)] private static extern bool MainFrame_Click(MainFrame* frame);
		/// <summary>
		/// Writes the cursor coordinates through x and y, so both must point to writable ints.
		/// </summary>
		[DllImport(Frame)] private static extern void MainFrame_GetCursorPosition(MainFrame* frame, int* x, int* y);
		[DllImport(Frame)] private static extern void MainFrame_SetCursorPosition(MainFrame* frame, int x, int y);
		[DllImport(Frame)] private static extern void MainFrame_SetElementTextById(MainFrame* frame, sbyte* id, sbyte* text);
		[DllImport(Frame)] private static extern void MainFrame_SetEnableScript(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_SetEnableImage(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_SetEnableCSS(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_SetEnableDefaultToolTip(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_SetEnableBackForward(MainFrame* frame, bool val);
		[DllImport(Frame)] private static extern void MainFrame_SetPageTimeoutSeconds(MainFrame* frame, int seconds);
		[DllImport(Frame)] private static extern bool MainFrame_LoadFinished(MainFrame* frame);
		[DllImport(Frame)] private static extern void MainFrame_Close(MainFrame* frame);
		[DllImport(Frame)] private static extern bool MainFrame_GoBack(MainFrame* frame);
		[DllImport(Frame)] private static extern bool MainFrame_GoForward(MainFrame* frame);
		/// <summary>
		/// count is the number of history steps to check. In the tests, one navigation gives true
		/// for 1 and false for 2.
		/// </summary>
		[DllImport(Frame)] private static extern bool MainFrame_CanGoBack(MainFrame* frame, int count);
		[DllImport(Frame)] private static extern bool MainFrame_CanGoForward(MainFrame* frame, int count);
		[DllImport(Frame)] private static extern void MainFrame_Refresh(MainFrame* frame);
		[DllImport(Frame)] private static extern void MainFrame_CancelLoad(MainFrame* frame);
		/// <summary>
		/// malloc and free come from the same C runtime, so a block taken from one must be released
		/// by the other.
		/// </summary>
		[DllImport("msvcrt")] private static extern void* malloc(nuint size);
		[DllImport("msvcrt")] private static extern void free(void* block);
		/// <summary>
		/// Standard mbstowcs: it converts a multibyte string under the current C locale into at
		/// most count wide characters. It returns the number converted, or (size_t)-1 on an invalid
		/// sequence.
		/// </summary>
		[DllImport("msvcrt")] private static extern nuint mbstowcs(char* dst, sbyte* src, nuint count);
		[DllImport("msvcrt", EntryPoint = "malloc")] private static extern void* @new(nuint size);
		[DllImport("msvcrt", EntryPoint = "free")] private static extern void delete(void* block);
	}
}
