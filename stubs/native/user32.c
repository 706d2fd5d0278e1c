/* Stand-in for Windows' user32 hook and window calls (the WinApiProvider P/Invokes of the add-in),
 * built as libuser32.so for Mono on Linux. There are no Win32 windows or hooks here: a hook gets a
 * handle but is never called, and there is no foreground window. */
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef intptr_t (*HookProc)(int code, intptr_t wparam, intptr_t lparam);

static intptr_t next_hook = 0x1000;

EXPORT intptr_t SetWindowsHookExW(int id, HookProc proc, intptr_t module, uint32_t thread)
{
    (void)id; (void)proc; (void)module; (void)thread;
    return __sync_add_and_fetch(&next_hook, 4);
}

EXPORT intptr_t SetWindowsHookExA(int id, HookProc proc, intptr_t module, uint32_t thread)
{
    return SetWindowsHookExW(id, proc, module, thread);
}

EXPORT intptr_t SetWindowsHookEx(int id, HookProc proc, intptr_t module, uint32_t thread)
{
    return SetWindowsHookExW(id, proc, module, thread);
}

EXPORT int UnhookWindowsHookEx(intptr_t hook) { return hook != 0; }

EXPORT intptr_t CallNextHookEx(intptr_t hook, int code, intptr_t wparam, intptr_t lparam)
{
    (void)hook; (void)code; (void)wparam; (void)lparam;
    return 0;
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
