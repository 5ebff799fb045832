namespace Highway.Updater;

/// <summary> Outcome of an update check. </summary>
public abstract record UpdateCheckResult
{
    public record NoUpdate : UpdateCheckResult;

    /// <summary> The server offers a newer version that has not been downloaded yet. </summary>
    public record UpdateAvailable(Version NewServerVersion) : UpdateCheckResult;

    /// <summary> A newer version is in the download cache, ready to install. </summary>
    public record UpdateReady(Version NewVersion) : UpdateCheckResult;

    public record ServerUnreachable : UpdateCheckResult;

    public record NonSuccessStatusCode : UpdateCheckResult;

    public record MalformedResponse : UpdateCheckResult;

    public record DownloadFailed : UpdateCheckResult;
}
