/*
 * Tests RobotBrowser against small HTML files written into a temporary directory. The constructor
 * creates the files, Dispose deletes the directory, and Open builds a browser by calling
 * InitializeWorkingSpace before any other call. xUnit creates a fresh class instance for each
 * test, so every test gets its own directory and pages. The tests cover loading, navigation,
 * element clicks, cursor and point clicks, field editing, history, option setters and window
 * lifetime. NoFrame checks that every call on a browser that never loaded a page returns empty or
 * false values and does not throw.
 */
using System;
using System.IO;
using Xunit;

namespace BrowserKit.Tests
{
	public class RobotBrowserTests : IDisposable
	{
		/// <summary>
		/// A new temporary directory per instance keeps the pages of one test apart from those of
		/// any other.
		/// </summary>
		private readonly string dir = Directory.CreateTempSubdirectory().FullName;
		private readonly string a, b;

		public RobotBrowserTests()
		{
			// One anchor carries a matching id, name, class and non-ASCII text, so each click
			// locator in ClickElements hits the same link to b.html. The input gives FillField
			// something to edit.
			a = Page("a.html", "<html><head><title>Page A</title></head><body><a id=\"next\" name=\"go\" class=\"link main\" href=\"b.html\">Nächste</a><input id=\"field\" value=\"old\"></body></html>");
			b = Page("b.html", "<title>Page B</title>");
		}

		/// <summary>
		/// A recursive delete also removes the b.html that History overwrites.
		/// </summary>
		public void Dispose() => Directory.Delete(dir, true);

