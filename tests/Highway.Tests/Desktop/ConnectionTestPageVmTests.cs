/*
 * Tests the connection test page's view model with the full desktop services and substitute
 * clients. Running its command once fills the LAN, WAN, email and filter results and sets the run
 * state and progress. A no-network setup shows the resulting advice. The selection command toggles
 * which result's details are open.
 */
using System.Net.NetworkInformation;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Desktop.Pages;
using Highway.Tests.Common;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Desktop;

public class ConnectionTestPageVmTests
{
    [Fact]
    public async Task RunShowsTheFourResultsOfOneCheckWithProgress()
    {
        var services = new DesktopServices();
        // One SMTP host timing out while the others succeed is expected to make the email result
        // an Alert rather than an Error.
        services.Smtp.Answer = url => url.Host == "smtp.gmail.com" ? new EhloHandshakeResult.Timeout("timed out") : new EhloHandshakeResult.Success();
        using var host = services.Build();
        var page = host.Services.GetRequiredService<ConnectionTestPageVm>();

        await page.RunCommand.Execute();

        Assert.Equal(RunCommandState.Completed, page.RunCommandState);
        // The expected statuses follow the order of the array: LAN, WAN, email, filter.
        Assert.Equal([TestItemStatus.Success, TestItemStatus.Success, TestItemStatus.Alert, TestItemStatus.Success],
            new[] { page.LanCheck, page.WanCheck, page.EmailCheck, page.FilterCheck }.Select(x => x!.Status));
        Assert.Equal("Connected to eth0 (Test adapter).", page.LanCheck!.StatusItemText);
        Assert.Equal(["Email ports may be blocked. Contact your network administrator."], page.EmailCheck!.ResolutionItems);
        Assert.True(page.ShowEmailReportButton);
        // Progress ends on the last stage, web filtering, at 100.
        Assert.Equal(("Checking web filtering...", 100d), (page.TaskProgress.TaskName, page.TaskProgress.TaskStatus));

        // A result button opens its details; pressing it again closes them.
        await page.SelectTestItemCommand.Execute(ConnectionTestItem.Email);
        Assert.Same(page.EmailCheck, page.SelectedTestItem.Result);
        // Selecting the same item again clears the selection.
        await page.SelectTestItemCommand.Execute(ConnectionTestItem.Email);
        Assert.Null(page.SelectedTestItem.Result);
    }

    [Fact]
    public async Task WithoutANetworkThePageAsksToConnectToOne()
    {
        using var host = new DesktopServices().Build();
        ((FakeNicsReader)host.Services.GetRequiredService<NicsReader>()).Nics =
            [TestNics.Ethernet(status: OperationalStatus.Down), TestNics.Ethernet(status: OperationalStatus.Down, type: NicType.Wifi, name: "wlan0")];
        ((FakeWifiReader)host.Services.GetRequiredService<WifiReader>()).WifiState =
            new SystemWiFiState([new ConnectionInfo("wlan0", false, false, "")], [], []);
        // Both interfaces are down and the Wi-Fi reports no connection, so the LAN check finds no
        // network.
        var page = host.Services.GetRequiredService<ConnectionTestPageVm>();

        await page.RunCommand.Execute();

        Assert.Equal(RunCommandState.NoNetwork, page.RunCommandState);
        Assert.Equal(TestItemStatus.Error, page.LanCheck!.Status);
        Assert.Equal(["Your device isn't connected to a network."], page.LanCheck.DetailItems);
        Assert.Equal(["Turn on Wi-Fi.", "Plug in a network cable."], page.LanCheck.ResolutionItems);
        // Without a network, the email and filter checks rate as Alert rather than Error.
        Assert.Equal((TestItemStatus.Alert, TestItemStatus.Alert), (page.EmailCheck!.Status, page.FilterCheck!.Status));
    }
}
