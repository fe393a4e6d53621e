/* Preloaded into the test run by .ci/run. Mono's SerialPort (6.8) reads and sets the modem lines
   of a port it opens (TIOCMGET/TIOCMSET); a pseudo-terminal refuses both with ENOTTY on Linux
   5.13 and later, where Mono expects EINVAL, so it can't open the pty socat bridges to the DSP
   stand-in. On a terminal, this lets those two calls succeed with no lines set. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!next)
        next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = next(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) && (request == TIOCMGET || request == TIOCMSET) && isatty(fd)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
