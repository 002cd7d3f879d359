/*
 * win32stub.c - stand-in for Windows' window manager (user32), process and thread list
 * (kernel32 toolhelp) and oleacc, for the WebDriver assembly running under Mono on Linux.
 *
 * WebDriver.dll.config maps user32.dll, kernel32.dll and oleacc.dll to this library, so the
 * imports of WebEcs.NativeWin32 and the IE stand-in (stubs/ie) land here. It keeps one window
 * table for the process: handle, class, text, parent, owner thread, control id, visible flag
 * and dialog result. Strings are UTF-8 char* (Mono marshals CharSet.Ansi/Auto so on Linux).
 *
 * What it does, as Windows does for these calls:
 *  - FindWindowEx searches the direct children of a parent (NULL parent: top-level windows),
 *    after a given child, by class (NULL or "" is any class) and text (NULL is any text, "" only
 *    an empty text); names compare without case.
 *  - WM_SETTEXT / WM_GETTEXT set and read the text.
 *  - WM_LBUTTONDOWN then WM_LBUTTONUP on a "Button" sends WM_COMMAND (MAKEWPARAM(id, BN_CLICKED),
 *    button) to its parent.
 *  - WM_COMMAND IDOK / IDCANCEL, or WM_CLOSE (IDCANCEL), to a top-level dialog ("#32770") ends
 *    it: the id becomes its result (GetWindowLong(hDlg, 0)), it is hidden, and searches and
 *    enumerations no longer list it or its children. Calls by handle still answer until its
 *    creator calls DestroyWindow.
 *  - Foreground calls keep one foreground window; GetCurrentThreadId is the Linux thread id.
 *  - Toolhelp snapshots read /proc. A Mono (or dotnet/testhost) process is listed by the name
 *    of the .exe (or .dll) it runs, e.g. "EvnoLix.exe". A snapshot holds the processes, and
 *    their threads when TH32CS_SNAPTHREAD (4) is asked for.
 *  - A window holds no HTML document: SendMessageTimeout answers 0, ObjectFromLresult fails.
 *
 * Build: gcc -shared -fPIC -o libwin32stub.so win32stub.c -lpthread
 */

#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <strings.h>
#include <unistd.h>
#include <dirent.h>
#include <ctype.h>
#include <sys/syscall.h>

#define EXPORT __attribute__((visibility("default")))

typedef int BOOL;
typedef void *HWND;
typedef void *HANDLE;
typedef int (*ENUMPROC)(HWND hWnd, intptr_t lParam);

#define WM_SETTEXT		0x000C
#define WM_GETTEXT		0x000D
#define WM_CLOSE		0x0010
#define WM_COMMAND		0x0111
#define WM_LBUTTONDOWN	0x0201
#define WM_LBUTTONUP	0x0202

#define BN_CLICKED		0
#define IDOK			1
#define IDCANCEL		2

#define SW_HIDE			0
#define WS_VISIBLE		0x10000000u

#define DWL_MSGRESULT	0
#define GWL_STYLE		(-16)
#define GWL_ID			(-12)

#define INVALID_HANDLE_VALUE	((HANDLE)(intptr_t)-1)
#define E_FAIL					((int)0x80004005)

/*----------------------------------------------------------------------------------------*/
/* Window table                                                                            */
/*----------------------------------------------------------------------------------------*/

typedef struct WND
{
	intptr_t	hWnd;
	char		szClass[256];
	char		*pszText;
	intptr_t	hParent;
	int			iThreadId;
	int			iCtrlId;
	unsigned	uStyle;
	int			bVisible;
	int			bEnded;
	int			bPressed;
	int			iResult;
} WND;

static pthread_mutex_t	g_mxTable;
static pthread_once_t	g_onceTable = PTHREAD_ONCE_INIT;
static WND				**g_apWnd;
static int				g_iWndCount;
static int				g_iWndAlloc;
static intptr_t			g_hNextWnd = 0x10000;
static intptr_t			g_hForeground;

static void InitTable(void)
{
	pthread_mutexattr_t attr;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&g_mxTable, &attr);
	pthread_mutexattr_destroy(&attr);
}

static void Lock(void)
{
	pthread_once(&g_onceTable, InitTable);
	pthread_mutex_lock(&g_mxTable);
}

