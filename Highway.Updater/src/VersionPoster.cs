/*
 * Posts the version named by the shared HttpClient's first User-Agent product to the update
 * server's api/version endpoint. Network failures and error statuses are logged as warnings, not
 * thrown.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace Highway.Updater;

public class VersionPoster
{
    private readonly ILogger<VersionPoster> _logger;

    public VersionPoster(ILogger<VersionPoster> logger) {
        _logger = logger;
    }

    /// <summary> Reports the running version, as sent in the client's User-Agent, to the update server. </summary>
    public async Task PostCurrentVersionAsync() {
        // First throws before the try if no User-Agent entry is set. A comment-only entry has a
        // null Product, so a null version is posted.
        var version = NetworkHelper.HttpClient.DefaultRequestHeaders.UserAgent.First().Product?.Version;

        try {
            using var response = await NetworkHelper.HttpClient.PostAsJsonAsync("api/version", new VersionMessage(version));
            if (!response.IsSuccessStatusCode)
                _logger.LogWarning("Posting version {version} returned {statusCode}.", version, response.StatusCode);
        } catch (HttpRequestException ex) {
            _logger.LogWarning(ex, "Posting version {version} failed.", version);
        }
    }
}
