/*
 * Describes which web filter, if any, sits in the device's path, and turns that into a TestResult
 * for the user. Details matches the outcome together with its inner status, so one outcome can
 * yield a success, an alert or an error. The parent check result is consulted only when no filter
 * was found, to tell a plain path from one where something unknown answers web requests.
 */
using Highway.Common.SystemReaders;

namespace Highway.Common.NetworkState;

/// <summary>
/// Which web filter the device goes through, if any; each outcome is a nested record. The trailing
/// underscores let the static factories below use the plain names.
/// </summary>
public record FilterStatus
{
    private const string ContactAdmin = "Contact your network administrator.";

    public record Unknown_() : FilterStatus;

    public record None_() : FilterStatus;

    public record ProxyRedirector_(ProxyRedirectorCheckResult Result) : FilterStatus;

    public record SystemProxy_(SystemProxyCheckResult Result) : FilterStatus;

    public record LocalDrawBridge_(DrawBridgeStatus Status, DrawBridgeHealthCheck? HealthCheck) : FilterStatus;

    /// <summary>
    /// Each factory call builds a new instance; records compare by value, so two Unknown or None
    /// values are still equal.
    /// </summary>
    public static FilterStatus Unknown => new Unknown_();

    public static FilterStatus None => new None_();

    public static FilterStatus ProxyRedirector(ProxyRedirectorCheckResult result) => new ProxyRedirector_(result);

    public static FilterStatus SystemProxy(SystemProxyCheckResult result) => new SystemProxy_(result);

    public static FilterStatus LocalDrawBridge(DrawBridgeStatus status, DrawBridgeHealthCheck? healthCheck) =>
        new LocalDrawBridge_(status, healthCheck);

    /// <summary>
    /// Arms are tried top to bottom, so each guarded or status-specific arm must stay above the
    /// general arm for the same outcome. Example: LocalDrawBridge with a NotFound status matches
    /// neither DrawBridge arm and falls to the last arm, an Alert; a Reachable one without a health
    /// check names DrawBridge as the filter.
    /// </summary>
    public TestResult Details(ConnectivityCheckResult parentResult) => this switch
    {
        Unknown_ => TestResult.Alert(["Web filter test did not complete successfully."]),

        None_ when parentResult.WebPortsBlocked =>
            TestResult.Alert(["Web requests are answered by something other than the web server, but no known web filter was found."],
                [ContactAdmin]),
        None_ => TestResult.Success(["No web filter was found."]),

        ProxyRedirector_ { Result: { Status: ProxyRedirectorStatus.Ok } r } =>
            TestResult.Success([$"{r.Name} is filtering web traffic through {r.Uri}."]),
        ProxyRedirector_ { Result: { Status: ProxyRedirectorStatus.UpgradeAvailable } r } =>
            TestResult.Alert([$"{r.Name} is out of date."], [$"Install the latest version of {r.Name}."]),
        ProxyRedirector_ { Result: var r } =>
            TestResult.Error([$"{r.Name} is installed but isn't responding."], ["Restart your device.", ContactAdmin]),

        SystemProxy_ { Result: { Status: SystemProxyStatus.Reachable } r } =>
            TestResult.Success([$"Web traffic goes through the system proxy {r.ProxyServer}."]),
        SystemProxy_ { Result: var r } =>
            TestResult.Error([$"The system proxy {r.ProxyServer} isn't responding."], [ContactAdmin]),

        LocalDrawBridge_ { Status: DrawBridgeStatus.Reachable { Address: var address }, HealthCheck: var health } =>
            TestResult.Success([$"Web traffic is filtered by {health?.Name ?? "DrawBridge"} at {address}."]),
        LocalDrawBridge_ { Status: DrawBridgeStatus.Unreachable { Address: var address } } =>
            TestResult.Error([$"The DrawBridge filter at {address} isn't responding."], [ContactAdmin]),

        _ => TestResult.Alert(["Web filter test did not complete successfully."]),
    };
}
