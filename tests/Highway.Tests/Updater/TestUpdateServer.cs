/*
 * Serves a loopback HTTP endpoint on localhost:8040 that answers the updater's requests until
 * disposed. The constructor starts the listener and a background loop that handles one request at
 * a time, choosing the answer by path alone. The loop records versions posted to /api/version,
 * answers /api/version/latest with the given status and body, streams the updater file and returns
 * 404 for anything else.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace Highway.Tests.Updater;

/// <summary> Records posted versions, answers the latest-version request as given and serves the updater file. </summary>
public sealed class TestUpdateServer : IDisposable
{
    private readonly HttpListener _listener = new();

    /// <summary>
    /// Appended to by the serving loop in the order the POST bodies arrive.
    /// </summary>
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
                // Without an updater file this path falls through to the 404 default.
                case "/api/updater" when updaterFile != null:
                    await response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(updaterFile));
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }

            // Closing the response sends it, with status 200 unless a case above set another.
            response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
