/*
 * Stand-in for Windows' kernel32.dll, which Linux lacks. It is not Windows: it carries out, over
 * POSIX, only the calls that SyveNor makes (CreateFileW, CloseHandle, GetFileSizeEx,
 * SetFilePointer, ReadFile, WriteFile, SetEndOfFile, DeviceIoControl), so that WinApiFile runs
 * under Mono. A path "\\.\NAME" (physical disk) or "\\?\NAME" (volume) opens the file NAME, a disk
 * image whose geometry and partition length are its size in whole 512-byte sectors. Share modes
 * are not enforced. Errors are left in errno as Win32 error codes, where Mono's SetLastError reads
 * them.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define INVALID_HANDLE ((intptr_t)-1)
/* Mono releases a SafeFileHandle through its own file layer, which reads the low 32 bits as one
 * of its descriptors: handles start here so that none is taken for one. */
#define HANDLE_BASE 0x40000000
#define SECTOR 512

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_FILE_EXISTS 80
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NOT_SUPPORTED 50
#define ERROR_DISK_FULL 112

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define GENERIC_ALL 0x10000000u

#define IOCTL_DISK_GET_DRIVE_GEOMETRY 0x00070000u
#define IOCTL_DISK_GET_PARTITION_INFO 0x00074004u
#define IOCTL_ALLOW_EXTENDED_DASD_IO 0x00090083u

typedef struct {
    int64_t Cylinders;
    uint32_t MediaType;
    uint32_t TracksPerCylinder;
    uint32_t SectorsPerTrack;
    uint32_t BytesPerSector;
} DISK_GEOMETRY;

typedef struct {
    int64_t StartingOffset;
    int64_t PartitionLength;
    int32_t HiddenSectors;
    int32_t PartitionNumber;
    uint8_t PartitionType;
    uint8_t BootIndicator;
    uint8_t RecognizedPartition;
    uint8_t RewritePartition;
} PARTITION_INFORMATION;

static int fail(int win32Error)
{
    errno = win32Error;
    return 0;
}

static int win32_from_errno(int e)
{
    switch (e) {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EROFS: case EISDIR: return ERROR_ACCESS_DENIED;
    case EEXIST: return ERROR_FILE_EXISTS;
    case EBADF: return ERROR_INVALID_HANDLE;
    case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
    case ENOSPC: return ERROR_DISK_FULL;
    default: return ERROR_INVALID_PARAMETER;
    }
}

static int fd_of(intptr_t handle)
{
    if (handle < HANDLE_BASE || handle > HANDLE_BASE + 0xFFFFFF)
        return -1;
    return (int)(handle - HANDLE_BASE);
}

/* UTF-16 to UTF-8; the caller frees the result. */
static char *utf8_from_utf16(const uint16_t *s)
{
    size_t n = 0, o = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1);
    if (!out)
        return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | c >> 6);
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | c >> 12);
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | c >> 18);
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