static void Unlock(void)
{
	pthread_mutex_unlock(&g_mxTable);
}

static WND *FindWnd(HWND hWnd)
{
	intptr_t h = (intptr_t)hWnd;
	int i;
	if (h == 0)
		return NULL;
	for (i = 0; i < g_iWndCount; ++i)
		if (g_apWnd[i]->hWnd == h)
			return g_apWnd[i];
	return NULL;
}

/* Listed: neither the window nor any of its ancestors is an ended dialog. */
static int IsListed(WND *pWnd)
{
	while (pWnd != NULL)
	{
		if (pWnd->bEnded)
			return 0;
		if (pWnd->hParent == 0)
			return 1;
		pWnd = FindWnd((HWND)pWnd->hParent);
	}
	return 0;
}

static int GetTid(void)
{
	return (int)syscall(SYS_gettid);
}

static void SetText(WND *pWnd, const char *pszText)
{
	free(pWnd->pszText);
	pWnd->pszText = strdup(pszText != NULL ? pszText : "");
}

/* Copies a UTF-8 string into a buffer of iMax bytes without cutting a character in two. */
static int CopyText(char *pszBuf, int iMax, const char *pszText)
{
	int iLen;
	if (pszBuf == NULL || iMax <= 0)
		return 0;
	iLen = (int)strlen(pszText);
	if (iLen > iMax - 1)
	{
		iLen = iMax - 1;
		while (iLen > 0 && ((unsigned char)pszText[iLen] & 0xC0) == 0x80)
			--iLen;
	}
	memcpy(pszBuf, pszText, iLen);
	pszBuf[iLen] = 0;
	return iLen;
}

static int IsDialog(WND *pWnd)
{
	return pWnd->hParent == 0 && strcasecmp(pWnd->szClass, "#32770") == 0;
}

static void EndDialogWnd(WND *pWnd, int iResult)
{
	if (pWnd->bEnded)
		return;
	pWnd->bEnded   = 1;
	pWnd->bVisible = 0;
	pWnd->iResult  = iResult;
	if (g_hForeground == pWnd->hWnd)
		g_hForeground = 0;
}

static intptr_t TopLevelOf(WND *pWnd)
{
	while (pWnd != NULL && pWnd->hParent != 0)
		pWnd = FindWnd((HWND)pWnd->hParent);
	return pWnd != NULL ? pWnd->hWnd : 0;
}

/* Runs one message; the caller holds the lock. */
static intptr_t RunMessage(WND *pWnd, unsigned uMsg, uintptr_t wParam, intptr_t lParam)
{
	switch (uMsg)
	{
	case WM_SETTEXT:
		SetText(pWnd, (const char *)lParam);
		return 1;

	case WM_GETTEXT:
		return CopyText((char *)lParam, (int)(unsigned)wParam, pWnd->pszText);

	case WM_LBUTTONDOWN:
		if (strcasecmp(pWnd->szClass, "Button") == 0)
			pWnd->bPressed = 1;
		return 0;

	case WM_LBUTTONUP:
		if (strcasecmp(pWnd->szClass, "Button") == 0 && pWnd->bPressed)
		{
			WND *pParent;
			pWnd->bPressed = 0;
			pParent = FindWnd((HWND)pWnd->hParent);
			if (pParent != NULL)
			{
				uintptr_t wCmd = ((uintptr_t)(BN_CLICKED & 0xFFFF) << 16) | ((unsigned)pWnd->iCtrlId & 0xFFFF);
				RunMessage(pParent, WM_COMMAND, wCmd, pWnd->hWnd);
			}
		}
		return 0;

	case WM_COMMAND:
		if (IsDialog(pWnd))
		{
			int iId = (int)((unsigned)wParam & 0xFFFF);
			if (iId == IDOK || iId == IDCANCEL)
				EndDialogWnd(pWnd, iId);
		}
		return 0;

	case WM_CLOSE:
		if (IsDialog(pWnd))
			EndDialogWnd(pWnd, IDCANCEL);
		return 0;
	}
	return 0;
}

/*----------------------------------------------------------------------------------------*/
/* user32: creating and destroying windows                                                 */
/*----------------------------------------------------------------------------------------*/

