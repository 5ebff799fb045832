using System.Net;
using System.Net.Sockets;
using Highway.Common;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Common;

public class HostConnectivityTests
{
    [Fact]
    public async Task ResolvesTheNameAndOpensThePortOnLoopback()
    {
        // The library's real ping and TCP clients, as Bootstrapping registers them.
        using var provider = new ServiceCollection().AddLogging().BootstrapCommonDependencies().BuildServiceProvider();
        var hostConnectivity = provider.GetRequiredService<HostConnectivity>();
        var loopback = (await Dns.GetHostEntryAsync("localhost")).AddressList[0];
        var listener = new TcpListener(loopback, 0);
        listener.Start();
        var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;

        var open = await hostConnectivity.AttemptHostReachability("localhost", port);
        listener.Stop();
        var closed = await hostConnectivity.AttemptHostReachability("localhost", port);

        Assert.Equal(new HostConnectivityStatus.HostConnectivityOk(loopback), open);
        var failure = Assert.IsType<HostConnectivityStatus.PortConnectionFailure>(closed);
        Assert.StartsWith($"Error code {(int)SocketError.ConnectionRefused}:", failure.Reason);
    }

    [Fact]
    public async Task ALookupThatFailsOrTimesOutIsADnsFailure()
    {
        var services = new CommonServices();
        var hostConnectivity = services.Build().GetRequiredService<HostConnectivity>();

        services.Ping.Resolve = _ => new DnsLookup.SocketError(SocketError.HostNotFound, "No such host is known");
        var notFound = await hostConnectivity.AttemptHostReachability("nowhere.example", 80);
        services.Ping.Resolve = _ => new DnsLookup.Timeout("timed out");
        var timeout = await hostConnectivity.AttemptHostReachability("nowhere.example", 80);

        Assert.Equal(new HostConnectivityStatus.DnsLookupFailure("Error code 11001: No such host is known"), notFound);
        Assert.Equal(new HostConnectivityStatus.DnsLookupFailure("timed out"), timeout);
        Assert.Throws<UriFormatException>(() => hostConnectivity.AttemptHostReachability("bad host", 80).GetAwaiter().GetResult());
    }
}
