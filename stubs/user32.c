/*
 * Stand-in for Windows' user32.dll on Linux/X11, built as libuser32.so. It is not Windows: it
 * serves only the user32 functions that src/Native.cs declares, so that the program's own code
 * runs unchanged under Mono.
 *
 * - SetWindowsHookExW(WH_KEYBOARD_LL): the keys pressed on the X display, seen through the X
 *   RECORD extension, handed to the hook procedure as Windows virtual-key codes from a thread of
 *   its own.
 * - GetGUIThreadInfo: no caret, as X keeps none for other programs.
 * - GetForegroundWindow, GetWindowRect, GetDesktopWindow, GetShellWindow, ClientToScreen: the X
 *   input focus, window places on the root window; X has no shell window.
 */
#include <X11/XKBlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xproto.h>
#include <X11/extensions/record.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define LLKHF_EXTENDED 0x01
#define LLKHF_UP 0x80

typedef intptr_t (*HOOKPROC)(int code, uintptr_t wparam, intptr_t lparam);

typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;
typedef struct {
    uint32_t cbSize, flags;
    uintptr_t hwndActive, hwndFocus, hwndCapture, hwndMenuOwner, hwndMoveSize, hwndCaret;
    RECT rcCaret;
} GUITHREADINFO;

/* One hook at a time: the program installs one. */
static struct {
    HOOKPROC proc;
    Display *control, *data, *lookup;
    XRecordContext context;
    pthread_t thread;
    /* Set once recording runs: an unhook before that would leave the thread recording. */
    int started;
    pthread_mutex_t lock;
    pthread_cond_t start;
} hook = { .lock = PTHREAD_MUTEX_INITIALIZER, .start = PTHREAD_COND_INITIALIZER };

/* Window queries come from the UI thread; this connection is theirs alone. */
static Display *query;
static pthread_mutex_t query_lock = PTHREAD_MUTEX_INITIALIZER;

static Display *query_display(void)
{
    if (!query) query = XOpenDisplay(NULL);
    return query;
}

/* The Windows virtual-key code for an X key, or 0; *extended for keys with the E0 prefix. */
static int virtual_key(KeySym ks, int *extended)
{
    *extended = 0;
    if (ks >= XK_a && ks <= XK_z) return 'A' + (int)(ks - XK_a);
    if (ks >= XK_A && ks <= XK_Z) return 'A' + (int)(ks - XK_A);
    if (ks >= XK_0 && ks <= XK_9) return '0' + (int)(ks - XK_0);
    if (ks >= XK_KP_0 && ks <= XK_KP_9) return 0x60 + (int)(ks - XK_KP_0);
    switch (ks) {
    case XK_space: return 0x20;
    case XK_Return: return 0x0D;
    case XK_KP_Enter: *extended = 1; return 0x0D;
    case XK_BackSpace: return 0x08;
    case XK_Delete: *extended = 1; return 0x2E;
    case XK_Tab: case XK_ISO_Left_Tab: return 0x09;
    case XK_Shift_L: return 0xA0;
    case XK_Shift_R: return 0xA1;
    case XK_Control_L: return 0xA2;
    case XK_Control_R: *extended = 1; return 0xA3;
    case XK_Alt_L: return 0xA4;
    case XK_Alt_R: *extended = 1; return 0xA5;
    case XK_Super_L: *extended = 1; return 0x5B;
    case XK_Super_R: *extended = 1; return 0x5C;
    case XK_Caps_Lock: return 0x14;
    case XK_Hangul: return 0x15;
    case XK_semicolon: return 0xBA;
    case XK_equal: return 0xBB;
    case XK_comma: return 0xBC;
    case XK_minus: return 0xBD;
    case XK_period: return 0xBE;
    case XK_slash: return 0xBF;
    case XK_grave: return 0xC0;
    case XK_bracketleft: return 0xDB;
    case XK_backslash: return 0xDC;
    case XK_bracketright: return 0xDD;
    case XK_apostrophe: return 0xDE;
    case XK_KP_Multiply: return 0x6A;
    case XK_KP_Add: return 0x6B;
    case XK_KP_Subtract: return 0x6D;
    case XK_KP_Decimal: return 0x6E;
    case XK_KP_Divide: *extended = 1; return 0x6F;
    }
    return 0;
}

