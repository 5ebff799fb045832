/*
 * Checks that DeviceConnectivity, given a single Ethernet interface without a gateway, reports
 * WanStatus.NoGateway, counts as offline, and names that interface in its details. The fake's
 * interfaces are set before Refresh, and Refresh runs before the check.
 */
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Common;

public class DeviceConnectivityTests
{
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
