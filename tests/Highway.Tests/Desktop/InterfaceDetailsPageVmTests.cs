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

        var page = host.Services.GetRequiredService<InterfaceDetailsPageVm>();

        Assert.Equal(RunCommandState.Completed, page.RunCommandState);
        Assert.Equal(["eth0", "eth1"], page.InterfaceReports.Select(r => r.NetworkName));
        Assert.Equal(["Description:", "Primary DNS suffix:", "IPv4 address:", "Subnet mask:", "Default gateway", "",
                "Physical address (MAC):", "DNS server(s)"],
            page.InterfaceReports[0].ReportItems.Select(r => r.DetailItem));
        // An interface that is down shows its media state and no addresses.
        Assert.Equal(["Description:", "Media state:", "Primary DNS suffix:", "", "Physical address (MAC):"],
            page.InterfaceReports[1].ReportItems.Select(r => r.DetailItem));
    }

    [Fact]
    public void WithoutInterfacesThePageSaysSo()
    {
        using var host = new DesktopServices().Build();
        ((FakeNicsReader)host.Services.GetRequiredService<NicsReader>()).Nics = [];

        Assert.Equal(RunCommandState.NoInterfaces, host.Services.GetRequiredService<InterfaceDetailsPageVm>().RunCommandState);
    }
}
