/*
 * Tests the text, XML and HTML reports built from a DeviceConnectivity snapshot or a check result.
 * Device builds a refreshed DeviceConnectivity from the substitutes, optionally with a connected
 * Wi-Fi interface. The tests render reports and look for fixed lines in the output. The WAN report
 * test uses with-expressions to derive variants of one real check result and see which sections
 * are printed.
 */
using System.Net;
using System.Net.NetworkInformation;
using Highway.Common.NetworkState;
using Highway.Common.Reports;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Tests.Common;

public class ReportTests
{
    /// <summary>
    /// With wifi set, the only interface is the Wi-Fi adapter wlan0, joined to the profile Home
    /// whose SSID is HomeNet. The same flag is passed to Refresh.
    /// </summary>
    private static DeviceConnectivity Device(bool wifi = false)
    {
        var provider = new CommonServices().Build();
        if (wifi)
        {
            ((FakeNicsReader)provider.GetRequiredService<NicsReader>()).Nics = [TestNics.Ethernet(type: NicType.Wifi, name: "wlan0")];
            ((FakeWifiReader)provider.GetRequiredService<WifiReader>()).WifiState =
                new SystemWiFiState([new ConnectionInfo("wlan0", true, true, "Home")], [new WifiProfile("Home", new Ssid("HomeNet"))], []);
        }
        var device = provider.GetRequiredService<DeviceConnectivity>();
        device.Refresh(wifi);
        return device;
    }

    [Fact]
    public void BasicAndDetailedReportsDescribeTheInterfaces()
    {
        var device = Device();
        var basic = new BasicReport(device).RenderText();
        var detailed = new DetailedReport(device).RenderText();

        Assert.All(new[] { basic, detailed }, text =>
        {
            // The label padding is part of the format, so the exact spacing is asserted.
            Assert.Contains("Connected:            Yes", text);
            Assert.Contains("Connected Interfaces: 1", text);
            Assert.Contains("eth0", text);
        });
        Assert.Contains("Local IPv4 Address:             10.0.0.1", detailed);
        // The basic report has no XML form, so its document's text is a placeholder message.
        Assert.Equal("No XML template implemented for Basic report", new BasicReport(device).RenderXml().DocumentElement!.InnerText);

        var wifi = Device(wifi: true);
        Assert.Contains("WiFi SSID: HomeNet", new BasicReport(wifi).RenderText());
        Assert.Contains("Connected WiFi Profile: Home", new DetailedReport(wifi).RenderText());
    }

    [Fact]
    public async Task WanReportStopsAtTheFirstSectionThatFailed()
    {
        var online = await Device().CheckBasicConnectivity();
        // Returns which of the four section headings appear in the rendered WAN report.
        string[] Sections(ConnectivityCheckResult result) =>
            new[] { "Local network:", "Internet access:", "Email services:", "Web filtering:" }
                .Where(new WanReport(result).RenderText().Contains).ToArray();

        // A plain online result has no filter, so there is no Web filtering section.
        Assert.Equal(["Local network:", "Internet access:", "Email services:"], Sections(online));
        Assert.Equal(["Local network:", "Internet access:", "Email services:", "Web filtering:"],
            Sections(online with { FilterStatus = FilterStatus.SystemProxy(new(SystemProxyStatus.Reachable, new Uri("http://proxy.lan:3128"))) }));
        // A WAN failure drops the email and filter sections. A LAN with no connections drops
        // everything after the local network section.
        Assert.Equal(["Local network:", "Internet access:"],
            Sections(online with { WanStatus = WanStatus.GatewayUnreachable(IPAddress.Parse("10.0.0.6")) }));
        Assert.Equal(["Local network:"], Sections(online with { LanStatus = new LanStatus([], []) }));
    }

    [Fact]
    public void NetworkScanReportListsTheHostsAndEncodesTheirNames()
    {
        var nic = Device().GetInterfaceByName("eth0")!;
        // The .1 entry is eth0's own address, so it is marked as this device. PhysicalAddress.None
        // renders as an empty cell.
        var scan = new NetworkScanResult("eth0", [
            new PingReply(IPAddress.Parse("10.0.0.2"), IPStatus.Success, 5, PhysicalAddress.Parse("AA-BB-CC-DD-EE-02"), "<b>"),
            new PingReply(IPAddress.Parse("10.0.0.1"), IPStatus.Success, 1, PhysicalAddress.None, "me.lan"),
        ]);

        var html = new NetworkScanReport(nic, scan).RenderHtml();

        Assert.Contains("<tr><td>10.0.0.1 (this device)</td><td>1 ms</td><td></td><td>me.lan</td></tr>", html);
        // The MAC bytes are joined with colons and the host name is HTML-encoded.
        Assert.Contains("<tr><td>10.0.0.2</td><td>5 ms</td><td>AA:BB:CC:DD:EE:02</td><td>&lt;b&gt;</td></tr>", html);
    }
}
