/* Stands in for Windows' Iphlpapi.dll GetAdaptersAddresses, from which Ba_Register reads the network cards'
   hardware addresses: lists this machine's adapters (getifaddrs, AF_PACKET; loopback last) in the layout of
   Ba_Register.IP_Adapter_Addresses. example/Example.csproj builds it (obj/libIphlpapi.so) and maps it in Presenter.dll.config. */
#include <ifaddrs.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <string.h>

typedef struct Adapter {
	unsigned Length, IfIndex;
	struct Adapter *Next;
	char *AdapterName;
	void *FirstUnicastAddress, *FirstAnycastAddress, *FirstMulticastAddress, *FirstDnsServerAddress, *DnsSuffix, *Description, *FriendlyName;
	unsigned char PhysicalAddress[8];
	unsigned PhysicalAddressLength, Flags, Mtu, IfType, OperStatus, Ipv6IfIndex, ZoneIndices;
	void *FirstPrefix;
} Adapter;

typedef struct { Adapter a; char name[IFNAMSIZ]; } Entry;

unsigned GetAdaptersAddresses(unsigned family, unsigned flags, void *reserved, Entry *buf, unsigned *size)
{
	struct ifaddrs *all, *i;
	unsigned n = 0, k = 0;
	if (getifaddrs(&all)) return 31; /* ERROR_GEN_FAILURE */
	for (i = all; i; i = i->ifa_next) if (i->ifa_addr && i->ifa_addr->sa_family == AF_PACKET) n++;
	if (!n || !buf || *size < n * sizeof(Entry)) {
		if (n) *size = n * sizeof(Entry);
		freeifaddrs(all);
		return n ? 111 : 232; /* ERROR_BUFFER_OVERFLOW, ERROR_NO_DATA */
	}
	memset(buf, 0, n * sizeof(Entry));
	for (int loop = 0; loop < 2; loop++)
		for (i = all; i; i = i->ifa_next) {
			struct sockaddr_ll *s = (struct sockaddr_ll *)i->ifa_addr;
			if (!s || s->sll_family != AF_PACKET || ((i->ifa_flags & IFF_LOOPBACK) != 0) != loop) continue;
			Entry *e = buf + k;
			e->a.Length = sizeof(Adapter);
			e->a.IfIndex = s->sll_ifindex;
			e->a.Next = ++k < n ? &buf[k].a : 0;
			strncpy(e->name, i->ifa_name, IFNAMSIZ - 1);
			e->a.AdapterName = e->name;
			e->a.PhysicalAddressLength = s->sll_halen < 8 ? s->sll_halen : 8;
			memcpy(e->a.PhysicalAddress, s->sll_addr, e->a.PhysicalAddressLength);
		}
	freeifaddrs(all);
	return 0;
}
