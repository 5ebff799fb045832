using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using Highway.Updater;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Updater;

/// <summary>
/// Update checks through UpdateService against a loopback server on port 8040. NetworkHelper is static,
/// so all tests that use it stay in this class and do not run in parallel.
/// </summary>
public class UpdateServiceTests : IDisposable
{
    private static readonly Version CurrentVersion = new(1, 0, 0);

    private readonly string? _savedTmpDir = Environment.GetEnvironmentVariable("TMPDIR");
    private readonly string _tmpDir = Directory.CreateTempSubdirectory("highway-updater-tests-").FullName;

    public UpdateServiceTests() {
        // Path.GetTempPath() reads TMPDIR on each call, so the download cache lands in _tmpDir.
        Environment.SetEnvironmentVariable("TMPDIR", _tmpDir);
    }

    public void Dispose() {
        Environment.SetEnvironmentVariable("TMPDIR", _savedTmpDir);
        Directory.Delete(_tmpDir, true);
    }

    [Theory]
    [InlineData(200, """{"version":"1.0.0"}""", typeof(UpdateCheckResult.NoUpdate))]
    [InlineData(200, "<html>1.2.3</html>", typeof(UpdateCheckResult.MalformedResponse))]
    [InlineData(500, "", typeof(UpdateCheckResult.NonSuccessStatusCode))]
    public async Task LatestVersionAnswerDecidesResult(int status, string body, Type expected) {
        using var server = new TestUpdateServer(status, body, null);

        var result = await CheckForUpdatesAsync();

        Assert.IsType(expected, result);
        Assert.Equal(["1.0.0"], server.PostedVersions);
    }

    [Fact]
    public async Task NewerVersionIsDownloadedIntoCache() {
        var file = typeof(FactAttribute).Assembly.Location;
        var version = Version.Parse(FileVersionInfo.GetVersionInfo(file).FileVersion!);
        using var server = new TestUpdateServer(200, $$"""{"version":"{{version}}"}""", file);

        var result = await CheckForUpdatesAsync();

        Assert.Equal(new UpdateCheckResult.UpdateReady(version), result);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(DownloadCacheHelper.UpdaterPath));
        Assert.Equal(version, DownloadCacheHelper.GetNewestUpdater()?.Version);
    }

    [Fact]
    public async Task NoServerListeningIsUnreachable() {
        Assert.IsType<UpdateCheckResult.ServerUnreachable>(await CheckForUpdatesAsync());
    }

    private static async Task<UpdateCheckResult> CheckForUpdatesAsync() {
        using var services = new ServiceCollection()
            .AddLogging()
            .AddTransient<IUpdaterSettings, TestSettings>()
            .AddTransient<VersionPoster>()
            .AddTransient<UpdateChecker>()
            .AddTransient<DownloadManager>()
            .AddSingleton<UpdateService>()
            .BuildServiceProvider();

        return await services.GetRequiredService<UpdateService>().InitializeAndCheckForUpdatesAsync(CurrentVersion);
    }

    private class TestSettings : IUpdaterSettings
    {
        public Uri BaseUrl => new("http://localhost");
    }

    /// <summary> Records posted versions, answers the latest-version request as given and serves the updater file. </summary>
    private sealed class TestUpdateServer : IDisposable
    {
        private readonly HttpListener _listener = new();

        public List<string?> PostedVersions { get; } = [];

        public TestUpdateServer(int latestStatus, string latestBody, string? updaterFile) {
            _listener.Prefixes.Add("http://localhost:8040/");
            _listener.Start();
            _ = ServeAsync(latestStatus, latestBody, updaterFile);
        }

        private async Task ServeAsync(int latestStatus, string latestBody, string? updaterFile) {
            while (_listener.IsListening) {
                var context = await _listener.GetContextAsync();
                var response = context.Response;

                switch (context.Request.Url!.AbsolutePath) {
                    case "/api/version":
                        var posted = await JsonSerializer.DeserializeAsync<JsonElement>(context.Request.InputStream);
                        PostedVersions.Add(posted.GetProperty("version").GetString());
                        break;
                    case "/api/version/latest":
                        response.StatusCode = latestStatus;
                        await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(latestBody));
                        break;
                    case "/api/updater" when updaterFile != null:
                        await response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(updaterFile));
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }

                response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
