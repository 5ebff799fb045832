/*
 * Stores and reads download and install details as values under the program's uninstall key in
 * HKEY_LOCAL_MACHINE, opening and disposing the key on each call. Getters return null when the key
 * is missing or the value is not a string. Setters create the key if it is absent.
 */
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace Highway.Updater;

[SupportedOSPlatform("windows")]
public static class RegistryHelper
{
    private const string RegistryPath =
        @"Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Highway Network Scanner";

    public static string? GetDownloadedVersion() {
        using var key = Registry.LocalMachine.OpenSubKey(RegistryPath);
        return key?.GetValue("DownloadedVersion") as string;
    }

    public static void SetDownloadedVersion(string version) {
        using var key = Registry.LocalMachine.CreateSubKey(RegistryPath);
        key?.SetValue("DownloadedVersion", version);
    }

    public static string? GetInstallerPath() {
        using var key = Registry.LocalMachine.OpenSubKey(RegistryPath);
        return key?.GetValue("InstallerPath") as string;
    }

    public static void SetInstallerPath(string path) {
        using var key = Registry.LocalMachine.CreateSubKey(RegistryPath);
        key?.SetValue("InstallerPath", path);
    }

    /// <summary>
    /// Removes both download values together; passing false to DeleteValue means an absent value is
    /// skipped instead of throwing.
    /// </summary>
    public static void ClearDownloadInfo() {
        using var key = Registry.LocalMachine.CreateSubKey(RegistryPath);
        key?.DeleteValue("DownloadedVersion", false);
        key?.DeleteValue("InstallerPath", false);
    }

    /// <summary>
    /// SystemUUID and Arch have getters only, so this class never writes them.
    /// </summary>
    public static string? GetSystemUUID() {
        using var key = Registry.LocalMachine.OpenSubKey(RegistryPath);
        return key?.GetValue("SystemUUID") as string;
    }

    public static string? GetProgramArch() {
        using var key = Registry.LocalMachine.OpenSubKey(RegistryPath);
        return key?.GetValue("Arch") as string;
    }
}