intptr_t CreateFileW(const uint16_t *fileName, uint32_t desiredAccess, uint32_t shareMode,
                     void *securityAttributes, uint32_t creationDisposition,
                     uint32_t flagsAndAttributes, intptr_t templateFile)
{
    static const int creation[] = { -1, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    (void)shareMode; (void)securityAttributes; (void)flagsAndAttributes; (void)templateFile;

    if (!fileName || creationDisposition < 1 || creationDisposition > 5)
        return fail(ERROR_INVALID_PARAMETER), INVALID_HANDLE;
    char *path = utf8_from_utf16(fileName);
    if (!path)
        return fail(ERROR_NOT_ENOUGH_MEMORY), INVALID_HANDLE;
    const char *name = path;
    if (strncmp(name, "\\\\.\\", 4) == 0 || strncmp(name, "\\\\?\\", 4) == 0)
        name += 4;

    int readable = (desiredAccess & (GENERIC_READ | GENERIC_ALL)) != 0;
    int writable = (desiredAccess & (GENERIC_WRITE | GENERIC_ALL)) != 0;
    int flags = writable ? (readable ? O_RDWR : O_WRONLY) : O_RDONLY;
    int fd = open(name, flags | creation[creationDisposition] | O_CLOEXEC, 0644);
    int err = errno;
    free(path);
    if (fd < 0)
        return fail(win32_from_errno(err)), INVALID_HANDLE;
    return HANDLE_BASE + fd;
}

int CloseHandle(intptr_t handle)
{
    int fd = fd_of(handle);
    if (fd < 0 || close(fd) != 0)
        return fail(ERROR_INVALID_HANDLE);
    return 1;
}

int GetFileSizeEx(intptr_t handle, int64_t *size)
{
    struct stat st;
    if (fstat(fd_of(handle), &st) != 0)
        return fail(win32_from_errno(errno));
    *size = st.st_size;
    return 1;
}

uint32_t SetFilePointer(intptr_t handle, int32_t distanceLow, int32_t *distanceHigh, uint32_t moveMethod)
{
    static const int whence[] = { SEEK_SET, SEEK_CUR, SEEK_END };
    int64_t distance = distanceHigh ? ((int64_t)*distanceHigh << 32) | (uint32_t)distanceLow : distanceLow;
    if (moveMethod > 2)
        return fail(ERROR_INVALID_PARAMETER), 0xFFFFFFFFu;
    off_t pos = lseek(fd_of(handle), (off_t)distance, whence[moveMethod]);
    if (pos < 0)
        return fail(win32_from_errno(errno)), 0xFFFFFFFFu;
    if (distanceHigh)
        *distanceHigh = (int32_t)((int64_t)pos >> 32);
    errno = 0;
    return (uint32_t)pos;
}

int ReadFile(intptr_t handle, void *buffer, uint32_t toRead, uint32_t *bytesRead, void *overlapped)
{
    uint32_t done = 0;
    (void)overlapped;
    while (done < toRead) {
        ssize_t n = read(fd_of(handle), (char *)buffer + done, toRead - done);
        if (n < 0 && errno == EINTR)
            continue;
        if (n < 0)
            return fail(win32_from_errno(errno));
        if (n == 0)
            break;
        done += (uint32_t)n;
    }
    if (bytesRead)
        *bytesRead = done;
    return 1;
}

int WriteFile(intptr_t handle, const void *buffer, uint32_t toWrite, uint32_t *written, void *overlapped)
{
    uint32_t done = 0;
    (void)overlapped;
    while (done < toWrite) {
        ssize_t n = write(fd_of(handle), (const char *)buffer + done, toWrite - done);
        if (n < 0 && errno == EINTR)
            continue;
        if (n < 0)
            return fail(win32_from_errno(errno));
        done += (uint32_t)n;
    }
    if (written)
        *written = done;
    return 1;
}

int SetEndOfFile(intptr_t handle)
{
    int fd = fd_of(handle);
    off_t pos = lseek(fd, 0, SEEK_CUR);
    if (pos < 0 || ftruncate(fd, pos) != 0)
        return fail(win32_from_errno(errno));
    return 1;
}

int DeviceIoControl(intptr_t handle, uint32_t code, void *inBuffer, uint32_t inSize,
                    void *outBuffer, uint32_t outSize, uint32_t *returned, void *overlapped)
{
    struct stat st;
    (void)inBuffer; (void)inSize; (void)overlapped;
    if (fstat(fd_of(handle), &st) != 0)
        return fail(win32_from_errno(errno));
    int64_t sectors = st.st_size / SECTOR;
    uint32_t size = 0;

    if (code == IOCTL_DISK_GET_DRIVE_GEOMETRY) {
        DISK_GEOMETRY g = { sectors, 12 /* FixedMedia */, 1, 1, SECTOR };
        if (outSize < sizeof g)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memcpy(outBuffer, &g, size = sizeof g);
    } else if (code == IOCTL_DISK_GET_PARTITION_INFO) {
        PARTITION_INFORMATION p = { 0, sectors * SECTOR, 0, 1, 0x07, 0, 1, 0 };
        if (outSize < sizeof p)
            return fail(ERROR_INSUFFICIENT_BUFFER);
        memcpy(outBuffer, &p, size = sizeof p);
    } else if (code != IOCTL_ALLOW_EXTENDED_DASD_IO) {
        return fail(ERROR_NOT_SUPPORTED);
    }
    if (returned)
        *returned = size;
    return 1;
}