EXPORT HWND CreateWindowEx(unsigned dwExStyle, const char *lpClassName, const char *lpWindowName,
	unsigned dwStyle, int x, int y, int nWidth, int nHeight, HWND hWndParent, HWND hMenu,
	HANDLE hInstance, void *lpParam)
{
	WND *pWnd;
	intptr_t h;

	if (lpClassName == NULL)
		return NULL;

	Lock();
	if (hWndParent != NULL && FindWnd(hWndParent) == NULL)
	{
		Unlock();
		return NULL;
	}

	pWnd = (WND *)calloc(1, sizeof(WND));
	if ((uintptr_t)lpClassName < 0x10000)
		snprintf(pWnd->szClass, sizeof(pWnd->szClass), "#%u", (unsigned)(uintptr_t)lpClassName);
	else
		CopyText(pWnd->szClass, sizeof(pWnd->szClass), lpClassName);
	SetText(pWnd, lpWindowName);
	pWnd->hParent   = (intptr_t)hWndParent;
	pWnd->iThreadId = GetTid();
	pWnd->iCtrlId   = hWndParent != NULL ? (int)(intptr_t)hMenu : 0;
	pWnd->uStyle    = dwStyle;
	/* A top-level dialog shows at once, as DialogBox shows it; other windows need WS_VISIBLE. */
	pWnd->bVisible  = (dwStyle & WS_VISIBLE) != 0 || IsDialog(pWnd);

	if (g_iWndCount == g_iWndAlloc)
	{
		g_iWndAlloc = g_iWndAlloc ? g_iWndAlloc * 2 : 64;
		g_apWnd = (WND **)realloc(g_apWnd, g_iWndAlloc * sizeof(WND *));
	}
	h = g_hNextWnd;
	g_hNextWnd += 4;
	pWnd->hWnd = h;
	g_apWnd[g_iWndCount++] = pWnd;
	Unlock();

	return (HWND)h;
}

static void DestroyTree(intptr_t h)
{
	int i;
	for (i = 0; i < g_iWndCount; )
	{
		if (g_apWnd[i]->hParent == h)
		{
			DestroyTree(g_apWnd[i]->hWnd);
			i = 0;
		}
		else
			++i;
	}
	for (i = 0; i < g_iWndCount; ++i)
	{
		if (g_apWnd[i]->hWnd == h)
		{
			free(g_apWnd[i]->pszText);
			free(g_apWnd[i]);
			memmove(&g_apWnd[i], &g_apWnd[i + 1], (g_iWndCount - i - 1) * sizeof(WND *));
			--g_iWndCount;
			break;
		}
	}
	if (g_hForeground == h)
		g_hForeground = 0;
}

EXPORT BOOL DestroyWindow(HWND hWnd)
{
	BOOL bOk = 0;
	Lock();
	if (FindWnd(hWnd) != NULL)
	{
		DestroyTree((intptr_t)hWnd);
		bOk = 1;
	}
	Unlock();
	return bOk;
}

/*----------------------------------------------------------------------------------------*/
/* user32: finding and reading windows                                                     */
/*----------------------------------------------------------------------------------------*/

EXPORT HWND FindWindowEx(HWND hwndParent, HWND hwndChildAfter, const char *lpszClass, const char *lpszWindow)
{
	intptr_t hParent = (intptr_t)hwndParent;
	intptr_t hFound  = 0;
	int i = 0;

	Lock();
	if (hParent != 0)
	{
		WND *pParent = FindWnd(hwndParent);
		if (pParent == NULL || !IsListed(pParent))
		{
			Unlock();
			return NULL;
		}
	}
	if (hwndChildAfter != NULL)
	{
		WND *pAfter = FindWnd(hwndChildAfter);
		if (pAfter == NULL || pAfter->hParent != hParent)
		{
			Unlock();
			return NULL;
		}
		while (g_apWnd[i] != pAfter)
			++i;
		++i;
	}
	for (; i < g_iWndCount; ++i)
	{
		WND *pWnd = g_apWnd[i];
		if (pWnd->hParent != hParent || pWnd->bEnded)
			continue;
		if (lpszClass != NULL && lpszClass[0] != 0 && strcasecmp(pWnd->szClass, lpszClass) != 0)
			continue;
		if (lpszWindow != NULL && strcasecmp(pWnd->pszText, lpszWindow) != 0)
			continue;
		hFound = pWnd->hWnd;
		break;
	}
	Unlock();
	return (HWND)hFound;
}

