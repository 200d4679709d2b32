/* Part of the controller stand-in, for tests and trying the program: LD_PRELOAD library that lets
   Mono's SerialPort open a pseudo-terminal by ignoring failed modem-control ioctls (DTR/RTS). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

int ioctl(int fd, unsigned long request, ...)
{
	static ioctl_fn real_ioctl;
	va_list ap;
	void *arg;
	int res;

	if (!real_ioctl)
		real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);

	res = real_ioctl(fd, request, arg);
	if (res != 0) {
		switch (request) {
		case TIOCMGET:
			if (arg)
				*(int *)arg = TIOCM_DTR | TIOCM_RTS;
			return 0;
		case TIOCMSET:
		case TIOCMBIS:
		case TIOCMBIC:
			return 0;
		}
	}
	return res;
}
