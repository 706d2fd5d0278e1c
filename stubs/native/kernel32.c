/* Stand-in for Windows' kernel32 named-pipe calls (the PipeNative P/Invokes of the add-in), built
 * as libkernel32.so for Mono on Linux. A pipe \\.\pipe\NAME is the Unix socket on which Mono's
 * NamedPipeServerStream("NAME") listens: Path.GetTempPath() ($TMPDIR, $TMP, $TEMP, else /tmp) +
 * "/CoreFxPipe_NAME". A handle is the socket's fd. Failures set a thread-local Win32 error code,
 * returned by GetLastError, and also errno, which Mono's SetLastError=true (Marshal.GetLastWin32Error)
 * reads. */
#define _GNU_SOURCE
#include <errno.h>
#include <limits.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BROKEN_PIPE 109
#define ERROR_SEM_TIMEOUT 121
#define ERROR_PIPE_BUSY 231
#define ERROR_NO_DATA 232
#define INVALID_HANDLE ((intptr_t)-1)

static __thread uint32_t last_error;

static int fail(uint32_t code) { last_error = code; errno = (int)code; return 0; }
static void ok(void) { last_error = ERROR_SUCCESS; errno = 0; }

/* The name arrives as UTF-16 (CharSet.Unicode) or as 8-bit text (CharSet.Ansi); a path always
 * starts with an ASCII character, so a zero second byte means UTF-16. Keeps ASCII only. */
static void to_ascii(const void *s, char *out, size_t cap)
{
    const unsigned char *b = (const unsigned char *)s;
    size_t n = 0;
    if (b == NULL) { out[0] = 0; return; }
    if (b[0] != 0 && b[1] == 0) {
        const uint16_t *w = (const uint16_t *)s;
        for (; *w && n + 1 < cap; w++) out[n++] = *w < 128 ? (char)*w : '_';
    } else {
        for (; *b && n + 1 < cap; b++) out[n++] = (char)*b;
    }
    out[n] = 0;
}

/* "\\.\pipe\NAME" (either slash) -> "<tmp>/CoreFxPipe_NAME". Returns 0 when it is no pipe name. */
static int socket_path(const void *name, char *path, size_t cap)
{
    char s[PATH_MAX], lower[16];
    const char *tmp = getenv("TMPDIR");
    size_t i, tl;
    to_ascii(name, s, sizeof s);
    if (strlen(s) < 10) return 0;
    for (i = 0; i < 9; i++) lower[i] = (char)(s[i] == '/' ? '\\' : (s[i] >= 'A' && s[i] <= 'Z' ? s[i] + 32 : s[i]));
    lower[9] = 0;
    if (strcmp(lower, "\\\\.\\pipe\\") != 0) return 0;
    if (tmp == NULL || *tmp == 0) tmp = getenv("TMP"); /* Mono's Path.GetTempPath order */
    if (tmp == NULL || *tmp == 0) tmp = getenv("TEMP");
    if (tmp == NULL || *tmp == 0) tmp = "/tmp";
    tl = strlen(tmp);
    while (tl > 1 && tmp[tl - 1] == '/') tl--;
    return snprintf(path, cap, "%.*s/CoreFxPipe_%s", (int)tl, tmp, s + 9) < (int)cap;
}

static int connect_path(const char *path, int *err)
{
    struct sockaddr_un a;
    int fd;
    memset(&a, 0, sizeof a);
    a.sun_family = AF_UNIX;
    if (strlen(path) >= sizeof a.sun_path) { *err = ENAMETOOLONG; return -1; }
    strcpy(a.sun_path, path);
    /* CLOEXEC: a child started by the add-in must not keep the pipe open after the add-in closes it. */
    fd = socket(AF_UNIX, SOCK_STREAM | SOCK_CLOEXEC, 0);
    if (fd < 0) { *err = errno; return -1; }
    while (connect(fd, (struct sockaddr *)&a, sizeof a) != 0) {
        if (errno == EINTR) continue;
        *err = errno;
        close(fd);
        return -1;
    }
    return fd;
}

EXPORT intptr_t CreateFileW(const void *name, uint32_t access, uint32_t share, void *security,
                            uint32_t disposition, uint32_t flags, uintptr_t templ)
{
    char path[PATH_MAX];
    int fd, err = 0;
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)templ;
    if (!socket_path(name, path, sizeof path)) { fail(ERROR_FILE_NOT_FOUND); return INVALID_HANDLE; }
    fd = connect_path(path, &err);
    if (fd < 0) {
        fail(err == EAGAIN ? ERROR_PIPE_BUSY : ERROR_FILE_NOT_FOUND);
        return INVALID_HANDLE;
    }
    ok();
    return fd;
}

EXPORT intptr_t CreateFile(const void *name, uint32_t access, uint32_t share, void *security,
                           uint32_t disposition, uint32_t flags, uintptr_t templ)
{
    return CreateFileW(name, access, share, security, disposition, flags, templ);
}

/* True when a socket at path is listening, read from /proc/net/unix (flag __SO_ACCEPTCON) so that
 * no probe connection reaches the server; without /proc the file's existence is taken. */