EXPORT int GetWindowText(HWND hWnd, char *lpString, int nMaxCount)
{
	int iLen;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	iLen = CopyText(lpString, nMaxCount, pWnd != NULL ? pWnd->pszText : "");
	Unlock();
	return iLen;
}

EXPORT int GetClassName(HWND hWnd, char *lpClassName, int nMaxCount)
{
	int iLen;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	iLen = CopyText(lpClassName, nMaxCount, pWnd != NULL ? pWnd->szClass : "");
	Unlock();
	return iLen;
}

EXPORT HWND GetParent(HWND hWnd)
{
	intptr_t h;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	h = pWnd != NULL ? pWnd->hParent : 0;
	Unlock();
	return (HWND)h;
}

EXPORT BOOL IsWindow(HWND hWnd)
{
	BOOL b;
	Lock();
	b = FindWnd(hWnd) != NULL;
	Unlock();
	return b;
}

EXPORT BOOL IsWindowVisible(HWND hWnd)
{
	BOOL b = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	while (pWnd != NULL && pWnd->bVisible)
	{
		if (pWnd->hParent == 0)
		{
			b = 1;
			break;
		}
		pWnd = FindWnd((HWND)pWnd->hParent);
	}
	Unlock();
	return b;
}

EXPORT int GetDlgCtrlID(HWND hWnd)
{
	int iId;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	iId = pWnd != NULL ? pWnd->iCtrlId : 0;
	Unlock();
	return iId;
}

EXPORT int GetWindowLong(HWND hWnd, int nIndex)
{
	int iValue = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	if (pWnd != NULL)
	{
		if (nIndex == DWL_MSGRESULT)
			iValue = pWnd->iResult;
		else if (nIndex == GWL_ID)
			iValue = pWnd->iCtrlId;
		else if (nIndex == GWL_STYLE)
			iValue = (int)(pWnd->uStyle | (pWnd->bVisible ? WS_VISIBLE : 0));
	}
	Unlock();
	return iValue;
}

/* Takes the handles under the lock, then calls back without it, skipping windows gone since. */
static BOOL CallBackEach(intptr_t *ahWnd, int iCount, ENUMPROC lpfn, intptr_t lParam)
{
	int i;
	for (i = 0; i < iCount; ++i)
	{
		WND *pWnd;
		int bListed;
		Lock();
		pWnd = FindWnd((HWND)ahWnd[i]);
		bListed = pWnd != NULL && IsListed(pWnd);
		Unlock();
		if (bListed && !lpfn((HWND)ahWnd[i], lParam))
			return 0;
	}
	return 1;
}

EXPORT BOOL EnumThreadWindows(unsigned dwThreadId, ENUMPROC lpfn, intptr_t lParam)
{
	intptr_t *ahWnd;
	int iCount = 0, i;
	BOOL bAll;

	if (lpfn == NULL)
		return 0;
	Lock();
	ahWnd = (intptr_t *)malloc((g_iWndCount + 1) * sizeof(intptr_t));
	for (i = 0; i < g_iWndCount; ++i)
	{
		WND *pWnd = g_apWnd[i];
		if (pWnd->hParent == 0 && !pWnd->bEnded && (unsigned)pWnd->iThreadId == dwThreadId)
			ahWnd[iCount++] = pWnd->hWnd;
	}
	Unlock();

	bAll = CallBackEach(ahWnd, iCount, lpfn, lParam);
	free(ahWnd);
	return iCount > 0 && bAll;
}

static void AddDescendants(intptr_t hParent, intptr_t *ahWnd, int *piCount)
{
	int i;
	for (i = 0; i < g_iWndCount; ++i)
	{
		WND *pWnd = g_apWnd[i];
		if (pWnd->hParent == hParent && !pWnd->bEnded)
		{
			ahWnd[(*piCount)++] = pWnd->hWnd;
			AddDescendants(pWnd->hWnd, ahWnd, piCount);
		}
	}
}

