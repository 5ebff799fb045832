/*
 * Tests the WAN check's verdicts for DNS failures, the well-known HTTP endpoint and an
 * unresponsive gateway. Check loads WanCheck for the fixed gateway and rates the status through
 * Details. The rated result has a connected LAN and unknown email and filter states. Each test
 * changes only the substitute it is about and relies on the defaults for the rest.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Tests.Common;

public class WanCheckTests
{
    private static readonly IPAddress Gateway = IPAddress.Parse("10.0.0.6");

    /// <summary>
    /// Details needs a whole ConnectivityCheckResult, so the status is wrapped with fixed LAN,
    /// email and filter values.
    /// </summary>
    private static async Task<(WanStatus Status, TestResult Details)> Check(CommonServices services)
    {
        var status = await services.Build().GetRequiredService<WanCheck>().Load(Gateway);
        var lan = new LanStatus([new LanStatus.Connected("eth0", "Test adapter")], []);
        return (status!, status!.Details(new ConnectivityCheckResult(lan, status, EmailStatus.Unknown, FilterStatus.Unknown)));
    }

    /// <summary>
    /// Builds a successful lookup that returns the given addresses and no host name.
    /// </summary>
    private static DnsLookup Resolved(params string[] addresses) =>
        new DnsLookup.Success(new IPHostEntry { AddressList = addresses.Select(IPAddress.Parse).ToArray() });

    [Theory]
    [InlineData("no DNS", "No DNS servers are reachable.|All DNS lookups failed.")]
    [InlineData("same address", "Your device appears to be in a captive portal.|All DNS lookups resolve to the same IP address.")]
    [InlineData("private addresses", "Your device appears to be in a captive portal.|One or more DNS lookup returned a non-routable IP address.")]
    [InlineData("loopback", "All DNS lookups resolved to localhost.")]
    public async Task DnsFailuresTellNoDnsCaptivePortalAndLoopbackApart(string answers, string details)
    {
        var services = new CommonServices();
        var count = 0;
        // Every name resolves the same way. In the private case the counter gives each lookup a
        // different second address, so the answers differ and only the non-routable address points
        // to a captive portal. The loopback case is the fallback arm.
        services.Ping.Resolve = _ => answers switch
        {
            "no DNS" => new DnsLookup.SocketError(SocketError.HostNotFound, "No such host is known"),
            "same address" => Resolved("198.18.0.1"),
            "private addresses" => Resolved("203.0.113.9", $"192.168.1.{++count}"),
            _ => Resolved("127.0.0.1"),
        };

        var (status, result) = await Check(services);

        // All four answer sets count as a DNS failure rated Error. Only the Details lines tell
        // them apart.
        Assert.IsType<WanStatus.DnsFailure_>(status);
        Assert.Equal(TestItemStatus.Error, result.Status);
        Assert.Equal(details.Split('|'), result.Details);
    }

    [Theory]
    [InlineData(HttpStatusCode.NoContent, KnownServerStatus.Reachable)]
    [InlineData(HttpStatusCode.OK, KnownServerStatus.NonSuccessProxyResponse)]
    [InlineData(HttpStatusCode.BadGateway, KnownServerStatus.ServerError)]
    [InlineData(null, KnownServerStatus.Unreachable)]
    public async Task OnlyA204FromTheEndpointCountsAsReachable(HttpStatusCode? code, KnownServerStatus expected)
    {
        var services = new CommonServices();
        var asked = new List<Uri>();
        // Returning null simulates a request that gets no response at all.
        services.Http.Answer = url => { asked.Add(url); return code is { } c ? new HttpResponseMessage(c) : null; };

        var (status, result) = await Check(services);

        // Only 204 No Content counts as Reachable. A 200 is taken as a proxy answering in the
        // endpoint's place, a 502 as a server error and no answer as Unreachable.
        Assert.Equal(WanStatus.WellKnownServerStatus(Gateway, expected), status);
        // A conclusive answer stops at the first endpoint; the others try the next one.
        Assert.Equal(expected is KnownServerStatus.Reachable or KnownServerStatus.NonSuccessProxyResponse ? 1 : 2, asked.Count);
        // A proxy's response still rates as Success here. The Alert for it comes from the filter
        // rating.
        Assert.Equal(expected is KnownServerStatus.Reachable or KnownServerStatus.NonSuccessProxyResponse
            ? TestItemStatus.Success : TestItemStatus.Error, result.Status);
    }

    [Fact]
    public async Task AGatewayThatDoesNotAnswerEndsTheCheck()
    {
        var services = new CommonServices();
        // Every ping times out, including the gateway's, so the check stops at GatewayUnreachable.
        services.Ping.Ping = address => new PingReply(address, IPStatus.TimedOut, null);

        var (status, result) = await Check(services);

        Assert.Equal(WanStatus.GatewayUnreachable(Gateway), status);
        // The message names the gateway address and the LAN interface that Check reports as
        // connected.
        Assert.Equal(["The network gateway (10.0.0.6) for eth0 isn't responding."], result.Details);
    }
}
