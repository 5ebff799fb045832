/*
 * Renders the "Full" text report: the LAN connectivity summary, InterfaceDetails blocks split into
 * Wi-Fi and other NICs with each list indented, and a closing Wi-Fi report.
 */
using Highway.Common.NetworkState;
using Highway.Common.Reports.Templates;
using Highway.Common.Utilities;

namespace Highway.Common.Reports;

public class DetailedReport : TemplateBase
{
    readonly DeviceConnectivity _device;
    public DetailedReport(DeviceConnectivity device) : base("Full")
    {
        _device = device;
    }

    string ConnectivitySummary => new LanConnectivity(_device).RenderText();

    /// <summary>
    /// Empty when the device has no Wi-Fi NICs, so the report then ends with a bare line break.
    /// </summary>
    string WifiReport => _device.WiFiNics.Any() ? new WifiReport(_device.WifiConnectivity).RenderText() : "";

    static string NicReport(NicConnection nic) => new InterfaceDetails(nic).RenderText();
    
    public override string RenderText()
    {
        // Both headings are written even when their NIC list is empty.
        return $"{ConnectivitySummary}\r\nWiFi Interfaces:\r\n{_device.WiFiNics.Select(NicReport).Print(PrintDirection.Down, "", '\n').Indent()}\r\nOther Interfaces:\r\n{_device.OtherNics.Select(NicReport).Print(PrintDirection.Down, "", '\n').Indent()}\r\n{WifiReport}";
    }
}
