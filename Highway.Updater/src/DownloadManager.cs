/*
 * Streams the updater executable from the update server into a temporary cache path, then moves it
 * onto the cached updater path. Any failure is logged and reported as null rather than thrown.
 */
using Microsoft.Extensions.Logging;

namespace Highway.Updater;

public class DownloadManager
{
    private readonly ILogger<DownloadManager> _logger;

    public DownloadManager(ILogger<DownloadManager> logger) {
        _logger = logger;
    }

    /// <summary> Downloads the offered updater into the cache. Returns the cached update, or null if the download failed. </summary>
    public async Task<Update?> DownloadUpdateAsync(UpdateCheckResult.UpdateAvailable updateAvailable) {
        var tempPath = DownloadCacheHelper.GetUpdaterTempPath();

        try {
            // ResponseHeadersRead returns once the headers arrive, so the body is copied straight
            // into the file instead of being buffered in memory first.
            using (var response = await NetworkHelper.HttpClient.GetAsync("api/updater", HttpCompletionOption.ResponseHeadersRead)) {
                response.EnsureSuccessStatusCode();

                await using var file = DownloadCacheHelper.SaveDownload(tempPath);
                await response.Content.CopyToAsync(file);
            }

            // The move runs only after the file stream has been disposed. Overwriting replaces an
            // older cached updater, and a failed download never reaches this line, so UpdaterPath
            // keeps its old file.
            File.Move(tempPath, DownloadCacheHelper.UpdaterPath, true);
        } catch (Exception ex) {
            _logger.LogError(ex, "Downloading update {version} failed.", updateAvailable.NewServerVersion);
            return null;
        }

        return new Update(DownloadCacheHelper.UpdaterPath, updateAvailable.NewServerVersion);
    }
}
