using Highway.Common.SystemReaders;
using Highway.Desktop.Extensions;
using Highway.Desktop.Extensions.Demo;
using Highway.Desktop.Pages;
using Highway.HostStandIns;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Highway.Tests.Desktop;

public class StartupTests
{
    [Fact]
    public void ProgramRegistersTheWindowEveryPageAndTheHostStandIns()
    {
        var builder = Host.CreateApplicationBuilder();
        Highway.Desktop.Program.ConfigureAppServices(builder);
        var services = builder.Services;

        // The navigation frame builds pages from the container, so each one must be registered.
        Assert.All(new[] { typeof(MainWindow), typeof(HomePage), typeof(ConnectionTestPage), typeof(NetworkScannerPage),
                typeof(InterfaceDetailsPage), typeof(TestHostPage), typeof(SettingsPage), typeof(SysEnvPage) },
            page => Assert.Contains(services, d => d.ServiceType == page));
        // Off Windows the OS-specific slots get the host stand-ins.
        Assert.Equal(typeof(HostNicsReader), services.Last(d => d.ServiceType == typeof(NicsReader)).ImplementationType);
        Assert.Equal(typeof(HostWifiReader), services.Last(d => d.ServiceType == typeof(WifiReader)).ImplementationType);
        Assert.Equal(typeof(FilterCheckBase), services.Last(d => d.ServiceType == typeof(IFilterCheck)).ImplementationType);

        using var host = builder.Build();
        Assert.NotNull(host.Services.GetRequiredService<MainWindowVm>());
        Assert.Same(host.Services.GetRequiredService<SettingsPageVm>(), host.Services.GetRequiredService<SettingsPageVm>());
    }

    [Fact]
    public async Task TheSystemEnvironmentPageIsOfferedOnlyWhenItsVariableIsSet()
    {
        using var host = new DesktopServices().Build();
        var item = Assert.IsType<SysEnvNavItem>(Assert.Single(host.Services.GetServices<IOptionalNavItem>()));

        Environment.SetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT", null);
        var hidden = await item.CheckPageAvailabilityAsync();
        Environment.SetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT", "1");
        var shown = await item.CheckPageAvailabilityAsync();
        Environment.SetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT", null);

        Assert.False(hidden);
        Assert.True(shown);
        var page = host.Services.GetRequiredService<SysEnvPageVm>();
        await page.RunCommand.Execute();
        Assert.Equal(RunCommandState.Completed, page.RunCommandState);
        Assert.Equal(Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User).Count, page.UserVariables.Count);
    }
}
