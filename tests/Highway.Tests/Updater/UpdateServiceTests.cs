using Highway.Tests.Desktop;
using Highway.Updater;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Updater;

/// <summary>
/// Update checks through UpdateService against a loopback server on port 8040. NetworkHelper is static,
/// so every test that uses it is in the one collection that does not run in parallel.
/// </summary>
[Collection(TempFolder.Collection)]
public class UpdateServiceTests : IDisposable
{
    private static readonly Version CurrentVersion = new(1, 0, 0);

    private readonly TempFolder _tempFolder = new();

    public void Dispose() => _tempFolder.Dispose();

    [Theory]
    [InlineData(200, """{"version":"1.0.0"}""", typeof(UpdateCheckResult.NoUpdate))]
    [InlineData(200, "<html>1.2.3</html>", typeof(UpdateCheckResult.MalformedResponse))]
    public async Task LatestVersionAnswerDecidesResult(int status, string body, Type expected) {
        using var server = new TestUpdateServer(status, body, null);

        var result = await CheckForUpdatesAsync();

        Assert.IsType(expected, result);
        Assert.Equal(["1.0.0"], server.PostedVersions);
    }

    private static async Task<UpdateCheckResult> CheckForUpdatesAsync() {
        // UpdateService as the desktop program registers it, pointed at this machine by its setting.
        using var host = new DesktopServices().Build();
        return await host.Services.GetRequiredService<UpdateService>().InitializeAndCheckForUpdatesAsync(CurrentVersion);
    }
}
