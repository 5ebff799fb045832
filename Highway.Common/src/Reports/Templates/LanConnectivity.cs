using Highway.Common.NetworkState;
using Highway.Common.Utilities;

using System.Linq;

namespace Highway.Common.Reports.Templates;

/// <summary>
/// A report template formatter that renders a summary of LAN connectivity status.
/// </summary>
/// <param name="device">The device connectivity details populated by LAN interface readers.</param>
public class LanConnectivity(DeviceConnectivity device) : TemplateBase("Connectivity")
{
    /// <summary>
    /// The leading newline puts the count on its own line; when nothing is connected the empty
    /// string leaves a blank line that StripBlankLines removes.
    /// </summary>
    private string TotalConnections =>
        !device.HasConnectedNics ? "" :
        $"\nConnected Interfaces: {device.ConnectedNetworks.Count()}";

    /// <inheritdoc />
    public override string RenderText() =>
        StringReps.StripBlankLines(
            $"""
             Connected:            {StringReps.Is(device.HasConnectedNics, "Yes", "No")}
             {TotalConnections}
             """
        );
}
