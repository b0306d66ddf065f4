/* ptyioctl.so: part of the STAND-IN for the Level tracking unit hardware (see stubs/LevelUnit).
 * The stand-in's serial line is a pseudo-terminal made by socat (/dev/ttyACM0 -> /dev/pts/N).
 * Mono's SerialPort sets and reads the modem lines (DTR/RTS, CTS/DSR/CD), which a pseudo-terminal
 * refuses ("Inappropriate ioctl for device"). Preloaded (LD_PRELOAD=stubs/ptyioctl.so), this library
 * answers TIOCMBIS, TIOCMBIC, TIOCMSET and TIOCMGET for a pseudo-terminal: the lines set are kept per
 * descriptor, and a read shows them with CTS, DSR and CD up, as a connected unit would.
 * Every other call, and any call the terminal itself accepts, goes to the real ioctl.
 * On such a line (a pseudo-terminal whose modem lines were set) a read or a write returns only once a
 * serial line would have carried its bytes, at the speed and framing the port was opened with, so
 * the unit answers at a real line's pace.
 * Build: gcc -shared -fPIC -O2 -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define MAXFD 1024
static int lines[MAXFD], serial[MAXFD];
/* when the line has carried all that was read and written so far (ns) */
static long long rxfree[MAXFD], txfree[MAXFD];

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
	serial[fd] = 1;
	switch (req) {
	case TIOCMBIS: lines[fd] |= *bits; return 0;
	case TIOCMBIC: lines[fd] &= ~*bits; return 0;
	case TIOCMSET: lines[fd] = *bits; return 0;
	case TIOCMGET: *bits = lines[fd] | TIOCM_CTS | TIOCM_DSR | TIOCM_CD; return 0;
	}
	return r;
}

/* Nanoseconds a character takes on the line: start bit, data bits, parity, stop bits at its speed. */
static long long char_ns(int fd)
{
	static const struct { speed_t s; long baud; } rates[] = { { B1200, 1200 }, { B2400, 2400 }, { B4800, 4800 },
		{ B9600, 9600 }, { B19200, 19200 }, { B38400, 38400 }, { B57600, 57600 }, { B115200, 115200 },
		{ B230400, 230400 }, { B460800, 460800 }, { B921600, 921600 } };
	struct termios t;
	unsigned i;
	if (tcgetattr(fd, &t) != 0) return 0;
	for (i = 0; i < sizeof rates / sizeof *rates; i++)
		if (rates[i].s == cfgetospeed(&t))
			return (1 + 5 + (t.c_cflag & CSIZE) / CS6 + !!(t.c_cflag & PARENB) + 1 + !!(t.c_cflag & CSTOPB)) * 1000000000LL / rates[i].baud;
	return 0;
}

/* Holds the caller until the line has carried n more characters after those before. */
static void pace(int fd, long long *free, ssize_t n)
{
	struct timespec ts;
	long long now, c;
	if (n <= 0 || fd < 0 || fd >= MAXFD || !serial[fd] || (c = char_ns(fd)) == 0) return;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	now = ts.tv_sec * 1000000000LL + ts.tv_nsec;
	if (free[fd] < now) free[fd] = now;
	free[fd] += n * c;
	ts.tv_sec = (free[fd] - now) / 1000000000LL;
	ts.tv_nsec = (free[fd] - now) % 1000000000LL;
	nanosleep(&ts, NULL);
}

ssize_t read(int fd, void *buf, size_t n)
{
	static ssize_t (*real)(int, void *, size_t);
	ssize_t r;
	if (!real) real = (ssize_t (*)(int, void *, size_t))dlsym(RTLD_NEXT, "read");
	r = real(fd, buf, n);
	pace(fd, rxfree, r);
	return r;
}

ssize_t write(int fd, const void *buf, size_t n)
{
	static ssize_t (*real)(int, const void *, size_t);
	ssize_t r;
	if (!real) real = (ssize_t (*)(int, const void *, size_t))dlsym(RTLD_NEXT, "write");
	r = real(fd, buf, n);
	pace(fd, txfree, r);
	return r;
}

int close(int fd)
{
	static int (*real)(int);
	if (!real) real = (int (*)(int))dlsym(RTLD_NEXT, "close");
	if (fd >= 0 && fd < MAXFD) serial[fd] = lines[fd] = 0;
	return real(fd);
}
