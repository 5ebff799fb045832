using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Highway.Updater;

// Update server protocol, relative to NetworkHelper.HttpClient's base address:
//   POST /api/version         body {"version":"1.2.3"}: the running version, recorded by the server
//   GET  /api/version/latest  answers {"version":"1.2.3"}: the newest version on offer
//   GET  /api/updater         answers the updater executable's bytes
public class UpdateChecker
{
    private readonly ILogger<UpdateChecker> _logger;

    public UpdateChecker(ILogger<UpdateChecker> logger) {
        _logger = logger;
    }

    public async Task<UpdateCheckResult> CheckForUpdateAsync(Version currentVersion) {
        HttpResponseMessage response;
        try {
            response = await NetworkHelper.HttpClient.GetAsync("api/version/latest");
        } catch (HttpRequestException ex) {
            _logger.LogWarning(ex, "Update server is unreachable.");
            return new UpdateCheckResult.ServerUnreachable();
        }

        using (response) {
            if (!response.IsSuccessStatusCode) {
                _logger.LogWarning("Update server returned {statusCode}.", response.StatusCode);
                return new UpdateCheckResult.NonSuccessStatusCode();
            }

            var body = await response.Content.ReadAsStringAsync();
            var serverVersion = ParseVersion(body);
            if (serverVersion == null) {
                _logger.LogWarning("Update server returned a malformed version: {body}", body);
                return new UpdateCheckResult.MalformedResponse();
            }

            _logger.LogDebug("Server version {serverVersion}, current version {currentVersion}", serverVersion, currentVersion);

            if (serverVersion <= currentVersion)
                return new UpdateCheckResult.NoUpdate();

            return new UpdateCheckResult.UpdateAvailable(serverVersion);
        }
    }

    /// <summary> Reads the version from a <c>{"version":"1.2.3"}</c> body, or null if it has none. </summary>
    private static Version? ParseVersion(string body) {
        try {
            var message = JsonSerializer.Deserialize<VersionMessage>(body, JsonSerializerOptions.Web);
            return Version.TryParse(message?.Version, out var version) ? version : null;
        } catch (JsonException) {
            return null;
        }
    }
}