EXPORT BOOL EnumChildWindows(HWND hWndParent, ENUMPROC lpEnumFunc, intptr_t lParam)
{
	intptr_t *ahWnd;
	int iCount = 0, i;

	if (lpEnumFunc == NULL)
		return 0;
	Lock();
	ahWnd = (intptr_t *)malloc((g_iWndCount + 1) * sizeof(intptr_t));
	if (hWndParent == NULL)
	{
		/* As EnumWindows: the top-level windows. */
		for (i = 0; i < g_iWndCount; ++i)
			if (g_apWnd[i]->hParent == 0 && !g_apWnd[i]->bEnded)
				ahWnd[iCount++] = g_apWnd[i]->hWnd;
	}
	else
	{
		WND *pParent = FindWnd(hWndParent);
		if (pParent != NULL && IsListed(pParent))
			AddDescendants(pParent->hWnd, ahWnd, &iCount);
	}
	Unlock();

	CallBackEach(ahWnd, iCount, lpEnumFunc, lParam);
	free(ahWnd);
	return 1;
}

/*----------------------------------------------------------------------------------------*/
/* user32: messages                                                                        */
/*----------------------------------------------------------------------------------------*/

EXPORT intptr_t SendMessage(HWND hWnd, unsigned Msg, uintptr_t wParam, intptr_t lParam)
{
	intptr_t lResult = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	if (pWnd != NULL)
		lResult = RunMessage(pWnd, Msg, wParam, lParam);
	Unlock();
	return lResult;
}

/* Acts at once, as a SendMessage. */
EXPORT BOOL PostMessage(HWND hWnd, unsigned Msg, uintptr_t wParam, intptr_t lParam)
{
	BOOL bOk = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	if (pWnd != NULL)
	{
		RunMessage(pWnd, Msg, wParam, lParam);
		bOk = 1;
	}
	Unlock();
	return bOk;
}

EXPORT intptr_t SendMessageTimeout(HWND hWnd, unsigned Msg, uintptr_t wParam, intptr_t lParam,
	unsigned fuFlags, unsigned uTimeout, uintptr_t *lpdwResult)
{
	intptr_t lResult = 0;
	intptr_t bOk = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	if (pWnd != NULL)
	{
		/* Registered messages (WM_HTML_GETOBJECT among them) get 0: no window holds a document. */
		if (Msg < 0xC000)
			lResult = RunMessage(pWnd, Msg, wParam, lParam);
		bOk = 1;
	}
	Unlock();
	if (lpdwResult != NULL)
		*lpdwResult = (uintptr_t)lResult;
	return bOk;
}

static char		**g_apszMessage;
static int		g_iMessageCount;

EXPORT unsigned RegisterWindowMessage(const char *lpString)
{
	unsigned uMsg = 0;
	int i;
	if (lpString == NULL || lpString[0] == 0)
		return 0;
	Lock();
	for (i = 0; i < g_iMessageCount; ++i)
		if (strcasecmp(g_apszMessage[i], lpString) == 0)
			break;
	if (i == g_iMessageCount && g_iMessageCount < 0x4000)
	{
		g_apszMessage = (char **)realloc(g_apszMessage, (g_iMessageCount + 1) * sizeof(char *));
		g_apszMessage[g_iMessageCount++] = strdup(lpString);
	}
	if (i < g_iMessageCount)
		uMsg = 0xC000 + (unsigned)i;
	Unlock();
	return uMsg;
}

/*----------------------------------------------------------------------------------------*/
/* user32: foreground and input                                                            */
/*----------------------------------------------------------------------------------------*/

EXPORT HWND GetForegroundWindow(void)
{
	intptr_t h = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd((HWND)g_hForeground);
	if (pWnd != NULL && IsListed(pWnd))
		h = pWnd->hWnd;
	Unlock();
	return (HWND)h;
}

static intptr_t MakeForeground(HWND hWnd)
{
	intptr_t hPrevious = g_hForeground;
	WND *pWnd = FindWnd(hWnd);
	if (pWnd == NULL || !IsListed(pWnd))
		return -1;
	g_hForeground = TopLevelOf(pWnd);
	return hPrevious;
}

EXPORT BOOL SetForegroundWindow(HWND hWnd)
{
	intptr_t h;
	Lock();
	h = MakeForeground(hWnd);
	Unlock();
	return h != -1;
}

