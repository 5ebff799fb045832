/*
 * Runs the settings page's update check twice on one view model from the desktop service setup.
 * The first run has no update server listening and must end as Failed with one info-bar message.
 * The second run is against a loopback test server that answers version 99.0.0 and serves a known
 * file as the updater. It must end as UpdateAvailable, show the install prompt and leave the
 * served bytes at the updater path.
 */
using Highway.Desktop.Pages;
using Highway.Tests.Updater;
using Highway.Updater;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Desktop;

[Collection(TempFolder.Collection)]
public class SettingsPageVmTests
{
    [Fact]
    public async Task CheckForUpdatesFindsDownloadsAndOffersAnUpdateOrSaysTheServerIsUnreachable()
    {
        using var temp = new TempFolder();
        using var host = new DesktopServices().Build();
        var settings = host.Services.GetRequiredService<SettingsPageVm>();

        // Only this page raises info-bar messages, and this collection runs one test at a time.
        DesktopServices.InfoBarMessages.Clear();
        await settings.CheckUpdateCommand.Execute();
        Assert.Equal(UpdateCheckStatus.Failed, settings.CheckStatus);
        Assert.Equal("Couldn't reach update server. Run a connection test for details.", settings.UpdateStatusMessage);
        Assert.Equal(settings.UpdateStatusMessage, Assert.Single(DesktopServices.InfoBarMessages).Message);

        // The xUnit assembly's file is the updater payload, so the last assertion can compare its
        // bytes with the downloaded copy.
        var file = typeof(FactAttribute).Assembly.Location;
        DesktopServices.InfoBarMessages.Clear();
        using (new TestUpdateServer(200, """{"version":"99.0.0"}""", file))
        {
            await settings.CheckUpdateCommand.Execute();
        }
        Assert.Equal(UpdateCheckStatus.UpdateAvailable, settings.CheckStatus);
        Assert.Equal("Version 99.0.0 is ready to be installed.", settings.UpdateStatusMessage);
        Assert.Equal("Install updates", settings.CheckUpdateButtonText);
        Assert.Equal("Would you like to install version 99.0.0?", Assert.Single(DesktopServices.InfoBarMessages).Message);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(DownloadCacheHelper.UpdaterPath));
    }
}
