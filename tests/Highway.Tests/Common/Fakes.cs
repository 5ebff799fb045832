/*
 * Provides substitute network clients and OS readers, plus CommonServices, which registers them
 * over the library's own registrations so tests resolve real checks wired to fakes. Each fake
 * client answers through a settable function, so a test can steer results per address, URL, host
 * or port. FakeSmtpClient also records every URI it is asked about. TestNics builds the default
 * interface the readers report.
 */
using System.Net;
using System.Net.NetworkInformation;
using Highway.Common;
using Highway.Common.NetIO;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Tests.Common;

/// <summary>
/// Substitute network clients: each answer comes from a function the test sets.
/// </summary>
public class FakePingClient : IPingClient
{
    /// <summary>
    /// By default, pinging any address succeeds, while pinging by name reports IPStatus.Unknown
    /// from IPAddress.None.
    /// </summary>
    public Func<IPAddress, PingReply> Ping { get; set; } = address => new PingReply(address, IPStatus.Success, 1);
    public Func<string, PingReply> PingHost { get; set; } = _ => new PingReply(IPAddress.None, IPStatus.Unknown, null);
    /// <summary>
    /// A counter behind the default Resolve; Interlocked keeps the numbers distinct when lookups
    /// run in parallel.
    /// </summary>
    private int _lookups;
    /// <summary>
    /// By default every name resolves to another public address, as real lookups do.
    /// </summary>
    public Func<string, DnsLookup> Resolve { get; set; }
    public FakePingClient() => Resolve = name =>
        new DnsLookup.Success(new IPHostEntry { HostName = name, AddressList = [IPAddress.Parse($"203.0.113.{Interlocked.Increment(ref _lookups)}")] });
    public Func<IPAddress, PhysicalAddress> Mac { get; set; } = _ => PhysicalAddress.None;

    /// <summary>
    /// Each call answers at once through the matching function, and the timeout argument is
    /// ignored.
    /// </summary>
    public Task<PingReply> PingAsync(IPAddress address, int msTimeout = 4000) => Task.FromResult(Ping(address));
    public Task<PingReply> PingAsync(string hostname, int msTimeout = 4000) => Task.FromResult(PingHost(hostname));
    public Task<DnsLookup> ResolveDnsAsync(string hostnameOrAddress, int msTimeout = 4000) => Task.FromResult(Resolve(hostnameOrAddress));
    public Task<PhysicalAddress> LookupMacAddressAsync(IPAddress address) => Task.FromResult(Mac(address));
}

public class FakeHttpClient : IHttpClient
{
    /// <summary>
    /// The default answer is an empty 204 response. A null answer reaches the caller as a null
    /// response.
    /// </summary>
    public Func<Uri, HttpResponseMessage?> Answer { get; set; } = _ => new HttpResponseMessage(HttpStatusCode.NoContent);
    public IDictionary<string, string>? LastHeaders { get; private set; }
    public Task<HttpResponseMessage> Get(Uri url, IDictionary<string, string>? headers = null)
    {
        // Keeps only the last request's headers, so a test can check what was sent.
        LastHeaders = headers;
        return Task.FromResult(Answer(url)!);
    }
}

public class FakeSmtpClient : ISmtpClient
{
    public Func<Uri, EhloHandshakeResult> Answer { get; set; } = _ => new EhloHandshakeResult.Success();
    public List<Uri> Asked { get; } = [];
    public Task<EhloHandshakeResult> SendHello(Uri smtpServer)
    {
        // The lock lets concurrent SendHello calls append to the list safely.
        lock (Asked) Asked.Add(smtpServer);
        return Task.FromResult(Answer(smtpServer));
    }
}

public class FakeTcpClient : ITcpClient
{
    public Func<string, ushort, SocketTest> Answer { get; set; } = (_, _) => new SocketTest.Success();
    public Task<SocketTest> CheckSocket(string host, ushort port, int msTimeout = 4000) => Task.FromResult(Answer(host, port));
}

/// <summary>
/// Reports the interfaces the test sets instead of the machine's own.
/// </summary>
public class FakeNicsReader(ILogger<NicsReader> logger) : NicsReader(logger)
{
    /// <summary>
    /// Defaults to one TestNics.Ethernet interface; tests replace the array before Refresh.
    /// </summary>
    public Nic[] Nics { get; set; } = [TestNics.Ethernet()];
    /// <summary>
    /// Read answers straight from Nics, and the per-interface hooks below throw
    /// NotSupportedException if anything calls them.
    /// </summary>
    protected override Nic[] Read() => Nics;
    protected override Ipv6Properties GetIpv6Properties(NetworkInterface ifc) => throw new NotSupportedException();
    protected override DhcpProperties GetDhcpProperties(NetworkInterface ifc) => throw new NotSupportedException();
    protected override bool IsPhysicalNetworkInterface(NetworkInterface ifc) => throw new NotSupportedException();
    protected override IPAddress[] GetStaticallyAssignedDnsServers(string interfaceId) => throw new NotSupportedException();
}

public class FakeWifiReader(ILogger<WifiReader> logger) : WifiReader(logger)
{
    public SystemWiFiState WifiState { get; set; } = SystemWiFiState.None;
    protected override SystemWiFiState Read() => WifiState;
}

public static class TestNics
{
    public static Nic Ethernet(string address = "10.0.0.1", string mask = "255.255.255.248", string? gateway = "10.0.0.6",
        OperationalStatus status = OperationalStatus.Up, NicType type = NicType.Ethernet, string name = "eth0") =>
        new(Index: 1, Id: name, Name: name, Description: "Test adapter", Type: type, Status: status,
            MacAddress: PhysicalAddress.Parse("00-11-22-33-44-55"), SupportsIPv4: true, SupportsIPv6: false,
            Ipv4Address: IPAddress.Parse(address), Ipv4SubnetMask: IPAddress.Parse(mask),
            GatewayIpAddresses: gateway is null ? [] : [IPAddress.Parse(gateway)], DnsSuffix: "lan",
            DnsServerAddresses: [new DnsServerAddress(IPAddress.Parse("10.0.0.6"), false)], Ipv6LinkLocalAddress: null!);
}

/// <summary>
/// The library's own registrations (Bootstrapping) with the network clients and the OS-specific
/// readers swapped for substitutes.
/// </summary>
public class CommonServices
{
    /// <summary>
    /// The fakes are exposed and registered as singleton instances, so answers a test sets after
    /// Build reach the resolved services.
    /// </summary>
    public FakePingClient Ping { get; } = new();
    public FakeHttpClient Http { get; } = new();
    public FakeSmtpClient Smtp { get; } = new();
    public FakeTcpClient Tcp { get; } = new();

    public ServiceProvider Build(Action<IServiceCollection>? configure = null)
    {
        // Besides the substitutes, FilterCheckBase is registered as IFilterCheck. configure runs
        // last, so a test's own registrations are the ones resolved.
        var services = AddSubstitutes(new ServiceCollection().AddLogging().BootstrapCommonDependencies())
            .AddSingleton<IFilterCheck, FilterCheckBase>();
        configure?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Registered after the real ones, so the substitutes are what gets resolved.
    /// </summary>
    protected IServiceCollection AddSubstitutes(IServiceCollection services) => services
        .AddSingleton<IPingClient>(Ping)
        .AddSingleton<IHttpClient>(Http)
        .AddSingleton<ISmtpClient>(Smtp)
        .AddSingleton<ITcpClient>(Tcp)
        .AddSingleton<NicsReader, FakeNicsReader>()
        .AddSingleton<WifiReader, FakeWifiReader>();
}
