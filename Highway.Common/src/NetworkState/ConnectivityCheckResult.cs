namespace Highway.Common.NetworkState;

/// <summary>
/// The four results of one connectivity check, from the local network outwards.
/// </summary>
public record ConnectivityCheckResult(
    LanStatus LanStatus,
    WanStatus WanStatus,
    EmailStatus EmailStatus,
    FilterStatus FilterStatus)
{
    public bool LanConnected => LanStatus.IsConnected;

    /// <summary>
    /// Online only when a well-known server answered, itself or through a proxy in the path.
    /// </summary>
    public bool Offline => WanStatus is not WanStatus.WellKnownServerStatus_
    {
        Status: KnownServerStatus.Reachable or KnownServerStatus.NonSuccessProxyResponse
    };

    public bool HasWebFilter => FilterStatus is not (FilterStatus.None_ or FilterStatus.Unknown_);

    /// <summary>
    /// Something in the path answered the web requests in place of the real server.
    /// </summary>
    public bool WebPortsBlocked => WanStatus is WanStatus.WellKnownServerStatus_
    {
        Status: KnownServerStatus.NonSuccessProxyResponse
    };
}
