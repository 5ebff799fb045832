/*
 * Tests DeviceConnectivity's subnet scan and the real ping client. The scan tests replace ping,
 * MAC lookup and reverse DNS with lambdas and call Refresh so that the interfaces are read. They
 * then await ScanInterfaceNetwork for an interface name and inspect which addresses were pinged
 * and which replies were kept. The last test uses the production IPingClient against loopback and
 * this machine's neighbour table, so its outcome depends on the host it runs on.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Highway.Common;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Tests.Common;

public class NetworkScannerTests
{
    /// <summary>
    /// Builds a fake MAC whose last byte is the address's last octet, so each host gets a distinct,
    /// predictable MAC. It needs a four-byte IPv4 address.
    /// </summary>
    private static PhysicalAddress Mac(IPAddress address) => new([0, 0x11, 0x22, 0x33, 0x44, address.GetAddressBytes()[3]]);

    [Fact]
    public async Task ScanPingsTheSubnetAndKeepsHostsThatAnsweredOrTimedOut()
    {
        var services = new CommonServices();
        var pinged = new ConcurrentQueue<string>();
        // Pings may run concurrently, hence the ConcurrentQueue. Host .2 answers in 5 ms, .3 times
        // out and every other host is unreachable.
        services.Ping.Ping = address =>
        {
            pinged.Enqueue(address.ToString());
            var host = address.GetAddressBytes()[3];
            return new PingReply(address, host == 2 ? IPStatus.Success : host == 3 ? IPStatus.TimedOut : IPStatus.DestinationHostUnreachable, host == 2 ? 5 : null);
        };
        services.Ping.Mac = Mac;
        // Only .2 resolves to a name. The failed lookups leave the other hosts without a name.
        services.Ping.Resolve = name => name == "10.0.0.2"
            ? new DnsLookup.Success(new IPHostEntry { HostName = "printer.lan" })
            : new DnsLookup.SocketError(SocketError.HostNotFound, "No such host is known");
        var device = services.Build().GetRequiredService<DeviceConnectivity>();
        var progress = new List<(BackgroundTask Task, int Percent)>();
        device.TaskStatusChanged += (_, e) => progress.Add((e.BackgroundTask, e.PercentComplete));
        // Refresh reads the interfaces, and the scan needs eth0 to be known.
        device.Refresh();

        var (_, result) = await device.ScanInterfaceNetwork("eth0");

        Assert.Equal(Enumerable.Range(1, 6).Select(i => $"10.0.0.{i}"), pinged.Order());
        var (two, three) = (IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.3"));
        // Only Success and TimedOut replies are kept, with their MAC and name filled in. The
        // timed-out host has a MAC but no name because its lookup failed.
        Assert.Equal([new PingReply(two, IPStatus.Success, 5, Mac(two), "printer.lan"), new PingReply(three, IPStatus.TimedOut, null, Mac(three))],
            result.ValidAddresses);
        Assert.All(progress, p => Assert.Equal(BackgroundTask.ScanNetwork, p.Task));
        // Every progress event belongs to the scan task, and the last one reports 100 percent.
        Assert.Equal(100, progress[^1].Percent);
    }

    /// <summary>
    /// A /32 or /31 mask has no separate network and broadcast addresses, so every address is
    /// scanned: one host for /32 and two for /31.
    /// </summary>
    [Theory]
    [InlineData("255.255.255.255", "10.0.0.1")]
    [InlineData("255.255.255.254", "10.0.0.0 10.0.0.1")]
    public async Task ASingleHostOrPointToPointSubnetScansAllItsAddresses(string mask, string hosts)
    {
        var provider = new CommonServices().Build();
        ((FakeNicsReader)provider.GetRequiredService<NicsReader>()).Nics = [TestNics.Ethernet(mask: mask)];
        var device = provider.GetRequiredService<DeviceConnectivity>();
        device.Refresh();

        var (_, result) = await device.ScanInterfaceNetwork("eth0");

        Assert.Equal(hosts, string.Join(' ', result.ValidAddresses.Select(r => r.Address)));
    }

    [Fact]
    public async Task AnInterfaceWithoutIPv4OrAnUnknownNameCannotBeScanned()
    {
        var provider = new CommonServices().Build();
        ((FakeNicsReader)provider.GetRequiredService<NicsReader>()).Nics = [TestNics.Ethernet() with { Ipv4Address = null! }];
        var device = provider.GetRequiredService<DeviceConnectivity>();
        device.Refresh();

        // A known interface without IPv4 fails with IOException, and an unknown name fails with
        // ArgumentException.
        await Assert.ThrowsAsync<IOException>(() => device.ScanInterfaceNetwork("eth0"));
        await Assert.ThrowsAsync<ArgumentException>(() => device.ScanInterfaceNetwork("eth9"));
    }

    [Fact]
    public async Task TheRealPingClientAnswersOnLoopback()
    {
        // Builds the production dependency graph instead of the substitutes, so real ICMP and DNS
        // are used.
        var ping = new ServiceCollection().AddLogging().BootstrapCommonDependencies().BuildServiceProvider().GetRequiredService<IPingClient>();

        Assert.Equal(IPStatus.Success, (await ping.PingAsync(IPAddress.Loopback)).Status);
        Assert.IsType<DnsLookup.Success>(await ping.ResolveDnsAsync("localhost"));
        // The neighbour table is only read, never asked over the network: a complete entry of this
        // machine's table (its gateway's, once anything has gone out) gives that entry's address.
        var neighbour = File.ReadLines("/proc/net/arp").Skip(1).Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .FirstOrDefault(columns => columns[2] != "0x0");
        // The table's columns are address, hardware type, flags and MAC, so columns 0 and 3 are
        // compared. With no complete entry the comparison is skipped rather than failed.
        if (neighbour is not null)
            Assert.Equal(PhysicalAddress.Parse(neighbour[3]), await ping.LookupMacAddressAsync(IPAddress.Parse(neighbour[0])));
        // Loopback has no neighbour entry, so the lookup is expected to return
        // PhysicalAddress.None rather than throw.
        Assert.Equal(PhysicalAddress.None, await ping.LookupMacAddressAsync(IPAddress.Loopback));
    }
}
