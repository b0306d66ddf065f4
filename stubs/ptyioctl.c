/* ptyioctl.so: part of the STAND-IN for the Level tracking unit hardware (see stubs/LevelUnit).
 * The stand-in's serial line is a pseudo-terminal made by socat (/dev/ttyACM0 -> /dev/pts/N).
 * Mono's SerialPort sets and reads the modem lines (DTR/RTS, CTS/DSR/CD), which a pseudo-terminal
 * refuses ("Inappropriate ioctl for device"). Preloaded (LD_PRELOAD=stubs/ptyioctl.so), this library
 * answers TIOCMBIS, TIOCMBIC, TIOCMSET and TIOCMGET for a pseudo-terminal: the lines set are kept per
 * descriptor, and a read shows them with CTS, DSR and CD up, as a connected unit would.
 * Every other call, and any call the terminal itself accepts, goes to the real ioctl.
 * Build: gcc -shared -fPIC -O2 -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

#define MAXFD 1024
static int lines[MAXFD];

static int is_pty(int fd)
{
	char path[64], target[256];
	ssize_t n;
	snprintf(path, sizeof path, "/proc/self/fd/%d", fd);
	n = readlink(path, target, sizeof target - 1);
	if (n <= 0) return 0;
	target[n] = 0;
	return strncmp(target, "/dev/pts/", 9) == 0 || strcmp(target, "/dev/ptmx") == 0;
}

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r, *bits;
	va_start(ap, req);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real(fd, req, arg);
	if (r == 0 || fd < 0 || fd >= MAXFD || (errno != ENOTTY && errno != EINVAL) || !is_pty(fd))
		return r;
	bits = (int *)arg;
	switch (req) {
	case TIOCMBIS: lines[fd] |= *bits; return 0;
	case TIOCMBIC: lines[fd] &= ~*bits; return 0;
	case TIOCMSET: lines[fd] = *bits; return 0;
	case TIOCMGET: *bits = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD; return 0;
	}
	return r;
}
