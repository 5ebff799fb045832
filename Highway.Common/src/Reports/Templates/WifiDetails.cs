using Highway.Common.NetworkState;
using Highway.Common.Utilities;

namespace Highway.Common.Reports.Templates;

/// <summary>
/// A report template formatter that renders detailed WiFi network state.
/// </summary>
/// <param name="connection">The population connection details for a WiFi network interface</param>
public class WifiDetails(WifiConnection connection) : TemplateBase("WiFi Details")
{
    /// <inheritdoc />
    public override string RenderText() =>
        $"""
         Interface ID:           {connection.InterfaceId}
         Radio State:            {StringReps.Is(connection.RadioOn, "On", "Off")}
         Connected WiFi Profile: {StringReps.OrNone(connection.ConnectedWiFiProfile?.ProfileName, "(None)")}
         """;
}