static int listening(const char *path)
{
    struct stat st;
    char line[PATH_MAX + 128];
    FILE *f;
    int found = 0;
    if (stat(path, &st) != 0 || !S_ISSOCK(st.st_mode)) return 0;
    f = fopen("/proc/net/unix", "r");
    if (f == NULL) return 1;
    while (!found && fgets(line, sizeof line, f)) {
        unsigned long flags = 0;
        char p[PATH_MAX];
        p[0] = 0;
        if (sscanf(line, "%*s %*s %*s %lx %*s %*s %*s %4095s", &flags, p) == 2 && strcmp(p, path) == 0)
            found = (flags & 0x10000) != 0;
    }
    fclose(f);
    return found;
}

EXPORT int WaitNamedPipeW(const void *name, uint32_t timeout)
{
    char path[PATH_MAX];
    struct timespec nap = { 0, 20 * 1000000L };
    long waited = 0, limit = timeout == 0 ? 50 : (timeout == 0xFFFFFFFFu ? -1 : (long)timeout);
    if (!socket_path(name, path, sizeof path)) return fail(ERROR_FILE_NOT_FOUND);
    for (;;) {
        if (listening(path)) { ok(); return 1; }
        if (limit >= 0 && waited >= limit) return fail(ERROR_SEM_TIMEOUT);
        nanosleep(&nap, NULL);
        waited += 20;
    }
}

EXPORT int WaitNamedPipe(const void *name, uint32_t timeout) { return WaitNamedPipeW(name, timeout); }

EXPORT int SetNamedPipeHandleState(intptr_t h, uint32_t *mode, uint32_t *count, uint32_t *timeout)
{
    (void)mode; (void)count; (void)timeout;
    if (h < 0) return fail(ERROR_INVALID_HANDLE);
    ok();
    return 1;
}

/* Bytes available without blocking. A peer that has closed (readable but nothing to read, or
 * hung up) makes it fail with ERROR_BROKEN_PIPE, as on Windows. */
EXPORT int PeekNamedPipe(intptr_t h, void *buf, uint32_t size, uint32_t *read_n, uint32_t *avail,
                         uint32_t *left)
{
    int n = 0;
    struct pollfd p;
    if (read_n) *read_n = 0;
    if (avail) *avail = 0;
    if (left) *left = 0;
    if (h < 0) return fail(ERROR_INVALID_HANDLE);
    if (ioctl((int)h, FIONREAD, &n) != 0) return fail(errno == EBADF ? ERROR_INVALID_HANDLE : ERROR_BROKEN_PIPE);
    if (n == 0) {
        p.fd = (int)h; p.events = POLLIN; p.revents = 0;
        if (poll(&p, 1, 0) > 0 && (p.revents & (POLLIN | POLLHUP | POLLERR | POLLNVAL))) {
            if (ioctl((int)h, FIONREAD, &n) != 0 || n == 0) return fail(ERROR_BROKEN_PIPE);
        }
    }
    if (buf != NULL && size > 0 && n > 0) {
        ssize_t r = recv((int)h, buf, size < (uint32_t)n ? size : (uint32_t)n, MSG_PEEK | MSG_DONTWAIT);
        if (read_n && r > 0) *read_n = (uint32_t)r;
    }
    if (avail) *avail = (uint32_t)n;
    ok();
    return 1;
}

EXPORT int ReadFile(intptr_t h, void *buf, uint32_t size, uint32_t *read_n, void *overlapped)
{
    ssize_t r;
    (void)overlapped;
    if (read_n) *read_n = 0;
    if (h < 0) return fail(ERROR_INVALID_HANDLE);
    if (size == 0) { ok(); return 1; }
    do r = read((int)h, buf, size); while (r < 0 && errno == EINTR);
    if (r < 0) return fail(errno == EBADF ? ERROR_INVALID_HANDLE : ERROR_BROKEN_PIPE);
    if (r == 0) return fail(ERROR_BROKEN_PIPE);
    if (read_n) *read_n = (uint32_t)r;
    ok();
    return 1;
}

EXPORT int WriteFile(intptr_t h, const void *buf, uint32_t size, uint32_t *written, void *overlapped)
{
    const char *p = (const char *)buf;
    uint32_t done = 0;
    (void)overlapped;
    if (written) *written = 0;
    if (h < 0) return fail(ERROR_INVALID_HANDLE);
    while (done < size) {
        /* MSG_NOSIGNAL: a closed peer gives EPIPE instead of a SIGPIPE that would end the process. */
        ssize_t r = send((int)h, p + done, size - done, MSG_NOSIGNAL);
        if (r < 0 && errno == ENOTSOCK) r = write((int)h, p + done, size - done);
        if (r < 0) {
            if (errno == EINTR) continue;
            if (written) *written = done;
            return fail(errno == EBADF ? ERROR_INVALID_HANDLE : ERROR_NO_DATA);
        }
        done += (uint32_t)r;
    }
    if (written) *written = done;
    ok();
    return 1;
}

/* A server call on Windows; here it ends both directions of the connection so the peer sees it. */
EXPORT int DisconnectNamedPipe(intptr_t h)
{
    if (h < 0 || shutdown((int)h, SHUT_RDWR) != 0) return fail(ERROR_INVALID_HANDLE);
    ok();
    return 1;
}

EXPORT int CloseHandle(intptr_t h)
{
    if (h < 0 || close((int)h) != 0) return fail(ERROR_INVALID_HANDLE);
    ok();
    return 1;
}

EXPORT uint32_t GetLastError(void) { return last_error; }

EXPORT void SetLastError(uint32_t code) { last_error = code; errno = (int)code; }

EXPORT uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }
