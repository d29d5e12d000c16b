/* Stand-in for the Windows desktop that srf calls through user32.dll and kernel32.dll: windows
 * with a rectangle, a parent, a process and a class name; one low-level mouse hook; the Caps Lock
 * toggle. The build compiles it into user32.dll.so and kernel32.dll.so beside srf.rhp.
 * StandInCreateWindow and StandInClick are the user's part: make a window, click at a point. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WH_MOUSE_LL 14
#define HC_ACTION 0
#define WM_LBUTTONDOWN 0x0201
#define VK_CAPITAL 0x14
#define KEYEVENTF_KEYUP 0x0002

typedef struct { int32_t x, y; } POINT;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t extraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);
typedef struct { intptr_t parent; uint32_t processId; char *className; int32_t left, top, right, bottom; } WINDOW;

static WINDOW *windows;   /* the window with handle h is windows[h - 1] */
static intptr_t windowCount;
static HOOKPROC mouseHook;
static int16_t capsLock;

static WINDOW *find(intptr_t hwnd) { return hwnd > 0 && hwnd <= windowCount ? &windows[hwnd - 1] : NULL; }

intptr_t StandInCreateWindow(intptr_t parent, uint32_t processId, const char *className,
                             int32_t left, int32_t top, int32_t right, int32_t bottom)
{
  windows = realloc(windows, (windowCount + 1) * sizeof *windows);
  windows[windowCount] = (WINDOW){ parent, processId, strdup(className), left, top, right, bottom };
  return ++windowCount;
}

void StandInClick(int32_t x, int32_t y)
{
  MSLLHOOKSTRUCT event = { { x, y } };
  if (mouseHook)
    mouseHook(HC_ACTION, WM_LBUTTONDOWN, (intptr_t)&event);
}

/* The most recently created window whose rectangle holds the point. */
intptr_t WindowFromPoint(POINT pt)
{
  for (intptr_t hwnd = windowCount; hwnd > 0; hwnd--)
  {
    WINDOW *w = find(hwnd);
    if (pt.x >= w->left && pt.x < w->right && pt.y >= w->top && pt.y < w->bottom)
      return hwnd;
  }
  return 0;
}

intptr_t GetParent(intptr_t hwnd) { WINDOW *w = find(hwnd); return w ? w->parent : 0; }

uint32_t GetWindowThreadProcessId(intptr_t hwnd, uint32_t *processId)
{
  WINDOW *w = find(hwnd);
  *processId = w ? w->processId : 0;
  return w ? 1 : 0;
}

int32_t GetClassName(intptr_t hwnd, char *className, int32_t maxCount)
{
  WINDOW *w = find(hwnd);
  if (!w || maxCount <= 0)
    return 0;
  size_t length = strnlen(w->className, maxCount - 1);
  memcpy(className, w->className, length);
  className[length] = 0;
  return (int32_t)length;
}

intptr_t SetWindowsHookEx(int32_t idHook, HOOKPROC proc, intptr_t module, uint32_t threadId)
{
  if (idHook != WH_MOUSE_LL)
    return 0;
  mouseHook = proc;
  return 1;
}

int32_t UnhookWindowsHookEx(intptr_t hook) { mouseHook = NULL; return 1; }

intptr_t CallNextHookEx(intptr_t hook, int32_t code, intptr_t wParam, intptr_t lParam) { return 0; }

/* Bit 0 is set while Caps Lock is on. */
int16_t GetKeyState(int32_t key) { return key == VK_CAPITAL ? capsLock : 0; }

/* A Caps Lock press toggles it; its release changes nothing. */
void keybd_event(uint8_t key, uint8_t scan, uint32_t flags, uintptr_t extraInfo)
{
  if (key == VK_CAPITAL && !(flags & KEYEVENTF_KEYUP))
    capsLock ^= 1;
}

intptr_t GetModuleHandle(const char *moduleName) { return 1; }
