namespace Highway.Desktop.Pages;

using System.Net;

/// <summary>
/// Result details for a single host.
/// </summary>
public record NetworkIpAddressItem(
    IPAddress IpAddress,
    int RoundTripTime,
    string PhysicalAddress,
    string Hostname,
    bool ThisDevice,
    bool TimedOut)
{
    /// <summary>
    /// When TimedOut, shows a dash and ignores whatever RoundTripTime holds.
    /// </summary>
    public string RoundTripTimeString => TimedOut
        ? "-"
        : RoundTripTime.ToString();
}
