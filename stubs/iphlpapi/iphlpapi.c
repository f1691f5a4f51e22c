/* Stand-in for the Win32 IP Helper library (iphlpapi.dll) on Linux. It implements
   GetExtendedTcpTable for AF_INET and TCP_TABLE_OWNER_PID_ALL from /proc/net/tcp, finding each
   connection's process through the socket descriptors under /proc/<pid>/fd. The table is laid
   out as on Windows: a 4-byte row count, then 24-byte rows of state, local address and port,
   remote address and port, and owning process id, addresses and ports in network byte order. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define AF_INET_WIN 2
#define TCP_TABLE_OWNER_PID_ALL 5

typedef struct {
    uint32_t state;
    uint32_t localAddr;
    uint8_t localPort[4];
    uint32_t remoteAddr;
    uint8_t remotePort[4];
    uint32_t owningPid;
} TcpRow;

/* Linux's TCP states (1 ESTABLISHED .. 11 CLOSING) as MIB_TCP_STATE values. */
static const uint32_t mibState[] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };

static void putPort(uint8_t *bytes, unsigned port)
{
    bytes[0] = (uint8_t)(port >> 8);
    bytes[1] = (uint8_t)port;
    bytes[2] = bytes[3] = 0;
}

/* Reads every IPv4 TCP socket; the inode of row i goes to inodes[i]. */
static int readTable(TcpRow **rows, unsigned long **inodes)
{
    FILE *f = fopen("/proc/net/tcp", "r");
    char line[512];
    int count = 0, size = 0;
    *rows = NULL;
    *inodes = NULL;
    if (!f)
        return 0;
    fgets(line, sizeof line, f); /* the heading */
    while (fgets(line, sizeof line, f)) {
        unsigned localAddr, localPort, remoteAddr, remotePort, state;
        unsigned long inode;
        if (sscanf(line, " %*d: %8X:%4X %8X:%4X %2X %*s %*s %*s %*s %*s %lu",
                   &localAddr, &localPort, &remoteAddr, &remotePort, &state, &inode) != 6)
            continue;
        if (count == size) {
            size = size ? size * 2 : 64;
            *rows = realloc(*rows, size * sizeof(TcpRow));
            *inodes = realloc(*inodes, size * sizeof(unsigned long));
        }
        TcpRow *row = &(*rows)[count];
        /* The kernel prints the address as the 32-bit word it holds in network byte order. */
        row->state = state < sizeof mibState / sizeof *mibState ? mibState[state] : 0;
        row->localAddr = localAddr;
        putPort(row->localPort, localPort);
        row->remoteAddr = remoteAddr;
        putPort(row->remotePort, remotePort);
        row->owningPid = 0;
        (*inodes)[count++] = inode;
    }
    fclose(f);
    return count;
}

/* Gives each row the process that holds its socket. */
static void findOwners(TcpRow *rows, const unsigned long *inodes, int count)
{
    DIR *proc = opendir("/proc");
    struct dirent *p;
    if (!proc)
        return;
    while ((p = readdir(proc)) != NULL) {
        char path[300], link[64];
        int pid = atoi(p->d_name);
        if (pid <= 0)
            continue;
        snprintf(path, sizeof path, "/proc/%d/fd", pid);
        DIR *fds = opendir(path);
        struct dirent *fd;
        if (!fds)
            continue;
        while ((fd = readdir(fds)) != NULL) {
            unsigned long inode;
            snprintf(path, sizeof path, "/proc/%d/fd/%s", pid, fd->d_name);
            ssize_t n = readlink(path, link, sizeof link - 1);
            if (n <= 0)
                continue;
            link[n] = 0;
            if (sscanf(link, "socket:[%lu]", &inode) != 1 || inode == 0)
                continue;
            for (int i = 0; i < count; i++)
                if (inodes[i] == inode)
                    rows[i].owningPid = (uint32_t)pid;
        }
        closedir(fds);
    }
    closedir(proc);
}

uint32_t GetExtendedTcpTable(void *table, uint32_t *size, int sort, uint32_t af, int tableClass, uint32_t reserved)
{
    TcpRow *rows;
    unsigned long *inodes;
    (void)sort;
    (void)reserved;
    if (size == NULL || af != AF_INET_WIN || tableClass != TCP_TABLE_OWNER_PID_ALL)
        return ERROR_INVALID_PARAMETER;
    int count = readTable(&rows, &inodes);
    uint32_t needed = 4 + count * sizeof(TcpRow);
    uint32_t result = ERROR_INSUFFICIENT_BUFFER;
    if (table != NULL && *size >= needed) {
        findOwners(rows, inodes, count);
        *(uint32_t *)table = (uint32_t)count;
        if (count)
            memcpy((char *)table + 4, rows, count * sizeof(TcpRow));
        result = NO_ERROR;
    }
    *size = needed;
    free(rows);
    free(inodes);
    return result;
}
