using Highway.Common.NetworkState;
using Highway.Common.Reports.Templates;
using Highway.Common.SystemReaders;
using Highway.Common.Utilities;

namespace Highway.Common.Reports;

/// <summary>
/// A report template formatter that renders a summary of the WiFi state.
/// </summary>
/// <param name="wifi">The connectivity details for the active WiFi interface.</param>
public class WifiSummary(WifiConnectivity wifi) : TemplateBase("WiFi")
{
    /// <summary>
    /// The connectivity details for the WiFi interface.
    /// </summary>
    protected WifiConnectivity Wifi { get; } = wifi;

    /// <summary>
    /// If any of the WiFi radios are on.
    /// </summary>
    protected bool WifiEnabled => Wifi.WifiConnections.Values.Any(c => c.RadioOn);

    /// <inheritdoc />
    public override string RenderText() =>
        "WiFi:                  " + StringReps.Is(WifiEnabled, "On", "Off");
}
