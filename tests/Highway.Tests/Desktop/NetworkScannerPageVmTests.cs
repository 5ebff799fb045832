/*
 * Tests the network scanner page view model. A run scans the first connected interface, lists the
 * hosts that answered and enables an email report whose .eml draft is written under a temporary
 * folder. It also covers a scan that throws, which is reported through the shared error recorder,
 * and the states that disable the run command. The class belongs to the TempFolder collection, so
 * xUnit does not run it in parallel with other classes in that collection.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Desktop.Pages;
using Highway.Tests.Common;
using Microsoft.Extensions.DependencyInjection;
using PingReply = Highway.Common.NetIO.PingReply;

namespace Highway.Tests.Desktop;

[Collection(TempFolder.Collection)]
public class NetworkScannerPageVmTests
{
    [Fact]
    public async Task RunScansTheFirstConnectedInterfaceAndEmailReportWritesTheDraft()
    {
        // The draft file is looked for under this folder.
        using var temp = new TempFolder();
        var services = new DesktopServices();
        // Only the device's own address and the gateway answer, so two hosts are listed.
        services.Ping.Ping = address => address.ToString() is "10.0.0.1" or "10.0.0.6"
            ? new PingReply(address, IPStatus.Success, 3)
            : new PingReply(address, IPStatus.DestinationHostUnreachable, null);
        services.Ping.Mac = _ => PhysicalAddress.Parse("00-11-22-33-44-66");
        // Every address resolves, and the gateway gets its own name.
        services.Ping.Resolve = name => new DnsLookup.Success(new IPHostEntry { HostName = name == "10.0.0.6" ? "gateway.lan" : "me.lan" });
        using var host = services.Build();
        var page = host.Services.GetRequiredService<NetworkScannerPageVm>();

        await page.RunCommand.Execute();

        Assert.Equal(RunCommandState.Completed, page.RunCommandState);
        Assert.Equal("eth0", page.NetworkName);
        Assert.Equal([("Interface name:", "eth0"), ("This device:", "10.0.0.1"), ("Default gateway", "10.0.0.6"), ("DNS server(s)", "10.0.0.6")],
            page.NetworkDetails.Select(r => (r.DetailItem, r.Content)));
        // Only the device's own row has true in the fifth field, and MACs are shown separated by
        // colons.
        Assert.Equal([new NetworkIpAddressItem(IPAddress.Parse("10.0.0.1"), 3, "00:11:22:33:44:66", "me.lan", true, false),
                new NetworkIpAddressItem(IPAddress.Parse("10.0.0.6"), 3, "00:11:22:33:44:66", "gateway.lan", false, false)],
            page.NetworkIpAddressItems);
        Assert.True(page.ShowEmailReportButton);

        // Opening the draft may fail where no program opens .eml files; the draft is written first.
        await page.EmailReportCommand.Execute().Catch(Observable.Return(System.Reactive.Unit.Default));
        // Exactly one .eml file is expected.
        var draft = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(temp.Path, "Highway Network Scanner/Email"), "*.eml")));
        // X-Unsent: 1 marks the message as a draft, and no From header is written, so the mail
        // program fills in the sender.
        Assert.Contains("X-Unsent: 1", draft);
        Assert.DoesNotContain("From:", draft);
        Assert.Contains("Subject: Network Scan of eth0", draft);
        // The scan report is attached as an HTML file named after the subject.
        Assert.Contains("name=\"Network Scan of eth0.html\"", draft);
    }

    [Fact]
    public async Task AScanThatFailsShowsItsErrorAndTheRunCanStartAgain()
    {
        using var host = new DesktopServices().Build();
        var page = host.Services.GetRequiredService<NetworkScannerPageVm>();
        // The adapter is gone by the time the scan starts.
        ((FakeNicsReader)host.Services.GetRequiredService<NicsReader>()).Nics = [];
        // The page was built while eth0 still existed, so Refresh is needed for the shared
        // DeviceConnectivity to see the empty list.
        host.Services.GetRequiredService<DeviceConnectivity>().Refresh();
        // Errors is static and shared by every test, so it is cleared before the run.
        DesktopServices.Errors.Clear();

        await page.RunCommand.Execute();

        // Scanning an interface that no longer exists throws ArgumentException. The page reports
        // it through the error handler and returns to Pending, so Run can be used again.
        Assert.IsType<ArgumentException>(Assert.Single(DesktopServices.Errors));
        Assert.Equal(RunCommandState.Pending, page.RunCommandState);
        Assert.False(page.ShowEmailReportButton);
    }

    [Fact]
    public void WithoutAnIPv4NetworkRunIsDisabled()
    {
        using var host = new DesktopServices().Build();
        var nics = (FakeNicsReader)host.Services.GetRequiredService<NicsReader>();

        // The page reads the interfaces when it is resolved, so each instance keeps the state of
        // the list set just before it.
        nics.Nics = [TestNics.Ethernet(status: OperationalStatus.Down)];
        var offline = host.Services.GetRequiredService<NetworkScannerPageVm>();
        nics.Nics = [TestNics.Ethernet() with { SupportsIPv4 = false, SupportsIPv6 = true }];
        var ipv6Only = host.Services.GetRequiredService<NetworkScannerPageVm>();

        Assert.Equal(RunCommandState.NoNetwork, offline.RunCommandState);
        Assert.Equal(RunCommandState.IPv6NotSupported, ipv6Only.RunCommandState);
        // Wait blocks until CanExecute produces its first value.
        Assert.False(offline.RunCommand.CanExecute.FirstAsync().Wait());
        Assert.False(ipv6Only.RunCommand.CanExecute.FirstAsync().Wait());
    }
}
