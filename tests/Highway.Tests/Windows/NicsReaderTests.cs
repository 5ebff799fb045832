/*
 * Tests the NIC reader against the machine's real loopback interface. A subclass overrides the
 * platform-specific lookups so that those values come from fixed test data. Values that vary by
 * machine, such as the interface status and DNS servers, are read from the same interface when the
 * class loads. A second test checks how the Windows reader parses a comma-joined registry DNS
 * string.
 */
using System.Net;
using System.Net.NetworkInformation;
using Highway.Common.SystemReaders;
using Highway.Windows;
using Microsoft.Extensions.Logging.Abstractions;

namespace Highway.Tests.Windows;

public class NicsReaderTests
{
    /// <summary>
    /// Single throws while the class loads if the machine has no loopback interface or more than
    /// one.
    /// </summary>
    private static readonly NetworkInterface Lo = NetworkInterface.GetAllNetworkInterfaces().Single(ifc => ifc.NetworkInterfaceType == NetworkInterfaceType.Loopback);
    // The machine's own DNS servers (on Linux those of /etc/resolv.conf, for every interface).
    private static readonly IPAddress[] LoDns = Lo.GetIPProperties().DnsAddresses.ToArray();
    private static readonly DateTime LeaseExpires = new(2030, 1, 1);

    /// <summary>
    /// Accepts only the loopback interface, so the result does not depend on the machine's other
    /// interfaces, names the first of its DNS servers as static, and answers fixed IPv6 and DHCP values.
    /// </summary>
    private class LoopbackNicsReader() : NicsReader(NullLogger<NicsReader>.Instance)
    {
        protected override bool IsPhysicalNetworkInterface(NetworkInterface ifc) => ifc.NetworkInterfaceType == NetworkInterfaceType.Loopback;
        /// <summary>
        /// Only the first machine DNS server is reported as static. With servers [a, b], the
        /// expected list is [(a, true), (b, false)].
        /// </summary>
        protected override IPAddress[] GetStaticallyAssignedDnsServers(string interfaceId) => LoDns[..1];
        protected override Ipv6Properties GetIpv6Properties(NetworkInterface ifc) => new(IPAddress.Parse("2001:db8::1"), [IPAddress.Parse("2001:db8::2")]);
        protected override DhcpProperties GetDhcpProperties(NetworkInterface ifc) => new(true, true, LeaseExpires, [IPAddress.Parse("192.0.2.67")]);
    }

    [Fact]
    public void LoadMapsTheLoopbackInterfaceAndCopiesInTheSubclassValues()
    {
        var reader = new LoopbackNicsReader();

        Assert.True(reader.Load());

        var nic = Assert.Single(reader.State);
        Assert.Equal("lo", nic.Name);
        Assert.Equal(NicType.Other, nic.Type);
        Assert.Equal(Lo.OperationalStatus, nic.Status);
        Assert.Equal(IPAddress.Loopback, nic.Ipv4Address);
        Assert.Equal(IPAddress.Parse("255.0.0.0"), nic.Ipv4SubnetMask);
        // Guards the expectation below, which needs at least one server to mark as static.
        Assert.NotEmpty(LoDns);
        Assert.Equal([new DnsServerAddress(LoDns[0], true), .. LoDns.Skip(1).Select(adr => new DnsServerAddress(adr, false))], nic.DnsServerAddresses);
        Assert.Equal(IPAddress.Parse("2001:db8::1"), nic.Ipv6StaticAddress);
        Assert.Equal([IPAddress.Parse("2001:db8::2")], nic.Ipv6TemporaryAddresses!);
        Assert.True(nic.DhcpEnabled);
        Assert.True(nic.AutomaticAddressingEnabled);
        Assert.Equal(LeaseExpires, nic.DhcpLeaseExpires);
        Assert.Equal([IPAddress.Parse("192.0.2.67")], nic.DhcpServerAddresses!);
    }

    /// <summary>
    /// For null and the empty string the params array is empty, so no addresses are expected.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("1.1.1.1,8.8.8.8", "1.1.1.1", "8.8.8.8")]
    public void RegistryDnsServerStringsAreSplitOnCommas(object? regValue, params string[] expected)
    {
        Assert.Equal(expected.Select(IPAddress.Parse), WindowsNicsReader.RegConcatDnsServers(regValue));
    }
}
