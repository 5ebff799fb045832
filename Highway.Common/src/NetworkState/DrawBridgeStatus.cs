using System.Net;

namespace Highway.Common.NetworkState;

/// <summary>
/// Whether a DrawBridge filtering appliance is on the network; each outcome is a nested record.
/// </summary>
public record DrawBridgeStatus
{
    public record NotFound() : DrawBridgeStatus;
    public record Unreachable(IPAddress Address) : DrawBridgeStatus;
    public record Reachable(IPAddress Address) : DrawBridgeStatus;
}
