/*
 * Stand-in for Windows' iphlpapi.dll, used only for tests and the example on this machine
 * (Linux, under Mono). Built as libiphlpapi.so next to the test or example assembly, where
 * Mono finds it for [DllImport("iphlpapi.dll")].
 *
 * It has only GetIpAddrTable, in Windows' contract, and lists this machine's LOOPBACK IPv4
 * addresses only, so every broadcast address the library computes from it
 * ((addr & mask) | ~mask, e.g. 127.255.255.255) stays on this machine.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>
#include <stdint.h>
#include <string.h>

#define NO_ERROR 0u
#define ERROR_INSUFFICIENT_BUFFER 122u
#define ERROR_INVALID_PARAMETER 87u

typedef struct {            /* MIB_IPADDRROW, 24 bytes */
    uint32_t dwAddr;        /* network byte order, as in in_addr */
    uint32_t dwIndex;
    uint32_t dwMask;
    uint32_t dwBCastAddr;
    uint32_t dwReasmSize;
    uint16_t unused1;
    uint16_t wType;
} MIB_IPADDRROW;

typedef struct {
    uint32_t dwNumEntries;
    MIB_IPADDRROW table[1];
} MIB_IPADDRTABLE;

#define MIB_IPADDR_PRIMARY 0x0001

static int wanted(const struct ifaddrs *a)
{
    return a->ifa_addr && a->ifa_addr->sa_family == AF_INET && (a->ifa_flags & IFF_LOOPBACK);
}

uint32_t GetIpAddrTable(MIB_IPADDRTABLE *pIpAddrTable, uint32_t *pdwSize, int bOrder)
{
    struct ifaddrs *list, *a;
    uint32_t count = 0, need, i = 0;
    (void)bOrder; /* rows come in getifaddrs order */

    if (!pdwSize)
        return ERROR_INVALID_PARAMETER;
    if (getifaddrs(&list) != 0)
        list = NULL; /* no addresses: an empty table */
    for (a = list; a; a = a->ifa_next)
        if (wanted(a))
            count++;
    need = 4 + count * (uint32_t)sizeof(MIB_IPADDRROW);
    if (!pIpAddrTable || *pdwSize < need) {
        *pdwSize = need;
        freeifaddrs(list);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    memset(pIpAddrTable, 0, need);
    for (a = list; a; a = a->ifa_next) {
        MIB_IPADDRROW *row;
        uint32_t mask;
        if (!wanted(a))
            continue;
        row = &pIpAddrTable->table[i++];
        row->dwAddr = ((const struct sockaddr_in *)a->ifa_addr)->sin_addr.s_addr;
        mask = a->ifa_netmask ? ((const struct sockaddr_in *)a->ifa_netmask)->sin_addr.s_addr
                              : htonl(0xFF000000u);
        row->dwMask = mask;
        row->dwIndex = if_nametoindex(a->ifa_name);
        row->dwBCastAddr = 1; /* Windows stores the broadcast's low bit here */
        row->dwReasmSize = 65535;
        row->wType = MIB_IPADDR_PRIMARY;
    }
    pIpAddrTable->dwNumEntries = i;
    freeifaddrs(list);
    return NO_ERROR;
}
