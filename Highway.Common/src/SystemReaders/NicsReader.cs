/*
 * Builds a snapshot of the machine's network interfaces as Nic records. Read lists every
 * interface, keeps those the subclass's IsPhysicalNetworkInterface accepts, and maps each through
 * ToNic. ToNic fills the common fields from System.Net.NetworkInformation, then asks the subclass
 * for static DNS servers, IPv6 details and DHCP details.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Highway.Common.SystemReaders;

public abstract class NicsReader : ReaderBase<Nic[]>
{
    /// <summary>
    /// State returns this empty array until a Load succeeds.
    /// </summary>
    protected NicsReader(ILogger<NicsReader> logger) : base(logger, []) { }

    protected override Nic[] Read()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(IsPhysicalNetworkInterface)
            .Select(ToNic)
            .ToArray();
    }

    private Nic ToNic(NetworkInterface ifc)
    {
        var properties = ifc.GetIPProperties();

        var unicastIPv6Addresses = properties.UnicastAddresses.WhereFamilyIs(AddressFamily.InterNetworkV6);
        // Only the first IPv4 unicast address is kept, and its mask becomes Ipv4SubnetMask, so
        // secondary IPv4 addresses are dropped.
        var unicastIPv4Address = properties.UnicastAddresses.WhereFamilyIs(AddressFamily.InterNetwork).FirstOrDefault();
        // Fetched once per interface so each DNS server below can be marked static by membership
        // in this array.
        var staticDnsAddresses = GetStaticallyAssignedDnsServers(ifc.Id);

        // The five Ethernet kinds collapse to Ethernet and both Wwanpp kinds to MobileBroadband;
        // anything else, such as Loopback or Tunnel, becomes Other.
        var nicType = ifc.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Ethernet
                or NetworkInterfaceType.Ethernet3Megabit
                or NetworkInterfaceType.FastEthernetT
                or NetworkInterfaceType.FastEthernetFx
                or NetworkInterfaceType.GigabitEthernet => NicType.Ethernet,
            NetworkInterfaceType.Wireless80211 => NicType.Wifi,
            NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => NicType.MobileBroadband,
            _ => NicType.Other,
        };

        // Index uses the IPv6 interface index when IPv6 is supported, otherwise the IPv4 one;
        // Ipv6LinkLocalAddress is the first link-local IPv6 unicast address, or null if there is
        // none.
        var nic = new Nic(
            Index: ifc.Supports(NetworkInterfaceComponent.IPv6)
                ? properties.GetIPv6Properties().Index
                : properties.GetIPv4Properties().Index,
            Id: ifc.Id,
            Name: ifc.Name,
            Description: ifc.Description,
            Type: nicType,
            Status: ifc.OperationalStatus,
            MacAddress: ifc.GetPhysicalAddress(),
            SupportsIPv4: ifc.Supports(NetworkInterfaceComponent.IPv4),
            SupportsIPv6: ifc.Supports(NetworkInterfaceComponent.IPv6),
            Ipv4Address: unicastIPv4Address?.Address,
            Ipv4SubnetMask: unicastIPv4Address?.IPv4Mask,
            GatewayIpAddresses: properties.GatewayAddresses.Select(adr => adr.Address).ToArray(),
            DnsSuffix: properties.DnsSuffix,
            DnsServerAddresses: properties.DnsAddresses.Select(x => new DnsServerAddress(x, staticDnsAddresses.Contains(x))).ToArray(),
            Ipv6LinkLocalAddress: unicastIPv6Addresses.FirstOrDefault(adr => adr.IsIPv6LinkLocal)?.Address);

        // These subclass hooks supply the fields that System.Net.NetworkInformation does not cover
        // here, and the with-expression copies them onto the record built above.
        var ipv6Properties = GetIpv6Properties(ifc);
        var dhcpProperties = GetDhcpProperties(ifc);

        return nic with
        {
            Ipv6StaticAddress = ipv6Properties.StaticAddress,
            Ipv6TemporaryAddresses = ipv6Properties.TemporaryAddresses.ToArray(),
            DhcpEnabled = dhcpProperties.IsEnabled,
            AutomaticAddressingEnabled = dhcpProperties.AutomaticAddressingEnabled,
            DhcpLeaseExpires = dhcpProperties.LeaseExpires,
            DhcpServerAddresses = dhcpProperties.ServerAddresses.ToArray(),
        };
    }

    protected abstract Ipv6Properties GetIpv6Properties(NetworkInterface ifc);
    protected abstract DhcpProperties GetDhcpProperties(NetworkInterface ifc);
    protected abstract bool IsPhysicalNetworkInterface(NetworkInterface ifc);
    protected abstract IPAddress[] GetStaticallyAssignedDnsServers(string interfaceId);
}
