/*
 * Renders a detailed text report for one network interface, building on the summary template's
 * Ifc, InterfaceType and Status members. The report is a fixed column layout of NIC fields, and
 * address lists are printed one per line through StringReps.Print. WiFi interfaces also get a
 * nested WifiDetails rendering, indented under a "WiFi Connection" heading. The final text goes
 * through StringReps.StripBlankLines, because the list fields and the WiFi block can expand to
 * empty strings.
 */
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Common.Utilities;

using System.Net.NetworkInformation;

namespace Highway.Common.Reports.Templates;

/// <summary>
/// A network interface formatter that generates a detailed report of network interface information.
/// </summary>
/// <param name="ifc">The network interface populated with readers.</param>
public class InterfaceDetails(NicConnection ifc) : InterfaceSummary(ifc)
{
    /// <summary>
    /// Returns null when the interface has no current WiFi connection, so the ?. chain below yields
    /// null and OrNone prints "(None)" instead.
    /// </summary>
    private static WifiDetails? WifiSummary(WifiConnection? wifi) =>
        wifi == null ? null : new WifiDetails(wifi);

    /// <summary>
    /// Empty for non-WiFi interfaces; otherwise a heading indented 4 spaces with the connection
    /// details indented 8, one level deeper than the field rows in RenderText.
    /// </summary>
    private string WifiDetails =>
        Ifc is not WifiNicConnection wifi ? "" :
        "    WiFi Connection:\r\n" +
        StringReps.Indent(StringReps.OrNone(WifiSummary(wifi.WiFiConnection)?.RenderText(), "(None)"), 8);

    /// <inheritdoc />
    public override string RenderText()
    {
        // The closing quotes set the left margin, so "Interface Name" starts at column 0 and field
        // rows at 4 spaces; each list prefix carries its own 4 spaces because its interpolation
        // sits at the margin.
        return StringReps.StripBlankLines(
            $"""
             Interface Name: {Ifc.Nic.Name}
                 Description:                    {Ifc.Nic.Description}
                 Id:                             {Ifc.Nic.Id}
                 Type:                           {InterfaceType}
                 Status:                         {Status}
                 Connection-specific DNS Suffix: {Ifc.Nic.DnsSuffix}
                 Physical Address:               {StringReps.Print(Ifc.Nic.MacAddress)}
                 Static IPv6 Address:            {StringReps.OrNone(Ifc.Nic.Ipv6StaticAddress, "")}
             {
             StringReps.Print(
                 "    Temporary IPv6 Addresses:       ",
                 Ifc.Nic.Ipv6TemporaryAddresses, PrintDirection.Down, "", ','
             )}
                 Link-local IPv6 Address:        {StringReps.OrNone(Ifc.Nic.Ipv6LinkLocalAddress, "")}
                 Local IPv4 Address:             {StringReps.OrNone(Ifc.Nic.Ipv4Address, "")}
             {
             StringReps.Print(
                 "    Gateway Addresses:              ",
                 Ifc.Nic.GatewayIpAddresses, PrintDirection.Down, "", ','
             )}
                 IPv4 Subnet Mask:               {Ifc.Nic.Ipv4SubnetMask}
                 DHCP Enabled:                   {StringReps.Is(Ifc.Nic.DhcpEnabled, "Yes", "No", "Not specified")}
                 IPv4 Automatic Private
                         Addressing Enabled:     {StringReps.Is(Ifc.Nic.AutomaticAddressingEnabled, "Yes", "No", "Not specified")}
             {
             StringReps.Print(
                 "    DHCP Server Addresses:          ",
                 Ifc.Nic.DhcpServerAddresses, PrintDirection.Down, "", ','
             )}
                 DHCP Lease Expires:             {Ifc.Nic.DhcpLeaseExpires}
             {
             StringReps.Print(
                 "    DNS Server Addresses:           ",
                 Ifc.Nic.DnsServerAddresses, PrintDirection.Down, "", ','
             )}
             {WifiDetails}
             """);
    }
}
