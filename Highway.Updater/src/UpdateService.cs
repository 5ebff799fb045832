using Microsoft.Extensions.Logging;

namespace Highway.Updater;

/// <summary>
/// Service responsible for checking, downloading, and installing application updates
/// </summary>
public class UpdateService
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger<UpdateService> _logger;
    private readonly string _baseUrl;
    private readonly VersionPoster _versionPoster;
    private readonly UpdateChecker _updateChecker;
    private readonly DownloadManager _downloadManager;

    private InstallationHandler? _installationHandler;
    private Update? _pendingUpdate;

    /// <summary>
    /// Initializes a new instance of the UpdateService
    /// </summary>
    /// <param name="loggerFactory">Factory for creating loggers</param>
    /// <param name="logger">Logger for this service</param>
    /// <param name="settings">Updater settings</param>
    /// <param name="versionPoster">Service for reporting versions to update server</param>
    /// <param name="updateChecker">Service for checking for updates</param>
    /// <param name="downloadManager">Service for downloading updates</param>
    public UpdateService(
        ILoggerFactory loggerFactory,
        ILogger<UpdateService> logger,
        IUpdaterSettings settings,
        VersionPoster versionPoster,
        UpdateChecker updateChecker,
        DownloadManager downloadManager)
    {
        _loggerFactory = loggerFactory;
        _logger = logger;

        _baseUrl = settings.BaseUrl.ToString().TrimEnd('/');

        _versionPoster = versionPoster;
        _updateChecker = updateChecker;
        _downloadManager = downloadManager;
    }

    /// <summary>
    /// Initializes the service and checks for updates
    /// </summary>
    /// <param name="currentVersion">Current application version</param>
    /// <returns>Result of the update check operation</returns>
    public async Task<UpdateCheckResult> InitializeAndCheckForUpdatesAsync(Version currentVersion)
    {
        // Check if update server is reachable
        bool isReachable = await NetworkHelper.DetectOpenPortAsync(_baseUrl, currentVersion, _loggerFactory);
        if (!isReachable)
        {
            _logger.LogWarning("Cannot find any open ports.");
            return new UpdateCheckResult.ServerUnreachable();
        }

        // Report current version to update server
        await _versionPoster.PostCurrentVersionAsync();

        // Check for cached updates
        var cachedUpdate = DownloadCacheHelper.GetNewestUpdater();
        // A cached update is reused only when it is strictly newer than the running version; an
        // equal or older one falls through to a fresh server check.
        if (cachedUpdate != null && cachedUpdate.Version > currentVersion)
        {
            _logger.LogInformation("Update already downloaded.");
            _pendingUpdate = cachedUpdate;
            return new UpdateCheckResult.UpdateReady(cachedUpdate.Version);
        }

        // Check for available updates
        var updateCheckResult = await _updateChecker.CheckForUpdateAsync(currentVersion);

        if (updateCheckResult is UpdateCheckResult.NoUpdate)
        {
            _logger.LogInformation("No update available.");
            return updateCheckResult;
        }

        // Any result other than NoUpdate or UpdateAvailable, such as a server error, is passed
        // back to the caller unchanged.
        if (updateCheckResult is not UpdateCheckResult.UpdateAvailable updateAvailable)
        {
            _logger.LogWarning("Update server is not reachable or returned an unexpected response.");
            return updateCheckResult;
        }

        // Download the update
        _pendingUpdate = await _downloadManager.DownloadUpdateAsync(updateAvailable);

        // A null download leaves _pendingUpdate null, so IsUpdateAvailable will build its handler
        // with an empty path.
        if (_pendingUpdate == null)
        {
            _logger.LogWarning("Download failed.");
            return new UpdateCheckResult.DownloadFailed();
        }

        _logger.LogInformation("Update downloaded successfully.");
        return new UpdateCheckResult.UpdateReady(updateAvailable.NewServerVersion);
    }

    /// <summary>
    /// Checks if an update is available to install
    /// </summary>
    /// <returns>True if an update is available, false otherwise</returns>
    public bool IsUpdateAvailable()
    {
        // Each call replaces _installationHandler, and InstallUpdate acts on whichever handler was
        // built last.
        string installerPath = _pendingUpdate?.Path ?? "";
        _installationHandler = new InstallationHandler(installerPath);
        return _installationHandler.IsInstallerReady;
    }

    /// <summary>
    /// Installs a pending update and optionally relaunches the application
    /// </summary>
    /// <param name="relaunchAfterInstall">Whether to relaunch the application after installation</param>
    public void InstallUpdate(bool relaunchAfterInstall = true)
    {
        // This check only stops the install when a handler exists and reports not ready. If
        // IsUpdateAvailable was never called, the handler is null and the null-conditional call
        // below does nothing.
        if (_installationHandler?.IsInstallerReady == false)
        {
            _logger.LogWarning("Installer is not ready.");
            return;
        }

        _logger.LogInformation("Installing update {version} ...", _pendingUpdate?.Version);
        _installationHandler?.RunInstaller(relaunchAfterInstall);
    }
}
