using System.Diagnostics;

namespace Highway.Updater;

public class DownloadCacheHelper
{
    /// <summary> Path to the cached update files, relative to the system's temporary folder. </summary>
    private static string CachePath => Path.Combine(Path.GetTempPath(), "Highway Network Scanner/updater");

    public static string UpdaterPath => Path.Combine(CachePath, "highway_updater.exe");

    /// <summary> Creates a temporary file path for downloading the updater </summary>
    public static string GetUpdaterTempPath() => Path.Combine(CachePath, $"highway_updater_{Guid.NewGuid()}.tmp");

    /// <summary> Ensures the cache folder exists and opens the given file for writing. Returns the opened stream. </summary>
    public static FileStream SaveDownload(string targetDirectory) {
        Directory.CreateDirectory(CachePath);
        return File.OpenWrite(targetDirectory);
    }

    /// <summary> Gets the cached updater executable with the highest file version, or null if none is cached. </summary>
    public static Update? GetNewestUpdater() {
        var directory = new DirectoryInfo(CachePath);

        if (!directory.Exists) return null;

        return directory
            .GetFiles("highway*.exe")
            .Select(x => x.FullName)
            .Select(x => (update: x, version: GetVersion(x)))
            .Where(x => x.version != null)
            .OrderByDescending(x => x.version)
            .Select(x => new Update(x.update, x.version!))
            .FirstOrDefault();
    }

    /// <summary> The file's version, or null if it has none that parses; such a file is passed over. </summary>
    private static Version? GetVersion(string filePath) {
        var fileVersion = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
        return Version.TryParse(fileVersion, out var version) ? version : null;
    }
}
