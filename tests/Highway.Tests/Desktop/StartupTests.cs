/*
 * Starts the desktop program's services and main window on Avalonia's headless platform and checks
 * what first appears, then checks how optional navigation pages load. The window test stores its
 * host in a static field before starting the headless session. The session builds the app through
 * BuildAvaloniaApp, which reads that field, so the host must exist first. These tests change
 * process-wide state such as the temp folder, environment variables and ReactiveUI's main-thread
 * scheduler, so they run in the temp-folder collection.
 */
using Avalonia;
using Avalonia.Headless;
using Highway.Desktop.Extensions;
using Highway.Desktop.Extensions.Demo;
using Highway.Desktop.Pages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using ReactiveUI;

namespace Highway.Tests.Desktop;

[Collection(TempFolder.Collection)]
public class StartupTests
{
    /// <summary>
    /// Set only by the window test, before its headless session starts; BuildAvaloniaApp
    /// dereferences it and fails while it is null.
    /// </summary>
    private static IHost? _host;

    /// <summary>
    /// The program's own app builder, as its service setup registers it, on the headless platform.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => _host!.Services.GetRequiredService<AppBuilder>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [Fact]
    public async Task TheWindowOpensWithItsMenuTheUpdateResultAndEachPageWithItsViewModel()
    {
        using var temp = new TempFolder();
        using var host = _host = new DesktopServices().Build();
        // Saved because showing the window replaces ReactiveUI's main-thread scheduler with
        // Avalonia's for the whole process; the finally block puts it back even when an assertion
        // fails.
        var scheduler = RxApp.MainThreadScheduler;
        using var session = HeadlessUnitTestSession.StartNew(typeof(StartupTests));
        try
        {
            // Returning a value picks the overload that waits for the whole test on the UI thread.
            await session.Dispatch(async () =>
            {
                // What App does once Avalonia has started.
                var window = host.Services.GetRequiredService<MainWindow>();
                window.Show();
                var infoBar = window.AppInfoBar;
                // Polls up to 100 × 50 ms = 5 s for the startup update check to open the info bar;
                // with no test server running, it must show the unreachable message.
                for (var i = 0; i < 100 && !infoBar.IsOpen; i++)
                    await Task.Delay(50);

                Assert.Equal("Couldn't reach update server. Run a connection test for details.", infoBar.Message);
                Assert.IsType<HomePage>(window.NavFrame.Content);
                var vm = Assert.IsType<MainWindowVm>(window.DataContext);
                (string Text, Type Page, Type PageVm)[] menu =
                [
                    ("Connection test", typeof(ConnectionTestPage), typeof(ConnectionTestPageVm)),
                    ("Network scanner", typeof(NetworkScannerPage), typeof(NetworkScannerPageVm)),
                    ("Interface details", typeof(InterfaceDetailsPage), typeof(InterfaceDetailsPageVm)),
                    ("Remote host test", typeof(TestHostPage), typeof(TestHostPageVm)),
                ];
                // The four menu entries must appear in exactly this order with these page
                // controls. Settings is not a nav item, but the loop below also checks it through
                // the same page lookup.
                Assert.Equal(menu.Select(item => (item.Text, item.Page)), vm.NavItems.Select(item => (item.Text, item.PageControl)));
                foreach (var (_, pageType, pageVmType) in menu.Append(("Settings", typeof(SettingsPage), typeof(SettingsPageVm))))
                {
                    var page = vm.GetPageFromObject(pageType);
                    Assert.IsType(pageType, page);
                    Assert.IsType(pageVmType, page!.DataContext);
                }
                // The settings page's DataContext is the container's own SettingsPageVm instance,
                // not a separately built copy.
                Assert.Same(host.Services.GetRequiredService<SettingsPageVm>(), vm.GetPageFromObject(typeof(SettingsPage))!.DataContext);
                window.Close();
                return true;
            }, CancellationToken.None);
        }
        finally
        {
            // The window registered its own handlers and Avalonia's scheduler for the whole process.
            RxApp.MainThreadScheduler = scheduler;
            DesktopServices.RecordInteractions();
        }
    }

    [Fact]
    public async Task AnOptionalPageWhoseCheckFailsDoesNotStopTheOthersFromLoading()
    {
        // Completed by the second item's check, which shows that the second item was still asked
        // after the first one threw.
        var asked = new TaskCompletionSource<bool>();
        var services = new ServiceCollection()
            .AddSingleton<IOptionalNavItem>(new TestNavItem(() => throw new IOException("plugin failed")))
            .AddSingleton<IOptionalNavItem>(new TestNavItem(() => { asked.SetResult(true); return false; }))
            .BuildServiceProvider();
        DesktopServices.Errors.Clear();

        // Not awaited; the test waits on the completion source instead, for at most 10 s.
        new MainWindowVm(NullLogger<MainWindowVm>.Instance, services).LoadOptionalPagesAsync();

        Assert.True(await asked.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // The first item's IOException must be the only entry in the shared error list, which was
        // cleared just before.
        Assert.IsType<IOException>(Assert.Single(DesktopServices.Errors));
    }

    /// <summary>
    /// The availability check runs the supplied function before the task is built, so a throwing
    /// function throws from the call itself rather than returning a faulted task.
    /// </summary>
    private class TestNavItem(Func<bool> available) : IOptionalNavItem
    {
        public IconFontFamily IconFontFamily => IconFontFamily.FluentIcons;
        public string IconFontGlyph => "";
        public string Title => "Test";
        public Type PageControlType => typeof(HomePage);
        public Task<bool> CheckPageAvailabilityAsync() => Task.FromResult(available());
    }

    [Fact]
    public async Task TheSystemEnvironmentPageIsOfferedOnlyWhenItsVariableIsSet()
    {
        using var host = new DesktopServices().Build();
        // The program must register exactly one optional nav item, the system-environment one.
        var item = Assert.IsType<SysEnvNavItem>(Assert.Single(host.Services.GetServices<IOptionalNavItem>()));

        Environment.SetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT", null);
        var hidden = await item.CheckPageAvailabilityAsync();
        Environment.SetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT", "1");
        var shown = await item.CheckPageAvailabilityAsync();
        // Cleared again before the asserts, so a failing assert does not leave the variable set
        // for later tests.
        Environment.SetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT", null);

        Assert.False(hidden);
        Assert.True(shown);
        var page = host.Services.GetRequiredService<SysEnvPageVm>();
        var (user, system) = (page.UserVariables, page.SystemVariables);
        await page.RunCommand.Execute();
        Assert.Equal(RunCommandState.Completed, page.RunCommandState);
        // Off Windows .NET keeps no user or machine variables, so a run shows that it read them by
        // replacing both lists.
        Assert.NotSame(user, page.UserVariables);
        Assert.NotSame(system, page.SystemVariables);
    }
}
