/*
 * Tests how the filter check chooses between a proxy redirector, a system proxy and a local
 * DrawBridge, and how each outcome is rated. TestFilterCheck lets a test set the system proxy and
 * the redirector result directly. Ping, TCP and HTTP still go through the substitute clients of
 * CommonServices. Each test keeps one check object and calls Load again after changing a
 * substitute, and each call is expected to reflect the current answers.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Tests.Common;

/// <summary>
/// Exposes the two overridable hooks as settable properties. Registering it in place of
/// IFilterCheck lets a test choose which branch Load takes.
/// </summary>
public class TestFilterCheck(IPingClient ping, ITcpClient tcp, IHttpClient http, ILogger<LazyReaderBase<FilterStatus>> logger)
    : FilterCheckBase(ping, tcp, http, logger)
{
    public Uri? Proxy { get; set; }
    /// <summary>
    /// Starts as NotInstalled so that a new instance behaves as if there were no redirector and
    /// Load goes on to the proxy check.
    /// </summary>
    public ProxyRedirectorStatus Redirector { get; set; } = ProxyRedirectorStatus.NotInstalled;
    protected override Uri? SystemProxyUrl => Proxy;
    /// <summary>
    /// The result carries the Redirector value as its status, with a fixed name and a null third
    /// field.
    /// </summary>
    protected override Task<ProxyRedirectorCheckResult> CheckProxyRedirector() =>
        Task.FromResult(new ProxyRedirectorCheckResult(Redirector, "Redirector", null));
}

public class FilterCheckTests
{
    /// <summary>
    /// The address the fake ping reports for the DrawBridge host. The expected Reachable and
    /// Unreachable statuses carry it back.
    /// </summary>
    private static readonly IPAddress DrawBridge = IPAddress.Parse("10.0.0.9");

    [Fact]
    public async Task TheDrawBridgeProbeNeedsAPingAndA2xxHealthCheck()
    {
        var services = new CommonServices();
        var check = services.Build().GetRequiredService<IFilterCheck>();
        // A timed-out ping means there is no DrawBridge, so with no proxy or redirector the result
        // is None.
        services.Ping.PingHost = _ => new PingReply(IPAddress.None, IPStatus.TimedOut, null);
        Assert.Equal(FilterStatus.None, await check.Load());

        services.Ping.PingHost = _ => new PingReply(DrawBridge, IPStatus.Success, 1);
        // The health-check body names the DrawBridge. The test checks that the name comes through
        // and that the request carried the health token in the Authorization header.
        services.Http.Answer = _ => new HttpResponseMessage(HttpStatusCode.OK)
            { Content = new StringContent("""{"drawBridge":{"url":"https://db.lan","name":"DB-1"}}""") };
        var found = Assert.IsType<FilterStatus.LocalDrawBridge_>(await check.Load());
        Assert.Equal(new DrawBridgeStatus.Reachable(DrawBridge), found.Status);
        Assert.Equal("DB-1", found.HealthCheck?.Name);
        Assert.Equal("health-token <HEALTH_TOKEN>", services.Http.LastHeaders?["Authorization"]);

        // The ping still succeeds but the health check answers 503, so the DrawBridge is
        // Unreachable with no health-check data. Both a ping and a 2xx answer are needed to count
        // it as reachable.
        services.Http.Answer = _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        Assert.Equal(FilterStatus.LocalDrawBridge(new DrawBridgeStatus.Unreachable(DrawBridge), null), await check.Load());
    }

    [Fact]
    public async Task ARedirectorHidesTheSystemProxyWhichHidesTheDrawBridge()
    {
        var services = new CommonServices();
        var pinged = new List<string>();
        services.Ping.PingHost = host => { pinged.Add(host); return new PingReply(DrawBridge, IPStatus.Success, 1); };
        // Replaces the default IFilterCheck with TestFilterCheck so that the proxy and the
        // redirector can be set.
        var check = (TestFilterCheck)services.Build(s => s.AddSingleton<IFilterCheck, TestFilterCheck>()).GetRequiredService<IFilterCheck>();
        var proxy = new Uri("http://proxy.lan:3128");
        check.Proxy = proxy;
        // With a proxy set, the result is SystemProxy. Reachable relies on the default TCP
        // substitute accepting the connection.
        Assert.Equal(FilterStatus.SystemProxy(new SystemProxyCheckResult(SystemProxyStatus.Reachable, proxy)), await check.Load());
        // A refused TCP connection turns the same proxy into Down.
        services.Tcp.Answer = (_, _) => new SocketTest.Failure(SocketError.ConnectionRefused, "refused");
        Assert.Equal(FilterStatus.SystemProxy(new SystemProxyCheckResult(SystemProxyStatus.Down, proxy)), await check.Load());

        // Any reported redirector, even one that is NotRunning, takes precedence over the proxy.
        check.Redirector = ProxyRedirectorStatus.NotRunning;
        var redirected = Assert.IsType<FilterStatus.ProxyRedirector_>(await check.Load());
        Assert.Equal(ProxyRedirectorStatus.NotRunning, redirected.Result.Status);
        // No ping was sent during any of the loads, because a proxy or redirector result ends the
        // check before the DrawBridge probe.
        Assert.Empty(pinged);
    }

    [Fact]
    public void DetailsRateEachFilterOutcome()
    {
        // Details reads the whole result, so the filter status is wrapped with a connected LAN and
        // the given well-known-server status.
        TestItemStatus Rate(FilterStatus filter, KnownServerStatus wan = KnownServerStatus.Reachable)
        {
            var result = new ConnectivityCheckResult(new LanStatus([new("eth0", "Test adapter")], []),
                WanStatus.WellKnownServerStatus(IPAddress.Parse("10.0.0.6"), wan), EmailStatus.Unknown, filter);
            return filter.Details(result).Status;
        }
        FilterStatus Redirector(ProxyRedirectorStatus status) => FilterStatus.ProxyRedirector(new(status, "Redirector", null));

        // No filter rates as Success, or as Alert when the WAN check saw a non-204 proxy response.
        // A working redirector is Success and an available upgrade is Alert. A stopped redirector
        // and a down proxy are both Error.
        Assert.Equal([TestItemStatus.Success, TestItemStatus.Alert, TestItemStatus.Success, TestItemStatus.Alert, TestItemStatus.Error, TestItemStatus.Error],
            [Rate(FilterStatus.None), Rate(FilterStatus.None, KnownServerStatus.NonSuccessProxyResponse),
             Rate(Redirector(ProxyRedirectorStatus.Ok)), Rate(Redirector(ProxyRedirectorStatus.UpgradeAvailable)),
             Rate(Redirector(ProxyRedirectorStatus.NotRunning)), Rate(FilterStatus.SystemProxy(new(SystemProxyStatus.Down, new Uri("http://proxy.lan:3128"))))]);
    }
}
