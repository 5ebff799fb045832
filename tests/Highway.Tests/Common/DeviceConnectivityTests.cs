using System.Net.NetworkInformation;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Common;

public class DeviceConnectivityTests
{
    [Fact]
    public async Task CheckBasicConnectivityRunsLanWanEmailAndFilterChecksInOrder()
    {
        var provider = new CommonServices().Build();
        var device = provider.GetRequiredService<DeviceConnectivity>();
        var progress = new List<(BackgroundTask Task, int Percent)>();
        device.TaskStatusChanged += (_, e) => progress.Add((e.BackgroundTask, e.PercentComplete));
        device.Refresh();

        var result = await device.CheckBasicConnectivity();

        Assert.Equal([new LanStatus.Connected("eth0", "Test adapter")], result.LanStatus.Connections);
        Assert.Equal(WanStatus.WellKnownServerStatus(System.Net.IPAddress.Parse("10.0.0.6"), KnownServerStatus.Reachable), result.WanStatus);
        Assert.Equal(4, result.EmailStatus.Results.Length);
        Assert.Equal(FilterStatus.None, result.FilterStatus);
        Assert.All(new[] { result.LanStatus.Details, result.WanStatus.Details(result), result.EmailStatus.Details(result), result.FilterStatus.Details(result) },
            details => Assert.Equal(TestItemStatus.Success, details.Status));
        Assert.Equal([BackgroundTask.CheckWan, BackgroundTask.CheckEmailServices, BackgroundTask.CheckFilter], progress.Select(p => p.Task).Distinct());
        Assert.Equal(3, progress.Count(p => p.Percent == 100));
    }

    [Fact]
    public async Task WithoutAConnectedNetworkOnlyTheLanResultIsKnown()
    {
        var provider = new CommonServices().Build();
        var nics = (FakeNicsReader)provider.GetRequiredService<NicsReader>();
        nics.Nics = [TestNics.Ethernet(status: OperationalStatus.Down), TestNics.Ethernet(status: OperationalStatus.Down, type: NicType.Wifi, name: "wlan0")];
        ((FakeWifiReader)provider.GetRequiredService<WifiReader>()).WifiState =
            new SystemWiFiState([new ConnectionInfo("wlan0", false, false, "")], [], []);
        var device = provider.GetRequiredService<DeviceConnectivity>();
        device.Refresh();

        var result = await device.CheckBasicConnectivity();

        Assert.False(result.LanConnected);
        Assert.Equal(new ConnectivityCheckResult(result.LanStatus, WanStatus.Unknown, EmailStatus.Unknown, FilterStatus.Unknown), result);
        var lan = result.LanStatus.Details;
        Assert.Equal(TestItemStatus.Error, lan.Status);
        Assert.Equal(["Your device isn't connected to a network."], lan.Details);
        Assert.Equal(["Turn on Wi-Fi.", "Plug in a network cable."], lan.Resolution);
        Assert.Equal(TestItemStatus.Alert, result.EmailStatus.Details(result).Status);
        Assert.Equal(TestItemStatus.Alert, result.FilterStatus.Details(result).Status);
    }

    [Fact]
    public async Task WithoutAGatewayTheWanCheckIsSkipped()
    {
        var provider = new CommonServices().Build();
        ((FakeNicsReader)provider.GetRequiredService<NicsReader>()).Nics = [TestNics.Ethernet(gateway: null)];
        var device = provider.GetRequiredService<DeviceConnectivity>();
        device.Refresh();

        var result = await device.CheckBasicConnectivity();

        Assert.Equal(WanStatus.NoGateway, result.WanStatus);
        Assert.True(result.Offline);
        Assert.Equal(["eth0 doesn't have a gateway address."], result.WanStatus.Details(result).Details);
    }
}
