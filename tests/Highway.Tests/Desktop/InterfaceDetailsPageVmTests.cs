/*
 * Tests the interface details page view model, which builds one report per interface as soon as it
 * is resolved, without a command being run.
 */
using System.Net.NetworkInformation;
using Highway.Common.SystemReaders;
using Highway.Desktop.Pages;
using Highway.Tests.Common;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Desktop;

public class InterfaceDetailsPageVmTests
{
    [Fact]
    public void OpeningThePageReportsEveryInterfaceLikeIpconfig()
    {
        using var host = new DesktopServices().Build();
        ((FakeNicsReader)host.Services.GetRequiredService<NicsReader>()).Nics =
            [TestNics.Ethernet(), TestNics.Ethernet(status: OperationalStatus.Down, name: "eth1")];

        // Resolving the view model is enough to read the interfaces and fill the reports.
        var page = host.Services.GetRequiredService<InterfaceDetailsPageVm>();

        Assert.Equal(RunCommandState.Completed, page.RunCommandState);
        Assert.Equal(["eth0", "eth1"], page.InterfaceReports.Select(r => r.NetworkName));
        // An interface that is up lists its description, DNS suffix, address, mask, gateway, an
        // empty spacer row, MAC and DNS servers. The mask and gateway are the substitute's eth0
        // defaults.
        Assert.Equal([("Description:", "Test adapter"), ("Primary DNS suffix:", "lan"), ("IPv4 address:", "10.0.0.1"),
                ("Subnet mask:", "255.255.255.248"), ("Default gateway", "10.0.0.6"), ("", ""),
                ("Physical address (MAC):", "00:11:22:33:44:55"), ("DNS server(s)", "10.0.0.6")],
            page.InterfaceReports[0].ReportItems.Select(r => (r.DetailItem, r.Content)));
        // An interface that is down shows its media state and no addresses.
        Assert.Equal([("Description:", "Test adapter"), ("Media state:", "Media disconnected"), ("Primary DNS suffix:", "lan"), ("", ""),
                ("Physical address (MAC):", "00:11:22:33:44:55")],
            page.InterfaceReports[1].ReportItems.Select(r => (r.DetailItem, r.Content)));
    }

    [Fact]
    public void WithoutInterfacesThePageSaysSo()
    {
        using var host = new DesktopServices().Build();
        ((FakeNicsReader)host.Services.GetRequiredService<NicsReader>()).Nics = [];

        // An empty interface list gives the NoInterfaces state.
        Assert.Equal(RunCommandState.NoInterfaces, host.Services.GetRequiredService<InterfaceDetailsPageVm>().RunCommandState);
    }
}