EXPORT BOOL BringWindowToTop(HWND hWnd)
{
	return SetForegroundWindow(hWnd);
}

EXPORT HWND SetActiveWindow(HWND hWnd)
{
	intptr_t h;
	Lock();
	h = MakeForeground(hWnd);
	Unlock();
	return h == -1 ? NULL : (HWND)h;
}

/* An ended dialog stays hidden. Returns whether the window was visible before. */
EXPORT BOOL ShowWindow(HWND hWnd, int nCmdShow)
{
	BOOL bWasVisible = 0;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	if (pWnd != NULL)
	{
		bWasVisible = pWnd->bVisible;
		if (nCmdShow == SW_HIDE)
			pWnd->bVisible = 0;
		else if (!pWnd->bEnded)
			pWnd->bVisible = 1;
	}
	Unlock();
	return bWasVisible;
}

EXPORT BOOL AttachThreadInput(int idAttach, int idAttachTo, BOOL fAttach)
{
	return idAttach != 0 && idAttachTo != 0 && idAttach != idAttachTo;
}

/* The callers pass 0 for the process id pointer, and NativeWin32 declares it as an Int32. */
EXPORT int GetWindowThreadProcessId(HWND hWnd, int lpdwProcessId)
{
	int iTid;
	WND *pWnd;
	Lock();
	pWnd = FindWnd(hWnd);
	iTid = pWnd != NULL ? pWnd->iThreadId : 0;
	Unlock();
	return iTid;
}

/*----------------------------------------------------------------------------------------*/
/* kernel32                                                                                */
/*----------------------------------------------------------------------------------------*/

EXPORT int GetCurrentThreadId(void)
{
	return GetTid();
}

typedef struct PROCESSENTRY32
{
	unsigned	dwSize;
	unsigned	cntUsage;
	unsigned	th32ProcessID;
	uintptr_t	th32DefaultHeapID;
	unsigned	th32ModuleID;
	unsigned	cntThreads;
	unsigned	th32ParentProcessID;
	int			pcPriClassBase;
	unsigned	dwFlags;
	char		szExeFile[260];
} PROCESSENTRY32;

typedef struct THREADENTRY32
{
	unsigned	dwSize;
	unsigned	cntUsage;
	unsigned	th32ThreadID;
	unsigned	th32OwnerProcessID;
	int			tpBasePri;
	int			tpDeltaPri;
	unsigned	dwFlags;
} THREADENTRY32;

#define SNAPSHOT_MAGIC	0x534E4150

typedef struct SNAPSHOT
{
	unsigned		uMagic;
	PROCESSENTRY32	*aProcess;
	int				iProcessCount;
	int				iProcessNext;
	THREADENTRY32	*aThread;
	int				iThreadCount;
	int				iThreadNext;
	struct SNAPSHOT	*pNext;
} SNAPSHOT;

static SNAPSHOT *g_pSnapshots;

static int IsNumber(const char *psz)
{
	if (*psz == 0)
		return 0;
	for (; *psz; ++psz)
		if (!isdigit((unsigned char)*psz))
			return 0;
	return 1;
}

static const char *BaseName(const char *pszPath)
{
	const char *psz = strrchr(pszPath, '/');
	return psz != NULL ? psz + 1 : pszPath;
}

static int EndsWith(const char *psz, const char *pszEnd)
{
	size_t iLen = strlen(psz), iEnd = strlen(pszEnd);
	return iLen > iEnd && strcasecmp(psz + iLen - iEnd, pszEnd) == 0;
}

/* The name a process is listed by: the .exe a Mono runs (.exe or .dll for dotnet/testhost),
   else its program name. */
static void GetProcessName(const char *pszPid, char *pszName, int iMax)
{
	char szPath[300];
	char acCmd[4096];
	size_t iLen = 0;
	FILE *f;

	pszName[0] = 0;
	snprintf(szPath, sizeof(szPath), "/proc/%s/cmdline", pszPid);
	f = fopen(szPath, "rb");
	if (f != NULL)
	{
		iLen = fread(acCmd, 1, sizeof(acCmd) - 1, f);
		fclose(f);
	}
	acCmd[iLen] = 0;

	if (iLen > 0 && acCmd[0] != 0)
	{
		const char *pszProgram = BaseName(acCmd);
		int bMono   = strncmp(pszProgram, "mono", 4) == 0 || strcmp(pszProgram, "cli") == 0;
		int bDotnet = strcmp(pszProgram, "dotnet") == 0 || strncmp(pszProgram, "testhost", 8) == 0;
		if (bMono || bDotnet)
		{
			const char *pszArg = acCmd + strlen(acCmd) + 1;
			while (pszArg < acCmd + iLen)
			{
				if (EndsWith(pszArg, ".exe") || (bDotnet && EndsWith(pszArg, ".dll")))
				{
					CopyText(pszName, iMax, BaseName(pszArg));
					return;
				}
				pszArg += strlen(pszArg) + 1;
			}
		}
		CopyText(pszName, iMax, pszProgram);
		return;
	}

	/* No command line (kernel threads): the short name. */
	snprintf(szPath, sizeof(szPath), "/proc/%s/comm", pszPid);
	f = fopen(szPath, "r");
	if (f != NULL)
	{
		if (fgets(acCmd, sizeof(acCmd), f) != NULL)
		{
			acCmd[strcspn(acCmd, "\n")] = 0;
			CopyText(pszName, iMax, acCmd);
		}
		fclose(f);
	}
}

static unsigned GetParentPid(const char *pszPid)
{
	char szPath[300];
	char acStat[1024];
	unsigned uPpid = 0;
	FILE *f;
	snprintf(szPath, sizeof(szPath), "/proc/%s/stat", pszPid);
	f = fopen(szPath, "r");
	if (f != NULL)
	{
		size_t iLen = fread(acStat, 1, sizeof(acStat) - 1, f);
		char *psz;
		acStat[iLen] = 0;
		psz = strrchr(acStat, ')');
		if (psz != NULL)
			sscanf(psz + 1, " %*c %u", &uPpid);
		fclose(f);
	}
	return uPpid;
}

EXPORT HANDLE CreateToolhelp32Snapshot(unsigned dwFlags, unsigned th32ProcessID)
{
	SNAPSHOT *pSnap;
	DIR *dProc;
	struct dirent *pEntry;
	int iProcessAlloc = 0, iThreadAlloc = 0;

	dProc = opendir("/proc");
	if (dProc == NULL)
		return INVALID_HANDLE_VALUE;

	pSnap = (SNAPSHOT *)calloc(1, sizeof(SNAPSHOT));
	pSnap->uMagic = SNAPSHOT_MAGIC;

	while ((pEntry = readdir(dProc)) != NULL)
	{
		PROCESSENTRY32 *pe;
		char szTask[300];
		DIR *dTask;
		struct dirent *pTask;

		if (!IsNumber(pEntry->d_name))
			continue;
		if (pSnap->iProcessCount == iProcessAlloc)
		{
			iProcessAlloc = iProcessAlloc ? iProcessAlloc * 2 : 256;
			pSnap->aProcess = (PROCESSENTRY32 *)realloc(pSnap->aProcess, iProcessAlloc * sizeof(PROCESSENTRY32));
		}
		pe = &pSnap->aProcess[pSnap->iProcessCount];
		memset(pe, 0, sizeof(*pe));
		pe->dwSize              = sizeof(PROCESSENTRY32);
		pe->th32ProcessID       = (unsigned)atoi(pEntry->d_name);
		pe->th32ParentProcessID = GetParentPid(pEntry->d_name);
		pe->pcPriClassBase      = 8;
		GetProcessName(pEntry->d_name, pe->szExeFile, sizeof(pe->szExeFile));

		snprintf(szTask, sizeof(szTask), "/proc/%s/task", pEntry->d_name);
		dTask = opendir(szTask);
		if (dTask == NULL)
			continue;
		++pSnap->iProcessCount;
		while ((dwFlags & 4 /* TH32CS_SNAPTHREAD */) && (pTask = readdir(dTask)) != NULL)
		{
			THREADENTRY32 *te;
			if (!IsNumber(pTask->d_name))
				continue;
			if (pSnap->iThreadCount == iThreadAlloc)
			{
				iThreadAlloc = iThreadAlloc ? iThreadAlloc * 2 : 1024;
				pSnap->aThread = (THREADENTRY32 *)realloc(pSnap->aThread, iThreadAlloc * sizeof(THREADENTRY32));
			}
			te = &pSnap->aThread[pSnap->iThreadCount++];
			memset(te, 0, sizeof(*te));
			te->dwSize             = sizeof(THREADENTRY32);
			te->th32ThreadID       = (unsigned)atoi(pTask->d_name);
			te->th32OwnerProcessID = pe->th32ProcessID;
			te->tpBasePri          = 8;
			++pe->cntThreads;
		}
		closedir(dTask);
	}
	closedir(dProc);

	Lock();
	pSnap->pNext = g_pSnapshots;
	g_pSnapshots = pSnap;
	Unlock();
	return (HANDLE)pSnap;
}

