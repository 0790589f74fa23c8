/* Stand-in for a serial device's modem lines: a pseudo terminal (the far end of a socat pty
 * pair) has no DTR/RTS/CTS lines, so Mono's SerialPort.Open fails on their ioctls. Preloaded with
 * LD_PRELOAD, this ioctl lets TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed where the real call
 * fails with ENOTTY or EINVAL; TIOCMGET then reports the lines as asserted. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        errno = 0;
        return 0;
    }
    return result;
}
