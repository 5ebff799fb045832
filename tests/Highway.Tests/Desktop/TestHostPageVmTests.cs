/*
 * Exercises the remote host test page's view model from the desktop service setup. One test checks
 * whether its run command is enabled for a given host and port. The other checks what a run
 * reports as the fake ping and TCP services in DesktopServices are set to answer name lookups and
 * port connections. The same page is reused across runs, so each run replaces the previous
 * results.
 */
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Desktop.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Desktop;

public class TestHostPageVmTests
{
    /// <summary>
    /// A host given with a URL scheme, or port 0, leaves the command disabled; a bare host name
    /// with port 443 enables it.
    /// </summary>
    [Theory]
    [InlineData("example.com", 443, true)]
    [InlineData("http://example.com", 443, false)]
    [InlineData("example.com", 0, false)]
    public void RunIsEnabledOnlyForAValidHostAndPort(string host, double port, bool enabled)
    {
        using var app = new DesktopServices().Build();
        var page = app.Services.GetRequiredService<TestHostPageVm>();

        page.HostnameOrIpAddress = host;
        page.Port = port;

        // Blocks for the first value of the command's CanExecute observable, so enablement is read
        // right after the properties change.
        Assert.Equal(enabled, page.RunCommand.CanExecute.FirstAsync().Wait());
    }

    [Fact]
    public async Task RunReportsNameResolutionAndPortReachability()
    {
        var services = new DesktopServices();
        using var app = services.Build();
        var page = app.Services.GetRequiredService<TestHostPageVm>();
        // The fakes are set after the page is resolved, and the runs below see the new answers.
        services.Ping.Resolve = name => new DnsLookup.Success(new IPHostEntry { AddressList = [IPAddress.Parse("203.0.113.5")] });
        services.Tcp.Answer = (_, port) => port == 443 ? new SocketTest.Success() : new SocketTest.Failure(SocketError.ConnectionRefused, "refused");

        (page.HostnameOrIpAddress, page.Port) = ("example.com", 443);
        await page.RunCommand.Execute();
        Assert.Equal((TestItemStatus.Success, TestItemStatus.Success), (page.HostCheck!.Status, page.PortCheck!.Status));
        Assert.Equal(["example.com resolves to 203.0.113.5."], page.HostCheck.DetailItems);

        page.Port = 8080;
        await page.RunCommand.Execute();
        Assert.Equal((TestItemStatus.Success, TestItemStatus.Error), (page.HostCheck!.Status, page.PortCheck!.Status));

        services.Ping.Resolve = _ => new DnsLookup.SocketError(SocketError.HostNotFound, "No such host is known");
        await page.RunCommand.Execute();
        Assert.Equal(TestItemStatus.Error, page.HostCheck!.Status);
        // When the name does not resolve, no port check is made and PortCheck stays null.
        Assert.Null(page.PortCheck);

        // An address needs no name resolution.
        (page.HostnameOrIpAddress, page.Port) = ("203.0.113.5", 443);
        await page.RunCommand.Execute();
        Assert.Null(page.HostCheck);
        Assert.Equal(RunCommandState.Completed, page.RunCommandState);

        await page.SelectTestItemCommand.Execute(RemoteHostTestItem.Port);
        Assert.Same(page.PortCheck, page.SelectedTestItem.Result);
        // Selecting the already selected item again clears the selection, leaving no key.
        await page.SelectTestItemCommand.Execute(RemoteHostTestItem.Port);
        Assert.Null(page.SelectedTestItem.Key);
    }
}
