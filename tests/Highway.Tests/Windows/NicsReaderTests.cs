using System.Net;
using System.Net.NetworkInformation;
using Highway.Common.SystemReaders;
using Highway.Windows;
using Microsoft.Extensions.Logging.Abstractions;

namespace Highway.Tests.Windows;

public class NicsReaderTests
{
    private static readonly IPAddress StaticDns = IPAddress.Parse("127.0.0.53");
    private static readonly DateTime LeaseExpires = new(2030, 1, 1);

    /// <summary>
    /// Accepts only the loopback interface, so the result does not depend on the machine's other
    /// interfaces, and answers fixed DNS, IPv6 and DHCP values.
    /// </summary>
    private class LoopbackNicsReader() : NicsReader(NullLogger<NicsReader>.Instance)
    {
        protected override bool IsPhysicalNetworkInterface(NetworkInterface ifc) => ifc.NetworkInterfaceType == NetworkInterfaceType.Loopback;
        protected override IPAddress[] GetStaticallyAssignedDnsServers(string interfaceId) => [StaticDns];
        protected override Ipv6Properties GetIpv6Properties(NetworkInterface ifc) => new(IPAddress.Parse("2001:db8::1"), [IPAddress.Parse("2001:db8::2")]);
        protected override DhcpProperties GetDhcpProperties(NetworkInterface ifc) => new(true, true, LeaseExpires, [IPAddress.Parse("192.0.2.67")]);
    }

    [Fact]
    public void LoadMapsTheLoopbackInterfaceAndCopiesInTheSubclassValues()
    {
        var lo = NetworkInterface.GetAllNetworkInterfaces().Single(ifc => ifc.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        var reader = new LoopbackNicsReader();

        Assert.True(reader.Load());

        var nic = Assert.Single(reader.State);
        Assert.Equal("lo", nic.Name);
        Assert.Equal(NicType.Other, nic.Type);
        Assert.Equal(lo.OperationalStatus, nic.Status);
        Assert.Equal(IPAddress.Loopback, nic.Ipv4Address);
        Assert.Equal(IPAddress.Parse("255.0.0.0"), nic.Ipv4SubnetMask);
        Assert.Equal(lo.GetIPProperties().DnsAddresses.Select(adr => new DnsServerAddress(adr, adr.Equals(StaticDns))), nic.DnsServerAddresses);
        Assert.Equal(IPAddress.Parse("2001:db8::1"), nic.Ipv6StaticAddress);
        Assert.Equal([IPAddress.Parse("2001:db8::2")], nic.Ipv6TemporaryAddresses!);
        Assert.True(nic.DhcpEnabled);
        Assert.True(nic.AutomaticAddressingEnabled);
        Assert.Equal(LeaseExpires, nic.DhcpLeaseExpires);
        Assert.Equal([IPAddress.Parse("192.0.2.67")], nic.DhcpServerAddresses!);
    }

    [Theory]
    [InlineData(null)]
    [InlineData(1)]
    [InlineData("")]
    [InlineData("1.1.1.1,8.8.8.8", "1.1.1.1", "8.8.8.8")]
    public void RegistryDnsServerStringsAreSplitOnCommas(object? regValue, params string[] expected)
    {
        Assert.Equal(expected.Select(IPAddress.Parse), WindowsNicsReader.RegConcatDnsServers(regValue));
    }
}