		/// <summary>
		/// Returns the absolute path, which the tests use as a URL without a scheme.
		/// </summary>
		private string Page(string name, string html)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, html);
			return path;
		}

		/// <summary>
		/// InitializeWorkingSpace must come first; NoFrame covers a browser that skips it.
		/// </summary>
		private RobotBrowser Open(string url)
		{
			var browser = new RobotBrowser();
			browser.InitializeWorkingSpace(url);
			return browser;
		}

		[Fact]
		public void OpenPage()
		{
			var browser = Open(a);
			// GetURL echoes the plain path unchanged, and GetHtml must equal the file's text
			// exactly.
			Assert.Equal(a, browser.GetURL());
			Assert.Equal("Page A", browser.GetTitle());
			Assert.Equal(File.ReadAllText(a), browser.GetHtml());
			Assert.True(browser.LoadFinished());
		}

		[Fact]
		public void Navigate()
		{
			var browser = Open(a);
			browser.SetURL("file://" + b);
			Assert.Equal("file://" + b, browser.GetURL());
			Assert.Equal("Page B", browser.GetTitle());
			Assert.True(browser.LoadFinished());
			// A missing file yields empty HTML and title and an unfinished load.
			browser.SetURL(Path.Combine(dir, "missing.html"));
			Assert.Equal("", browser.GetHtml());
			Assert.Equal("", browser.GetTitle());
			Assert.False(browser.LoadFinished());
		}

		[Fact]
		public void ClickElements()
		{
			// Each locator is paired with its matching value. The misses include null, an empty
			// string, and the fragments "mai" and "ext" of "main" and "next", so partial matches
			// must not click.
			var clicks = new (Func<RobotBrowser, string, bool> click, string present)[] {
				((r, v) => r.ClickElementById(v), "next"), ((r, v) => r.ClickElementByName(v), "go"),
				((r, v) => r.ClickElementsByClass(v), "main"), ((r, v) => r.ClickElementByText(v), "Nächste") };
			foreach (var (click, present) in clicks)
			{
				// A fresh browser per locator, since a successful click navigates away to b.
				var browser = Open(a);
				foreach (string missing in new[] { "missing", "", null, "mai", "ext" })
					Assert.False(click(browser, missing));
				Assert.True(click(browser, present));
				Assert.Equal(b, browser.GetURL());
			}
		}

		[Fact]
		public unsafe void CursorAndPoint()
		{
			var browser = Open(a);
			int x, y;
			// The position set here is read back through pointers to the stack variables.
			browser.SetCursorPosition(3, 4);
			browser.GetCursorPosition(&x, &y);
			Assert.Equal((3, 4), (x, y));
			Assert.True(browser.Click());
			// A point click also moves the cursor, as the (5, 6) read-back shows.
			Assert.True(browser.ClickElementByPoint(5, 6));
			browser.GetCursorPosition(&x, &y);
			Assert.Equal((5, 6), (x, y));
			// After navigating to a missing relative page, Click reports false.
			browser.SetURL("missing.html");
			Assert.False(browser.Click());
		}

		[Fact]
		public void FillField()
		{
			var browser = Open(a);
			browser.SetElementTextById("field", "hello");
			// The expected markup lists value before id, so the assertion relies on the attribute
			// order the browser serializes.
			Assert.Contains("<input value=\"hello\" id=\"field\">", browser.GetHtml());
		}

		[Fact]
		public void History()
		{
			var browser = Open(a);
			browser.SetURL(b);
			// With back/forward disabled, history looks empty. Enabling it afterwards exposes the
			// earlier step a, so exactly one back step exists: CanGoBack(1) is true and
			// CanGoBack(2) is false.
			Assert.False(browser.CanGoBack(1));
			Assert.False(browser.GoBack());
			browser.SetEnableBackForward(true);
			Assert.True(browser.CanGoBack(1));
			Assert.False(browser.CanGoBack(2));
			Assert.False(browser.CanGoForward(1));
			Assert.True(browser.GoBack());
			Assert.Equal(a, browser.GetURL());
			Assert.True(browser.CanGoForward(1));
			Assert.True(browser.GoForward());
			Assert.Equal(b, browser.GetURL());
			Assert.False(browser.GoForward());
			// Rewriting b.html makes Refresh reload from disk, so the title changes.
			Page("b.html", "<title>Changed</title>");
			browser.Refresh();
			Assert.Equal("Changed", browser.GetTitle());
			browser.CancelLoad();
			Assert.False(browser.LoadFinished());
		}

		[Fact]
		public void SetOptions()
		{
			var browser = Open(a);
			// Only checks that changing options after the load leaves the page title readable.
			browser.SetEnableScript(false);
			browser.SetEnableImage(true);
			browser.SetEnableCSS(false);
			browser.SetEnableDefaultToolTip(true);
			browser.SetUserAgent("BrowserKit");
			browser.SetEnableImageUrl("*.png");
			browser.SetSoftInfo("tests");
			browser.SetPageTimeoutSeconds(5);
			browser.EnableBox(true);
			browser.DisplayStadu(true);
			Assert.Equal("Page A", browser.GetTitle());
		}

		[Fact]
		public void Window()
		{
			var browser = Open(a);
			browser.ShowWindow(true);
			Assert.False(browser.IsClosed());
			browser.Close();
			Assert.True(browser.IsClosed());
			// Dispose alone must also leave the browser closed.
			var disposed = Open(a);
			disposed.Dispose();
			Assert.True(disposed.IsClosed());
		}

		[Fact]
		public unsafe void NoFrame()
		{
			// Without InitializeWorkingSpace, getters return "", boolean calls return false, and
			// IsClosed is true.
			var browser = new RobotBrowser();
			Assert.Equal("", browser.GetHtml());
			Assert.Equal("", browser.GetURL());
			Assert.Equal("", browser.GetTitle());
			Assert.False(browser.ClickElementById("next") || browser.ClickElementByName("go") || browser.ClickElementsByClass("link") || browser.ClickElementByText("Next"));
			Assert.False(browser.LoadFinished());
			Assert.True(browser.IsClosed());
			Assert.False(browser.Click() || browser.ClickElementByPoint(1, 2) || browser.CanGoBack(1) || browser.GoBack() || browser.CanGoForward(1) || browser.GoForward());
			int x = 3, y = 4;
			// The cursor values stay at 3 and 4, because nothing is written without a frame.
			browser.GetCursorPosition(&x, &y);
			Assert.Equal((3, 4), (x, y));
			browser.SetURL("a.html");
			browser.SetCursorPosition(1, 2);
			browser.SetElementTextById("field", "text");
			browser.SetEnableScript(true);
			browser.SetEnableImage(true);
			browser.SetEnableCSS(true);
			browser.SetEnableDefaultToolTip(true);
			browser.SetEnableBackForward(true);
			browser.SetUserAgent("BrowserKit");
			browser.SetEnableImageUrl("*.png");
			browser.SetSoftInfo("tests");
			browser.SetPageTimeoutSeconds(5);
			browser.DisplayStadu(true);
			browser.Refresh();
			browser.CancelLoad();
			// Every remaining call, including DeleteFrame followed by Dispose, must complete
			// without throwing.
			browser.OnFinalMessage();
			browser.ShowWindow(true);
			browser.Close();
			browser.DeleteFrame();
			browser.Dispose();
		}
	}
}
