/* Stand-in for the kernel32.dll named-pipe calls the page and the deployment service stand-in
 * make, on Unix-domain sockets. The pipe name \\.\pipe\NAME becomes the socket file NAME in the
 * temp folder; SOCK_SEQPACKET keeps each write one message, so ReadFile returns a whole message.
 * Errors are left in errno, where Marshal.GetLastWin32Error reads them. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define ERROR_BROKEN_PIPE 109

typedef struct { int listener; int client; struct sockaddr_un addr; } pipe_handle;

static int socket_address(const char *name, struct sockaddr_un *addr)
{
    const char *base = strrchr(name, '\\');
    const char *dir = getenv("TMPDIR");
    memset(addr, 0, sizeof *addr);
    addr->sun_family = AF_UNIX;
    return snprintf(addr->sun_path, sizeof addr->sun_path, "%s/%s", dir && *dir ? dir : "/tmp",
                    base ? base + 1 : name) < (int)sizeof addr->sun_path;
}

intptr_t CreateNamedPipe(const char *name, uint32_t open_mode, uint32_t pipe_mode, uint32_t max_instances,
                         uint32_t out_size, uint32_t in_size, uint32_t timeout, void *security)
{
    pipe_handle *pipe = calloc(1, sizeof *pipe);
    if (!pipe || !socket_address(name, &pipe->addr)) { free(pipe); errno = ENAMETOOLONG; return INVALID_HANDLE_VALUE; }
    unlink(pipe->addr.sun_path);
    pipe->client = -1;
    pipe->listener = socket(AF_UNIX, SOCK_SEQPACKET, 0);
    if (pipe->listener < 0 || bind(pipe->listener, (struct sockaddr *)&pipe->addr, sizeof pipe->addr) < 0 ||
        listen(pipe->listener, (int)max_instances) < 0) {
        int error = errno;
        if (pipe->listener >= 0) close(pipe->listener);
        free(pipe);
        errno = error;
        return INVALID_HANDLE_VALUE;
    }
    return (intptr_t)pipe;
}

int ConnectNamedPipe(pipe_handle *pipe, void *overlapped)
{
    do pipe->client = accept(pipe->listener, NULL, NULL); while (pipe->client < 0 && errno == EINTR);
    return pipe->client >= 0;
}

int ReadFile(pipe_handle *pipe, void *buffer, uint32_t size, uint32_t *read, void *overlapped)
{
    ssize_t n;
    do n = recv(pipe->client, buffer, size, 0); while (n < 0 && errno == EINTR);
    *read = n > 0 ? (uint32_t)n : 0;
    if (n == 0) errno = ERROR_BROKEN_PIPE;
    return n > 0;
}

int WriteFile(pipe_handle *pipe, const void *buffer, uint32_t size, uint32_t *written, void *overlapped)
{
    ssize_t n = send(pipe->client, buffer, size, MSG_NOSIGNAL);
    *written = n > 0 ? (uint32_t)n : 0;
    return n == (ssize_t)size;
}

int DisconnectNamedPipe(pipe_handle *pipe)
{
    int ok = pipe->client >= 0 && close(pipe->client) == 0;
    pipe->client = -1;
    return ok;
}

int CloseHandle(pipe_handle *pipe)
{
    DisconnectNamedPipe(pipe);
    close(pipe->listener);
    unlink(pipe->addr.sun_path);
    free(pipe);
    return 1;
}

/* The client side: connect (waiting up to timeout ms for the server), write one message, read the
 * reply, close. */
int CallNamedPipe(const char *name, const void *in, uint32_t in_size, void *out, uint32_t out_size,
                  uint32_t *read, uint32_t timeout)
{
    struct sockaddr_un addr;
    struct timespec pause = { 0, 10 * 1000 * 1000 };
    int fd, ok = 0;
    if (!socket_address(name, &addr)) { errno = ENAMETOOLONG; return 0; }
    for (uint32_t waited = 0;; waited += 10) {
        if ((fd = socket(AF_UNIX, SOCK_SEQPACKET, 0)) < 0) return 0;
        if (connect(fd, (struct sockaddr *)&addr, sizeof addr) == 0) break;
        int e = errno;
        close(fd);
        errno = e;
        if (waited >= timeout || (e != ENOENT && e != ECONNREFUSED && e != EAGAIN)) return 0;
        nanosleep(&pause, NULL);
    }
    if (send(fd, in, in_size, MSG_NOSIGNAL) == (ssize_t)in_size) {
        ssize_t n = recv(fd, out, out_size, 0);
        *read = n > 0 ? (uint32_t)n : 0;
        ok = n > 0;
        if (n == 0) errno = ERROR_BROKEN_PIPE;
    }
    int e = errno;
    close(fd);
    errno = e;
    return ok;
}
