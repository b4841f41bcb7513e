// Stand-in for RobotFrame, the native browser frame (a Windows window with a browser engine),
// which can't run here. It keeps one page in memory, read from a file path or file:// URL:
// no network, no scripts, no rendering. stubs.targets builds it to libRobotFrame.so.
#include <codecvt>
#include <cstring>
#include <fstream>
#include <locale>
#include <new>
#include <regex>
#include <sstream>
#include <string>
#include <vector>
using namespace std;
using Utf16 = wstring_convert<codecvt_utf8_utf16<char16_t>, char16_t>;

struct MainFrame
{
	string url, html, userAgent, imageUrl, softInfo;
	u16string out;
	vector<string> back, forward;
	int x, y, loaded, closed, centred, shown, script, image, css, toolTip, backForward, box, stadu, forceRefresh, timeout;
};
static_assert(sizeof(MainFrame) <= 2984, "RobotInit allocates 2984 bytes for the frame");

static void Load(MainFrame* f, const string& url)
{
	f->url = url;
	ifstream in(url.compare(0, 7, "file://") ? url : url.substr(7), ios::binary);
	stringstream text;
	text << in.rdbuf();
	f->html = text.str();
	f->loaded = in.is_open();
}

static void Go(MainFrame* f, const string& url)
{
	f->back.push_back(f->url);
	f->forward.clear();
	Load(f, url);
}

static const char16_t* Out(MainFrame* f, const string& s)
{
	f->out = Utf16("", u"").from_bytes(s);
	return f->out.c_str();
}

static string Attr(const string& attrs, const string& name)
{
	smatch m;
	return regex_search(attrs, m, regex("\\s" + name + "\\s*=\\s*([\"'])(.*?)\\1")) ? m[2].str() : "";
}

// The first start tag whose attribute attr is val (for class: holds the word val), or whose
// text is val when attr is "".
static bool Find(MainFrame* f, const char* attr, const char* val, smatch& tag)
{
	static const regex tags("<([a-zA-Z][\\w-]*)([^>]*)>\\s*([^<]*?)\\s*(?=<|$)");
	if (!val || !*val)
		return false;
	for (sregex_iterator i(f->html.cbegin(), f->html.cend(), tags), end; i != end; ++i)
	{
		string v = *attr ? Attr((*i)[2], attr) : (*i)[3].str();
		if (strcmp(attr, "class") ? v == val : (" " + v + " ").find(" " + string(val) + " ") != string::npos)
		{
			tag = *i;
			return true;
		}
	}
	return false;
}

// Clicks the first match; one with an href goes there, relative to the page's folder.
static int Click(MainFrame* f, const char* attr, const char* val)
{
	smatch tag;
	if (!Find(f, attr, val, tag))
		return 0;
	string href = Attr(tag[2], "href");
	if (!href.empty())
		Go(f, href[0] == '/' || href.find("://") != string::npos ? href : f->url.substr(0, f->url.rfind('/') + 1) + href);
	return 1;
}

static int Step(MainFrame* f, vector<string>& from, vector<string>& to)
{
	if (!f->backForward || from.empty())
		return 0;
	to.push_back(f->url);
	Load(f, from.back());
	from.pop_back();
	return 1;
}

#define KEEP_INT(N, field) void MainFrame_##N(MainFrame* f, int v) { f->field = v; }
#define KEEP_TEXT(N, field) void MainFrame_##N(MainFrame* f, const char* v) { f->field = v ? v : ""; }

extern "C"
{
MainFrame* MainFrame_Robot(void* block) { return new (block) MainFrame(); }
void* MainFrame_Create(MainFrame* f, const char* url) { Load(f, url ? url : ""); return f; }
void MainFrame_OnFinalMessage(MainFrame*) { }
void CWindowWnd_CenterWindow(MainFrame* f) { f->centred = 1; }
void CWindowWnd_ShowWindow(MainFrame* f, int show, int) { f->shown = show; }
const char16_t* MainFrame_GetHTML(MainFrame* f) { return Out(f, f->html); }
const char16_t* MainFrame_GetURL(MainFrame* f) { return Out(f, f->url); }
const char16_t* MainFrame_GetTitle(MainFrame* f)
{
	smatch m;
	regex_search(f->html, m, regex("<title[^>]*>([^<]*)</title>", regex::icase));
	return Out(f, m[1]);
}
void MainFrame_SetURL(MainFrame* f, const char* url) { Go(f, url ? url : ""); }
int MainFrame_LoadFinished(MainFrame* f) { return f->loaded; }
int MainFrame_ClickElementById(MainFrame* f, const char* id) { return Click(f, "id", id); }
int MainFrame_ClickElementsByClass(MainFrame* f, const char* name) { return Click(f, "class", name); }
int MainFrame_ClickElementByName(MainFrame* f, const char* name) { return Click(f, "name", name); }
int MainFrame_ClickElementByText(MainFrame* f, const char16_t* text)
{
	return Click(f, "", Utf16().to_bytes(text).c_str());
}
void MainFrame_SetElementTextById(MainFrame* f, const char* id, const char* text)
{
	smatch tag;
	if (Find(f, "id", id, tag))
		f->html.replace(tag[2].first, tag[2].second, " value=\"" + string(text ? text : "") + "\""
			+ regex_replace(tag[2].str(), regex("\\svalue\\s*=\\s*([\"']).*?\\1"), ""));
}
void MainFrame_GetCursorPosition(MainFrame* f, int* x, int* y) { *x = f->x; *y = f->y; }
void MainFrame_SetCursorPosition(MainFrame* f, int x, int y) { f->x = x; f->y = y; }
int MainFrame_Click(MainFrame* f) { return f->loaded; }
int MainFrame_ClickElementByPoint(MainFrame* f, int x, int y) { MainFrame_SetCursorPosition(f, x, y); return MainFrame_Click(f); }
int MainFrame_GoBack(MainFrame* f) { return Step(f, f->back, f->forward); }
int MainFrame_GoForward(MainFrame* f) { return Step(f, f->forward, f->back); }
int MainFrame_CanGoBack(MainFrame* f, int count) { return f->backForward && (int)f->back.size() >= count; }
int MainFrame_CanGoForward(MainFrame* f, int count) { return f->backForward && (int)f->forward.size() >= count; }
void MainFrame_Refresh(MainFrame* f) { Load(f, f->url); }
void MainFrame_CancelLoad(MainFrame* f) { f->loaded = 0; }
void MainFrame_Close(MainFrame* f) { f->closed = 1; }
int MainFrame_IsClosed(MainFrame* f) { return f->closed; }
KEEP_INT(SetEnableScript, script) KEEP_INT(SetEnableImage, image) KEEP_INT(SetEnableCSS, css)
KEEP_INT(SetEnableDefaultToolTip, toolTip) KEEP_INT(SetEnableBackForward, backForward) KEEP_INT(EnableBox, box)
KEEP_INT(DisplayStadu, stadu) KEEP_INT(ForceRefresh, forceRefresh) KEEP_INT(SetPageTimeoutSeconds, timeout)
KEEP_TEXT(SetUserAgent, userAgent) KEEP_TEXT(SetEnableImageUrl, imageUrl) KEEP_TEXT(SetSoftInfo, softInfo)
}
