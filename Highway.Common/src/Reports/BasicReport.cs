/*
 * Renders the "Basic" text report for one device: its LAN connectivity summary, a Wi-Fi summary,
 * and then one InterfaceSummary per NIC, indented under an "Interfaces:" heading.
 */
using Highway.Common.NetworkState;
using Highway.Common.Reports.Templates;
using Highway.Common.Utilities;

namespace Highway.Common.Reports;

public class BasicReport : TemplateBase
{
    readonly DeviceConnectivity _device;
    
    public BasicReport(DeviceConnectivity device) : base("Basic")
    {
        _device = device;
    }

    string ConnectivitySummary => new LanConnectivity(_device).RenderText();


    /// <summary>
    /// With no Wi-Fi NICs this is an empty string, so an empty line stays between the LAN summary
    /// and the heading.
    /// </summary>
    string WifiEnabled => _device.WiFiNics.Any() ? new WifiSummary(_device.WifiConnectivity).RenderText() : "";
    
    static string NicReport(NicConnection nic) => new InterfaceSummary(nic).RenderText();

    public override string RenderText()
    {
        return $"{ConnectivitySummary}\r\n{WifiEnabled}\r\nInterfaces:\r\n{_device.AllNics.Select(NicReport).Print(PrintDirection.Down,"",' ').Indent()}";
    }
}
