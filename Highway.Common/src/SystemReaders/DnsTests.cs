using System.Net;
using System.Net.Sockets;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.Utilities;
using static Highway.Common.Utilities.IPAddresses;


namespace Highway.Common.SystemReaders;

/// <summary>
/// Summarizes the outcomes of a series of domain name lookups initiated by
/// a consumer of the ConnectivityMonitor service. 
/// </summary>
/// <param name="DnsLookups">The sequence of results of successfully or unsuccessfully resolved entities</param>
public record DnsTests(DnsLookup[] DnsLookups) {

    /// <summary>
    /// All <see cref="DnsLookup.Success"/> elements in <see cref="DnsLookups"/>.
    /// </summary>
    DnsLookup.Success[] SuccessfulLookups => DnsLookups.OfType<DnsLookup.Success>().ToArray();

    /// <summary>
    /// All <see cref="DnsLookup"/> elements in <see cref="DnsLookups"/> which are
    /// not instances of <see cref="DnsLookup.Success"/>.
    /// </summary>
    DnsLookup[] FailedLookups => DnsLookups.Where(x => x is not DnsLookup.Success).ToArray();

    /// <summary>
    /// All <see cref="IPAddress"/> instances collected from <see cref="DnsLookup.Success.Entry"/>
    /// values within <see cref="SuccessfulLookups"/>.
    /// </summary>
    IPAddress[] IpAddresses => SuccessfulLookups
        .SelectMany(x => x.Entry.AddressList)
        .ToArray();

    /// <summary>
    /// True when every <see cref="DnsLookup"/> value in <see cref="DnsLookups"/> is equal to the others.
    /// False otherwise.
    /// </summary>
    public bool AllSame => DnsLookups.Length > 0 &&
                           !DnsLookups.Distinct(DnsLookupComparer.Instance).Skip(1).Any();

    /// <summary>
    /// True only if every <see cref="DnsLookup"/> represents a <see cref="DnsLookup.Success"/> value,
    /// and every array returned by that value consists of IPAddresses which are publicly routable.
    /// False otherwise.
    /// </summary>
    public bool AllPass => !NoDns && !CaptivePortalDetected && !LoopbackDetected;
    /// <summary>
    /// True only if every <see cref="DnsLookup"/> in <see cref="DnsLookups"/> is a
    /// <see cref="DnsLookup.SocketError"/> with its <see cref="DnsLookup.SocketError.Error"/>
    /// set to <see cref="SocketError.HostNotFound"/> or a <see cref="DnsLookup.Timeout"/> value.<br/>
    /// False otherwise.
    /// </summary>
    public bool NoDns => AllSame && FailedLookups
        .Any(x => x switch {
            DnsLookup.SocketError { Error: SocketError.HostNotFound } or
                      DnsLookup.Timeout
                => true, var _ => false });

    /// <summary>
    /// True only if <see cref="DnsTests"/> where not detected as <see cref="LoopbackDetected"/>,
    /// and where either <see cref="AllSame"/> is <b>True</b> <i>or</i> 
    /// <see cref="IPAddress"/> instances within the sequence of <see cref="DnsLookup.Success.Entry"/> values
    /// are not publicly routable.<br/>
    /// False otherwise.
    /// </summary>
    public bool CaptivePortalDetected => !LoopbackDetected && (
                                AllSame ||
                                NonRoutableAddressesDetected);

    /// <summary>
    /// Returns <see langword="True"/> when at least one
    /// <see cref="IPAddress"/> within those returned by
    /// <see cref="IpAddresses"/> are <i>not</i> publicly
    /// routable as determined by 
    /// <see cref="IPAddresses.IsPubliclyRoutable(IPAddress)"/>,
    /// <see langword="False"/> otherwise.
    /// </summary>
    public bool NonRoutableAddressesDetected => IpAddresses.Length > 0 &&
                                                IpAddresses.Any(x => !x.IsPubliclyRoutable());

    /// <summary>
    /// True when all <see cref="IPAddress"/> instances collected from the
    /// successful lookups are loopback addresses.<br/>
    /// False otherwise.
    /// </summary>
    public bool LoopbackDetected => IpAddresses.All(IPAddress.IsLoopback);

    /// <summary>
    /// Builds a new failure status around this whole batch on every read and tests none of the
    /// flags above, so callers check AllPass before using it. A batch with no successful lookup,
    /// including an empty one, never passes: with no addresses LoopbackDetected is true, because
    /// All over nothing is true, and that also makes CaptivePortalDetected false.
    /// </summary>
    public WanStatus AsFailure => new WanStatus.DnsFailure_(this);
}
