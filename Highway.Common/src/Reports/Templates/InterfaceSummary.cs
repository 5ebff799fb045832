using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Common.Utilities;

using System.Net.NetworkInformation;

namespace Highway.Common.Reports.Templates;

/// <summary>
/// A report template formatter that renders a summary of network interface information.
/// </summary>
/// <param name="ifc">The network interface connection.</param>
public class InterfaceSummary(NicConnection ifc) : TemplateBase("Interface")
{
    /// <summary>
    /// The network interface connection.
    /// </summary>
    protected NicConnection Ifc { get; } = ifc;

    /// <summary>
    /// The type of interface.
    /// </summary>
    protected string InterfaceType => Ifc.Nic.Type.ToString().ToUpper();

    /// <summary>
    /// A string representing the state of the network interface.
    /// </summary>
    protected string Status
    {
        get
        {
            // An interface that is up is reported as connected before any WiFi-specific state is
            // considered.
            if (Ifc.Nic.Status == OperationalStatus.Up)
            {
                return "Connected";
            }

            switch (Ifc)
            {
                // Only a WiFi interface that sees at least one known network is reported as having
                // connections available; all other down interfaces read as disconnected.
                case WifiNicConnection { DeviceConnectivity.WifiConnectivity.NearbyKnownSsids.Length: > 0 }:
                    return "WiFi connections available";
                default:
                    return "Disconnected";
            }
        }
    }

    /// <summary>
    /// Non-WiFi interfaces yield an empty line here, which StripBlankLines removes from the
    /// summary.
    /// </summary>
    private string WifiSsid => Ifc is WifiNicConnection ? $"WiFi SSID: {Ifc.NetworkName}" : "";

    /// <inheritdoc />
    public override string RenderText()
    {
        // Empty address lists print as empty strings, so the padded column stays aligned at 20
        // characters.
        var gateways = StringReps.Print(Ifc.Nic.GatewayIpAddresses, PrintDirection.Across, "", ',', "");
        var dnsServers = StringReps.Print(Ifc.Nic.DnsServerAddresses, PrintDirection.Across, "", ',', "");

        return StringReps.StripBlankLines(
            $"""
             Name:      {Ifc.Nic.Name,-20} Status: {Status}
             Gateway:   {gateways,-20} DNS Server: {dnsServers}
             {WifiSsid}
             """);
    }
}
