// Stands in for WindowsNicsReader on a machine that is not Windows: the four hooks answer from what
// .NET reports on this machine, without the Windows registry.
using System.Net;
using System.Net.NetworkInformation;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.Logging;

namespace Highway.HostStandIns;

public class HostNicsReader(ILogger<HostNicsReader> logger) : NicsReader(logger)
{
    protected override bool IsPhysicalNetworkInterface(NetworkInterface ifc)
        => ifc.NetworkInterfaceType != NetworkInterfaceType.Loopback;

    /// <summary>
    /// There is no registry to tell static DNS servers apart, so none is reported as static.
    /// </summary>
    protected override IPAddress[] GetStaticallyAssignedDnsServers(string interfaceId)
        => [];

    /// <summary>
    /// Address origins are not reported here, so no static IPv6 address (null) and no temporary ones.
    /// </summary>
    protected override Ipv6Properties GetIpv6Properties(NetworkInterface ifc)
        => new(null!, []);

    /// <summary>
    /// Only the DHCP server addresses are reported here: DHCP counts as enabled when there is one,
    /// automatic addressing as off, and the lease end is unknown.
    /// </summary>
    protected override DhcpProperties GetDhcpProperties(NetworkInterface ifc)
    {
        var servers = ifc.GetIPProperties().DhcpServerAddresses.ToArray();
        return new DhcpProperties(servers.Length > 0, false, null, servers);
    }
}
