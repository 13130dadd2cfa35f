/* Stand-in for the modem lines (DTR, RTS, ...) of a serial port, on a pseudo-terminal, for Mono's SerialPort.
 * Mono sets the modem lines when it opens a port; a pseudo-terminal has none, so the ioctl fails with ENOTTY and
 * SerialPort.Open throws "Inappropriate ioctl for device". Loaded with LD_PRELOAD (tests/run.sh builds it), this
 * makes TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC succeed on pseudo-terminal slaves (no lines set); every other ioctl,
 * and these on any other device, go through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    struct stat st;
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
        && fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
