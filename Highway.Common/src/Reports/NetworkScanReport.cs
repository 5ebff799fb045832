/*
 * Builds an HTML page for one scanned interface: a table of its addresses and servers, then one
 * row per host found, sorted by address. Every value goes through Cell, which HTML-encodes it, so
 * characters such as < in a host name show as text.
 */
using System.Net;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.Reports.Templates;
using Highway.Common.SystemReaders;
using Highway.Common.Utilities;

namespace Highway.Common.Reports;

/// <summary>
/// A report template formatter that renders the hosts found by a scan of one interface's network.
/// </summary>
/// <param name="ifc">The scanned network interface.</param>
/// <param name="scanResult">The hosts found on its network.</param>
public class NetworkScanReport(NicConnection ifc, NetworkScanResult scanResult) : TemplateBase("Network scan")
{
    /// <summary>
    /// A null value gives an empty cell rather than failing.
    /// </summary>
    private static string Cell(object? value) => $"<td>{WebUtility.HtmlEncode(value?.ToString() ?? "")}</td>";

    /// <summary>
    /// The device's own address is flagged by comparing it with the interface's IPv4 address
    /// through the static Equals, which tolerates null; a missing round-trip time shows as a dash.
    /// </summary>
    private string Row(PingReply reply) =>
        "<tr>" +
        Cell(reply.Address + (Equals(reply.Address, ifc.Nic.Ipv4Address) ? " (this device)" : "")) +
        Cell(reply.RoundtripTime is { } ms ? $"{ms} ms" : "-") +
        Cell(StringReps.Print(reply.PhysicalAddress!)) +
        Cell(reply.DnsHostName) +
        "</tr>";

    /// <inheritdoc />
    public override string RenderHtml() =>
        $"""
         <html>
         <body>
         <h1>Network scan of {WebUtility.HtmlEncode(ifc.NetworkName)}</h1>
         <table>
         <tr><th>Interface name:</th>{Cell(ifc.Nic.Name)}</tr>
         <tr><th>This device:</th>{Cell(ifc.Nic.Ipv4Address)}</tr>
         <tr><th>Subnet mask:</th>{Cell(ifc.Nic.Ipv4SubnetMask)}</tr>
         <tr><th>Default gateway:</th>{Cell(string.Join(", ", ifc.Nic.GatewayIpAddresses.AsEnumerable()))}</tr>
         <tr><th>DNS server(s):</th>{Cell(string.Join(", ", ifc.Nic.DnsServerAddresses.AsEnumerable()))}</tr>
         </table>
         <h2>Hosts found: {scanResult.ValidAddresses.Length}</h2>
         <table>
         <tr><th>IP address</th><th>Ping</th><th>Physical address</th><th>Hostname</th></tr>
         {string.Join("\n", scanResult.ValidAddresses.OrderBy(r => r.Address, IPAddresses.Comparer).Select(Row))}
         </table>
         </body>
         </html>
         """;
}
