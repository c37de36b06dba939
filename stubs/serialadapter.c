/* Stands in for the USB serial adapter the program opens its port on. Behind socat the port is a
 * pseudo-terminal, which has no modem lines (DTR, RTS, ...) and keeps 8 data bits without parity,
 * so under Mono SerialPort.Open fails on it. Loaded with LD_PRELOAD, this keeps the modem line
 * states itself where the real ioctl fails with ENOTTY, and lets a pseudo-terminal take the rest
 * of a line setting whose character format it refuses (glibc reports that as EINVAL). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    int *lines;
    int result;

    va_start(args, request);
    lines = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, lines);
    if (result == -1 && errno == ENOTTY)
    {
        switch (request)
        {
        case TIOCMGET: *lines = modem_lines; return 0;
        case TIOCMSET: modem_lines = *lines; return 0;
        case TIOCMBIS: modem_lines |= *lines; return 0;
        case TIOCMBIC: modem_lines &= ~*lines; return 0;
        }
    }
    return result;
}

int tcsetattr(int fd, int actions, const struct termios *settings)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios line = *settings;
    int result;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    result = real_tcsetattr(fd, actions, settings);
    if (result == -1 && errno == EINVAL && (settings->c_cflag & (CSIZE | PARENB)) != CS8)
    {
        line.c_cflag = (line.c_cflag & ~(CSIZE | PARENB | PARODD)) | CS8;
        result = real_tcsetattr(fd, actions, &line);
    }
    return result;
}
