/*
 * Classifies the outcome of an Internet reachability test as one of several record cases: a
 * known-server status, a DNS failure, an unreachable gateway, a missing gateway, or unknown.
 * Details turns a case into a user-facing TestResult, taking the network name and offline flag
 * from the parent connectivity result. MapDnsFailure and GetCaptivePortalDetails further split DNS
 * failures into no-DNS, captive-portal and localhost messages.
 */
using System.Net;
using Highway.Common.SystemReaders;

namespace Highway.Common.NetworkState;

public record WanStatus
{
    private const string ConnectOtherNetwork = "Connect to a different network.";
    private const string ContactAdmin = "Contact your network administrator.";
    private const string ContactAdminOrIsp = "Contact your network administrator or ISP.";

    public record WellKnownServerStatus_(IPAddress GatewayIpAddress, KnownServerStatus Status) : WanStatus;

    public static WanStatus WellKnownServerStatus(IPAddress gatewayIp, KnownServerStatus status) =>
        new WellKnownServerStatus_(gatewayIp, status);

    public record DnsFailure_(DnsTests Tests) : WanStatus;

    public record GatewayUnreachable_(IPAddress GatewayIpAddress) : WanStatus;

    public record NoGateway_() : WanStatus;

    public static WanStatus GatewayUnreachable(IPAddress gatewayIp) => new GatewayUnreachable_(gatewayIp);
    public static WanStatus NoGateway => new NoGateway_();

    public record Unknown_() : WanStatus;

    public static WanStatus Unknown => new Unknown_();

    /// <summary>
    /// The unknown case always yields an alert. Any other case is reported as success unless the
    /// parent result is offline, so a failure case is ignored while online. When offline, a case
    /// without its own message, such as a known-server status, falls to the generic no-connectivity
    /// error.
    /// </summary>
    public TestResult Details(ConnectivityCheckResult parentResult)
    {
        var networkName = parentResult.LanStatus.ConnectedNetworkName;

        return this switch
        {
            Unknown_ => TestResult.Alert([$"Internet test did not complete successfully."], null),

            _ when parentResult.Offline => this switch
            {
                NoGateway_ => TestResult.Error([$"{networkName} doesn't have a gateway address."], [ConnectOtherNetwork]),
                DnsFailure_ { Tests: var tests } => MapDnsFailure(tests),
                GatewayUnreachable_ { GatewayIpAddress: var gatewayIp } =>
                    TestResult.Error([$"The network gateway ({gatewayIp}) for {networkName}" +
                                     $" isn't responding."], [ContactAdmin]),
                _ => TestResult.Error([$"{networkName} doesn't have Internet connectivity."],
                    [ConnectOtherNetwork,
                    ContactAdminOrIsp]),
            },
            _ => TestResult.Success([$"Your device can reach the internet."], null),
        };
    }

    /// <summary>
    /// The checks run in order: NoDns wins over a captive portal, and any remaining DNS failure is
    /// reported as lookups resolving to localhost.
    /// </summary>
    private static TestResult MapDnsFailure(DnsTests dnsTests)
    {
        if (dnsTests.NoDns)
        {
            return TestResult.Error([$"No DNS servers are reachable.",
                $"All DNS lookups failed."],
                [ConnectOtherNetwork,
                ContactAdmin]);
        }

        if (dnsTests.CaptivePortalDetected)
        {
            const string specific = "Your device appears to be in a captive portal.";
            var hint = GetCaptivePortalDetails(dnsTests);
            return TestResult.Error([specific,
                ..hint],
                [$"Launch a browser and accept the usage terms in your captive portal."]);
        }

        return TestResult.Error([$"All DNS lookups resolved to localhost."],
            [ConnectOtherNetwork,
            ContactAdmin]);
    }

    /// <summary>
    /// AllSame is tested first, so at most one hint is returned; with neither flag set, the
    /// captive-portal message stands alone.
    /// </summary>
    private static string[] GetCaptivePortalDetails(DnsTests dnsTests) =>
        dnsTests.AllSame
            ? new[] { "All DNS lookups resolve to the same IP address." }
            : dnsTests.NonRoutableAddressesDetected
                ? new[] { "One or more DNS lookup returned a non-routable IP address." }
                : Array.Empty<string>();
}
