/*
 * Starts an installer file, asking the shell to run it elevated, and lets callers check beforehand
 * that the file is present.
 */
using System.Diagnostics;
using System.Runtime.Versioning;

namespace Highway.Updater;

[SupportedOSPlatform("windows")]
public class InstallationHandler
{
    private readonly string _installerPath;

    public InstallationHandler(string installerPath) {
        _installerPath = installerPath;
    }

    public void RunInstaller(bool relaunchAfterInstall) {
        if (!File.Exists(_installerPath))
            throw new FileNotFoundException("Installer not found.");

        // Verb "runas" needs UseShellExecute set to true to request elevation;
        // relaunchAfterInstall false passes /AUTO_LAUNCH="NO", true passes no arguments.
        var processInfo = new ProcessStartInfo {
            FileName = _installerPath,
            UseShellExecute = true,
            Verb = "runas", Arguments = relaunchAfterInstall ? "" : "/AUTO_LAUNCH=\"NO\"",
        };

        // Returns once the process starts, without waiting for the installer to finish.
        Process.Start(processInfo);
    }

    public bool IsInstallerReady => File.Exists(_installerPath);
}
