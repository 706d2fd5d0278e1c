/* Stand-in for Windows' user32 hook and window calls (the WinApiProvider P/Invokes of the add-in),
 * built as libuser32.so for Mono on Linux. There are no Win32 windows here and no foreground window.
 * Hooks are kept per kind and thread as Windows keeps them; the Outlook stand-in host hands its UI
 * thread's key messages to them through CallKeyboardHooks, as Windows calls a WH_KEYBOARD hook. */
#include <stdint.h>
#include <stdlib.h>
#include <pthread.h>
#include <unistd.h>
#include <sys/syscall.h>

#define EXPORT __attribute__((visibility("default")))
#define WH_KEYBOARD 2
#define HC_ACTION 0

typedef intptr_t (*HookProc)(int code, intptr_t wparam, intptr_t lparam);

/* Newest first; a thread of 0 means every thread. */
struct hook { intptr_t handle; int id; HookProc proc; uint32_t thread; struct hook *older; };

static struct hook *hooks = 0;
static intptr_t next_hook = 0x1000;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static struct hook *find_from(struct hook *h, int id, uint32_t thread)
{
    for (; h != 0; h = h->older)
        if (h->id == id && (h->thread == 0 || h->thread == thread)) return h;
    return 0;
}

EXPORT intptr_t SetWindowsHookExW(int id, HookProc proc, intptr_t module, uint32_t thread)
{
    (void)module;
    struct hook *h = malloc(sizeof *h);
    if (h == 0 || proc == 0) { free(h); return 0; }
    pthread_mutex_lock(&lock);
    h->handle = next_hook += 4;
    h->id = id; h->proc = proc; h->thread = thread; h->older = hooks;
    hooks = h;
    pthread_mutex_unlock(&lock);
    return h->handle;
}

EXPORT intptr_t SetWindowsHookExA(int id, HookProc proc, intptr_t module, uint32_t thread)
{
    return SetWindowsHookExW(id, proc, module, thread);
}

EXPORT intptr_t SetWindowsHookEx(int id, HookProc proc, intptr_t module, uint32_t thread)
{
    return SetWindowsHookExW(id, proc, module, thread);
}

EXPORT int UnhookWindowsHookEx(intptr_t handle)
{
    struct hook **p, *gone = 0;
    pthread_mutex_lock(&lock);
    for (p = &hooks; *p != 0; p = &(*p)->older)
        if ((*p)->handle == handle) { gone = *p; *p = gone->older; break; }
    pthread_mutex_unlock(&lock);
    free(gone);
    return gone != 0;
}

/* Calls the calling thread's newest hook of the kind, or with after given, the next older one than
 * that hook, of its kind; 0 when there is none. */
static intptr_t call_after(intptr_t after, int id, int code, intptr_t wparam, intptr_t lparam)
{
    uint32_t thread = (uint32_t)syscall(SYS_gettid);
    struct hook *h;
    HookProc proc = 0;
    pthread_mutex_lock(&lock);
    h = hooks;
    if (after != 0)
    {
        for (; h != 0 && h->handle != after; h = h->older) { }
        if (h != 0) { id = h->id; h = h->older; }
    }
    h = find_from(h, id, thread);
    if (h != 0) proc = h->proc;
    pthread_mutex_unlock(&lock);
    return proc != 0 ? proc(code, wparam, lparam) : 0;
}

EXPORT intptr_t CallNextHookEx(intptr_t handle, int code, intptr_t wparam, intptr_t lparam)
{
    return handle != 0 ? call_after(handle, -1, code, wparam, lparam) : 0;
}

/* For the host: a key message of the calling thread (wparam the virtual-key code, lparam with bit 31
 * set on the release) goes to the thread's keyboard hooks; non-zero keeps it from the window. */
EXPORT intptr_t CallKeyboardHooks(intptr_t wparam, intptr_t lparam)
{
    return call_after(0, WH_KEYBOARD, HC_ACTION, wparam, lparam);
}

EXPORT intptr_t GetForegroundWindow(void) { return 0; }

/* An empty title; the buffer gets a terminator (two zero bytes serve UTF-16 and 8-bit alike). */
EXPORT int GetWindowTextW(intptr_t hwnd, void *buf, int max)
{
    (void)hwnd;
    if (buf != 0 && max > 0) { ((char *)buf)[0] = 0; if (max > 1) ((char *)buf)[1] = 0; }
    return 0;
}

EXPORT int GetWindowTextA(intptr_t hwnd, void *buf, int max) { return GetWindowTextW(hwnd, buf, max); }

EXPORT int GetWindowText(intptr_t hwnd, void *buf, int max) { return GetWindowTextW(hwnd, buf, max); }

EXPORT uint32_t GetWindowThreadProcessId(intptr_t hwnd, int32_t *pid)
{
    (void)hwnd;
    if (pid != 0) *pid = 0;
    return 0;
}
