using Highway.Common.NetworkState;
using Highway.Common.Reports.Templates;
using Highway.Common.Utilities;

namespace Highway.Common.Reports;

/// <summary>
/// A report template formatter that renders a comprehensive report on WiFi network state.
/// </summary>
/// <param name="wifi">The connectivity details for the active WiFi interface.</param>
public class WifiReport(WifiConnectivity wifi) : WifiSummary(wifi)
{
    /// <summary>
    /// Each connection is rendered by a fresh WifiDetails and indented four spaces under the
    /// heading; with no connections "(None)" is printed instead.
    /// </summary>
    private static string WifiConnectionReport(WifiConnection wifiConnection) =>
        new WifiDetails(wifiConnection).RenderText();

    /// <inheritdoc />
    public override string RenderText() =>
        $"""
         {base.RenderText()}
         Connected networks:
         {StringReps.Indent(StringReps.Print(Wifi.WifiConnections.Values.Select(WifiConnectionReport), PrintDirection.Down, "(None)", '\n', ""), 4)}
         {StringReps.Print("Nearby known networks: ", Wifi.NearbyKnownSsids, PrintDirection.Across, "(None)", ',', "")}
         {StringReps.Print("Other networks:        ", Wifi.OtherSsids, PrintDirection.Across, "(None)", ',', "")}
         """;
}
