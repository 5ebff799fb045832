/*
 * Checks that HostConnectivity turns failed DNS lookups from the ping substitute into a
 * DnsLookupFailure status, and that a host name that cannot form a URI throws instead.
 */
using System.Net.Sockets;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Common;

public class HostConnectivityTests
{
    [Fact]
    public async Task ALookupThatFailsOrTimesOutIsADnsFailure()
    {
        var services = new CommonServices();
        var hostConnectivity = services.Build().GetRequiredService<HostConnectivity>();

        services.Ping.Resolve = _ => new DnsLookup.SocketError(SocketError.HostNotFound, "No such host is known");
        var notFound = await hostConnectivity.AttemptHostReachability("nowhere.example", 80);
        services.Ping.Resolve = _ => new DnsLookup.Timeout("timed out");
        var timeout = await hostConnectivity.AttemptHostReachability("nowhere.example", 80);

        // A socket error's message is prefixed with its numeric code (HostNotFound is 11001),
        // while a timeout's message passes through unchanged.
        Assert.Equal(new HostConnectivityStatus.DnsLookupFailure("Error code 11001: No such host is known"), notFound);
        Assert.Equal(new HostConnectivityStatus.DnsLookupFailure("timed out"), timeout);
        // The space in the name makes URI construction fail. GetResult rethrows the original
        // UriFormatException, not an AggregateException.
        Assert.Throws<UriFormatException>(() => hostConnectivity.AttemptHostReachability("bad host", 80).GetAwaiter().GetResult());
    }
}
