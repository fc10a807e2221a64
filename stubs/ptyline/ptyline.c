/*
 * STAND-IN : bibliothèque LD_PRELOAD pour une ligne série sur pseudo-terminal.
 * Un pseudo-terminal refuse les appels des signaux modem (TIOCMGET, TIOCMSET, TIOCMBIS,
 * TIOCMBIC) avec ENOTTY, et SerialPort.Open de Mono échoue alors. Cette enveloppe d'ioctl
 * répond succès à ces seuls appels, quand l'appel réel échoue avec ENOTTY.
 * gcc -shared -fPIC -o libptyline.so ptyline.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
