/* Stand-in for the Windows file calls that ADSFile imports from kernel32, built into libkernel32.so.
   A handle is a file descriptor; the stream "file:stream" is kept as a plain file of that name. */
#include <fcntl.h>
#include <sys/stat.h>
#include <unistd.h>

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_ALWAYS 2
#define INVALID_HANDLE 0xFFFFFFFFu

unsigned int CreateFile(const char *name, unsigned int access, unsigned int share, void *attributes,
                        unsigned int disposition, unsigned int flags, void *templateFile)
{
    int mode = (access & GENERIC_WRITE) ? ((access & GENERIC_READ) ? O_RDWR : O_WRONLY) : O_RDONLY;
    if (disposition == CREATE_ALWAYS)
        mode |= O_CREAT | O_TRUNC;
    int fd = open(name, mode, 0644);
    return fd < 0 ? INVALID_HANDLE : (unsigned int)fd;
}

unsigned int GetFileSize(unsigned int handle, unsigned int *sizeHigh)
{
    struct stat st;
    if (fstat((int)handle, &st) != 0)
        return INVALID_HANDLE;
    if (sizeHigh)
        *sizeHigh = (unsigned int)((unsigned long long)st.st_size >> 32);
    return (unsigned int)st.st_size;
}

unsigned int ReadFile(unsigned int handle, unsigned char *buffer, unsigned int count, unsigned int *done, void *overlapped)
{
    ssize_t n = 0;
    *done = 0;
    while (*done < count && (n = read((int)handle, buffer + *done, count - *done)) > 0)
        *done += (unsigned int)n;
    return n >= 0;
}

int WriteFile(unsigned int handle, const unsigned char *buffer, unsigned int count, unsigned int *done, void *overlapped)
{
    ssize_t n = 0;
    *done = 0;
    while (*done < count && (n = write((int)handle, buffer + *done, count - *done)) > 0)
        *done += (unsigned int)n;
    return *done == count;
}

int CloseHandle(unsigned int handle)
{
    return close((int)handle) == 0;
}
