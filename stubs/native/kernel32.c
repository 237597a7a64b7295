/* Stand-in for the kernel32.dll serial-port calls that usbcomm makes (libkernel32.so, mapped in
   the exe's config): the same calls done on a Linux terminal with termios. A port name
   "\\.\NAME" opens NAME. */
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    int dcblength, baudrate, fbitfields;
    short wreserved, xonlim, xofflim;
    unsigned char bytesize, parity, stopbits, xonchar, xoffchar, errorchar, eofchar, evtchar;
    short wreserved1;
} DCB;

typedef struct {
    int readintervaltimeout, readtotaltimeoutmultiplier, readtotaltimeoutconstant;
    int writetotaltimeoutmultiplier, writetotaltimeoutconstant;
} COMMTIMEOUTS;

#define MAX_PORTS 1024
static COMMTIMEOUTS port_timeouts[MAX_PORTS];

intptr_t CreateFile(const char *name, int access, int share, void *security, int disposition, int flags, void *template_file)
{
    if (strncmp(name, "\\\\.\\", 4) == 0)
        name += 4;
    return open(name, O_RDWR | O_NOCTTY);
}

int GetCommState(intptr_t port, DCB *dcb)
{
    struct termios tio;
    if (tcgetattr((int)port, &tio) != 0)
        return 0;
    dcb->dcblength = sizeof *dcb;
    dcb->bytesize = 8;
    return 1;
}

int SetCommState(intptr_t port, DCB *dcb)
{
    struct termios tio;
    speed_t speed = dcb->baudrate >= 115200 ? B115200 : dcb->baudrate >= 57600 ? B57600 : B9600;
    if (tcgetattr((int)port, &tio) != 0)
        return 0;
    cfmakeraw(&tio);
    cfsetspeed(&tio, speed);
    return tcsetattr((int)port, TCSANOW, &tio) == 0;
}

int GetCommTimeouts(intptr_t port, COMMTIMEOUTS *timeouts)
{
    if (port < 0 || port >= MAX_PORTS)
        return 0;
    *timeouts = port_timeouts[port];
    return 1;
}

int SetCommTimeouts(intptr_t port, COMMTIMEOUTS *timeouts)
{
    if (port < 0 || port >= MAX_PORTS)
        return 0;
    port_timeouts[port] = *timeouts;
    return 1;
}

int PurgeComm(intptr_t port, int flags)
{
    if (flags & 0x0008)
        tcflush((int)port, TCIFLUSH);
    if (flags & 0x0004)
        tcflush((int)port, TCOFLUSH);
    return 1;
}

int WriteFile(intptr_t port, const unsigned char *buffer, int count, int *written, void *overlapped)
{
    *written = 0;
    while (*written < count) {
        ssize_t n = write((int)port, buffer + *written, count - *written);
        if (n < 0)
            return 0;
        *written += (int)n;
    }
    return 1;
}

/* Reads up to count bytes, waiting at most the total read time-out that was set for the port; as
   on Windows, a time-out is no failure, it just reads fewer bytes. */
int ReadFile(intptr_t port, unsigned char *buffer, int count, int *read_count, void *overlapped)
{
    COMMTIMEOUTS t = port >= 0 && port < MAX_PORTS ? port_timeouts[port] : (COMMTIMEOUTS){0};
    long wait_ms = t.readtotaltimeoutconstant + (long)t.readtotaltimeoutmultiplier * count;
    struct timespec start, now;
    clock_gettime(CLOCK_MONOTONIC, &start);
    *read_count = 0;
    while (*read_count < count) {
        struct pollfd pfd = { (int)port, POLLIN, 0 };
        long left;
        ssize_t n;
        clock_gettime(CLOCK_MONOTONIC, &now);
        left = wait_ms - ((now.tv_sec - start.tv_sec) * 1000 + (now.tv_nsec - start.tv_nsec) / 1000000);
        if (left <= 0 || poll(&pfd, 1, (int)left) <= 0)
            break;
        n = read((int)port, buffer + *read_count, count - *read_count);
        if (n <= 0)
            return 0;
        *read_count += (int)n;
    }
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}