static void on_record(XPointer unused, XRecordInterceptData *d)
{
    (void)unused;
    if (d->category == XRecordStartOfData) {
        pthread_mutex_lock(&hook.lock);
        hook.started = 1;
        pthread_cond_signal(&hook.start);
        pthread_mutex_unlock(&hook.lock);
    }
    if (d->category == XRecordFromServer && d->data_len > 0) {
        int type = d->data[0] & 0x7F, keycode = d->data[1];
        if (type == KeyPress || type == KeyRelease) {
            /* The unshifted key: Shift is the program's to heed, as on Windows. */
            KeySym ks = XkbKeycodeToKeysym(hook.lookup, (KeyCode)keycode, 0, 0);
            if (IsKeypadKey(ks)) {
                KeySym digit = XkbKeycodeToKeysym(hook.lookup, (KeyCode)keycode, 0, 1);
                if ((digit >= XK_KP_0 && digit <= XK_KP_9) || digit == XK_KP_Decimal) ks = digit;
            }
            int extended;
            int vk = virtual_key(ks, &extended);
            if (vk) {
                KBDLLHOOKSTRUCT k = { (uint32_t)vk, (uint32_t)(keycode - 8), 0, (uint32_t)d->server_time, 0 };
                if (extended) k.flags |= LLKHF_EXTENDED;
                if (type == KeyRelease) k.flags |= LLKHF_UP;
                hook.proc(0, type == KeyPress ? WM_KEYDOWN : WM_KEYUP, (intptr_t)&k);
            }
        }
    }
    XRecordFreeData(d);
}

static void *record_thread(void *unused)
{
    (void)unused;
    XRecordEnableContext(hook.data, hook.context, on_record, NULL);
    return NULL;
}

uintptr_t SetWindowsHookExW(int id, HOOKPROC proc, void *module, uint32_t thread)
{
    (void)module; (void)thread;
    if (id != WH_KEYBOARD_LL || hook.proc) return 0;
    hook.control = XOpenDisplay(NULL);
    hook.data = XOpenDisplay(NULL);
    hook.lookup = XOpenDisplay(NULL);
    if (!hook.control || !hook.data || !hook.lookup) return 0;
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range = XRecordAllocRange();
    range->device_events.first = KeyPress;
    range->device_events.last = KeyRelease;
    hook.context = XRecordCreateContext(hook.control, 0, &clients, 1, &range, 1);
    XFree(range);
    if (!hook.context) return 0;
    XSync(hook.control, False);
    hook.proc = proc;
    pthread_create(&hook.thread, NULL, record_thread, NULL);
    pthread_mutex_lock(&hook.lock);
    while (!hook.started) pthread_cond_wait(&hook.start, &hook.lock);
    pthread_mutex_unlock(&hook.lock);
    return 1;
}

int UnhookWindowsHookEx(uintptr_t handle)
{
    if (handle != 1 || !hook.proc) return 0;
    XRecordDisableContext(hook.control, hook.context);
    XSync(hook.control, False);
    pthread_join(hook.thread, NULL);
    XRecordFreeContext(hook.control, hook.context);
    XCloseDisplay(hook.data);
    XCloseDisplay(hook.lookup);
    XCloseDisplay(hook.control);
    hook.proc = NULL;
    hook.started = 0;
    return 1;
}

intptr_t CallNextHookEx(uintptr_t handle, int code, uintptr_t wparam, intptr_t lparam)
{
    (void)handle; (void)code; (void)wparam; (void)lparam;
    return 0;
}

int GetGUIThreadInfo(uint32_t thread, GUITHREADINFO *info)
{
    (void)thread;
    uint32_t size = info->cbSize;
    memset(info, 0, sizeof *info);
    info->cbSize = size;
    return 1;
}

uintptr_t GetForegroundWindow(void)
{
    pthread_mutex_lock(&query_lock);
    Window focus = None;
    int revert;
    if (query_display()) XGetInputFocus(query, &focus, &revert);
    pthread_mutex_unlock(&query_lock);
    return focus == None || focus == PointerRoot ? 0 : (uintptr_t)focus;
}

uintptr_t GetDesktopWindow(void)
{
    pthread_mutex_lock(&query_lock);
    uintptr_t root = query_display() ? (uintptr_t)DefaultRootWindow(query) : 0;
    pthread_mutex_unlock(&query_lock);
    return root;
}

uintptr_t GetShellWindow(void)
{
    return 0;
}

int GetWindowRect(uintptr_t window, RECT *rect)
{
    int ok = 0;
    pthread_mutex_lock(&query_lock);
    XWindowAttributes at;
    Window child;
    int x, y;
    if (query_display() && XGetWindowAttributes(query, (Window)window, &at) &&
        XTranslateCoordinates(query, (Window)window, at.root, 0, 0, &x, &y, &child)) {
        /* As on Windows, the window's frame (its X border) counts as part of it. */
        rect->left = x - at.border_width;
        rect->top = y - at.border_width;
        rect->right = x + at.width + at.border_width;
        rect->bottom = y + at.height + at.border_width;
        ok = 1;
    }
    pthread_mutex_unlock(&query_lock);
    return ok;
}

int ClientToScreen(uintptr_t window, POINT *p)
{
    int ok = 0;
    pthread_mutex_lock(&query_lock);
    Window child;
    int x, y;
    if (query_display() &&
        XTranslateCoordinates(query, (Window)window, DefaultRootWindow(query), p->x, p->y, &x, &y, &child)) {
        p->x = x;
        p->y = y;
        ok = 1;
    }
    pthread_mutex_unlock(&query_lock);
    return ok;
}