/* The caller holds the lock. Only handles this library gave out are looked at. */
static SNAPSHOT *FindSnapshot(HANDLE hSnapshot)
{
	SNAPSHOT *p;
	for (p = g_pSnapshots; p != NULL; p = p->pNext)
		if ((HANDLE)p == hSnapshot)
			return p;
	return NULL;
}

static BOOL NextProcess(HANDLE hSnapshot, PROCESSENTRY32 *lppe, int bFirst)
{
	BOOL bOk = 0;
	SNAPSHOT *pSnap;
	if (lppe == NULL || lppe->dwSize < sizeof(PROCESSENTRY32))
		return 0;
	Lock();
	pSnap = FindSnapshot(hSnapshot);
	if (pSnap != NULL)
	{
		if (bFirst)
			pSnap->iProcessNext = 0;
		if (pSnap->iProcessNext < pSnap->iProcessCount)
		{
			*lppe = pSnap->aProcess[pSnap->iProcessNext++];
			bOk = 1;
		}
	}
	Unlock();
	return bOk;
}

EXPORT BOOL Process32First(HANDLE hSnapshot, PROCESSENTRY32 *lppe)
{
	return NextProcess(hSnapshot, lppe, 1);
}

EXPORT BOOL Process32Next(HANDLE hSnapshot, PROCESSENTRY32 *lppe)
{
	return NextProcess(hSnapshot, lppe, 0);
}

static BOOL NextThread(HANDLE hSnapshot, THREADENTRY32 *lpte, int bFirst)
{
	BOOL bOk = 0;
	SNAPSHOT *pSnap;
	if (lpte == NULL || lpte->dwSize < sizeof(THREADENTRY32))
		return 0;
	Lock();
	pSnap = FindSnapshot(hSnapshot);
	if (pSnap != NULL)
	{
		if (bFirst)
			pSnap->iThreadNext = 0;
		if (pSnap->iThreadNext < pSnap->iThreadCount)
		{
			*lpte = pSnap->aThread[pSnap->iThreadNext++];
			bOk = 1;
		}
	}
	Unlock();
	return bOk;
}

EXPORT BOOL Thread32First(HANDLE hSnapshot, THREADENTRY32 *lpte)
{
	return NextThread(hSnapshot, lpte, 1);
}

EXPORT BOOL Thread32Next(HANDLE hSnapshot, THREADENTRY32 *lpte)
{
	return NextThread(hSnapshot, lpte, 0);
}

EXPORT BOOL CloseHandle(HANDLE hObject)
{
	SNAPSHOT **pp;
	BOOL bOk = 0;
	Lock();
	for (pp = &g_pSnapshots; *pp != NULL; pp = &(*pp)->pNext)
	{
		if ((HANDLE)*pp == hObject)
		{
			SNAPSHOT *pSnap = *pp;
			*pp = pSnap->pNext;
			free(pSnap->aProcess);
			free(pSnap->aThread);
			free(pSnap);
			bOk = 1;
			break;
		}
	}
	Unlock();
	return bOk;
}

/*----------------------------------------------------------------------------------------*/
/* oleacc                                                                                  */
/*----------------------------------------------------------------------------------------*/

/* No window holds an HTML document, so there is no object to give. */
EXPORT int ObjectFromLresult(uintptr_t lResult, const void *riid, uintptr_t wParam, void **ppvObject)
{
	if (ppvObject != NULL)
		*ppvObject = NULL;
	return E_FAIL;
}
