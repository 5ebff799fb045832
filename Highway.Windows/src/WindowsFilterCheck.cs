/*
 * Supplies the Windows parts of the filter check: the system proxy address from the Internet
 * Settings registry key, and the state of the MapleLeaf proxy redirector, found through its
 * uninstall entry and a pipe exchange. Each key property opens a fresh handle that its reader
 * disposes through using. The ProxySettingsPerUser policy picks the hive: a DWORD 0 selects the
 * machine key, anything else or nothing selects the user key. The redirector check tests
 * installation, then version, then pipe contact, and returns at the first stage that fails.
 */
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Highway.Windows.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Highway.Windows;

public class WindowsFilterCheck : FilterCheckBase
{
    /// <summary>
    /// Injected client for the MapleLeaf server; CheckProxyRedirector starts and stops it within
    /// each call.
    /// </summary>
    private PipeClient                  _pipeClient;
    private const   string              InternetSettings      = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings";
    private const   string              MapleLeaf2Settings    = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\MapleLeaf";
    private const   string              MapleLeaf3Settings    = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\MapleLeaf";
    /// <summary>
    /// Each access opens a new handle, or gives null when the key does not exist.
    /// </summary>
    private static  RegistryKey?        CurrentUserKey        => Registry.CurrentUser.OpenSubKey(InternetSettings);
    private static  RegistryKey?        LocalMachineKey       => Registry.LocalMachine.OpenSubKey(InternetSettings);
    /// <summary>
    /// The WOW6432Node path is tried first; the other path is opened only when that one is absent.
    /// </summary>
    private static  RegistryKey?        MapleLeafSettings     => Registry.LocalMachine.OpenSubKey(MapleLeaf2Settings) ?? Registry.LocalMachine.OpenSubKey(MapleLeaf3Settings);
    private static  bool                SystemWideProxyEnforced
    {
        get
        {
            using RegistryKey? localMachineKey = LocalMachineKey;
            // Only a DWORD value counts, and 0 means proxy settings apply per machine rather than
            // per user.
            object? oEnforcedProxySettings = localMachineKey?.GetValue("ProxySettingsPerUser");
            if (oEnforcedProxySettings is int enforcedProxySettings)
            {
                return enforcedProxySettings == 0;
            }
            return false;
        }
    }
    
    public          WindowsFilterCheck(IPingClient pingClient, ITcpClient tcpClient, IHttpClient httpClient, PipeClient pipeClient, ILogger<LazyReaderBase<FilterStatus>> logger) : base(pingClient, tcpClient, httpClient, logger)
    {
        _pipeClient = pipeClient;
    }

    /// <summary>
    /// Gives the AutoConfigURL if set, else ProxyServer only when ProxyEnable is 1, else null; for
    /// example ProxyEnable 0 with a ProxyServer of "host:8080" gives null.
    /// </summary>
    private static  string?         GetProxyServer(RegistryKey baseKey)
    {
        // The key is opened for this call alone and closed when it returns.
        using RegistryKey openedKey = baseKey;
        string? autoConfigUrl = baseKey.GetValue("AutoConfigURL") as string;
        // A configured auto-config URL wins even when a manual proxy is also enabled.
        if (autoConfigUrl != null) return autoConfigUrl;

        object? oProxyEnable = baseKey.GetValue("ProxyEnable");
        if (oProxyEnable is int proxyEnable && proxyEnable == 1)
        {
            return baseKey.GetValue("ProxyServer") as string;
        }

        return null;
    }
    /// <summary>
    /// The null-forgiving operators assume the Internet Settings key exists under whichever hive is
    /// chosen.
    /// </summary>
    private static  string?         ProxyServer           => SystemWideProxyEnforced ? GetProxyServer(LocalMachineKey!) : GetProxyServer(CurrentUserKey!);
    private string?                 MapleLeafDisplayName  { get { using RegistryKey? key = MapleLeafSettings; return key?.GetValue("DisplayName") as string; } }
    /// <summary>
    /// Version.TryParse accepts "3.0.3" but gives null for text such as "3.0 beta".
    /// </summary>
    private Version?                MapleLeafVersion      { get { using RegistryKey? key = MapleLeafSettings; return key?.GetValue("DisplayVersion") is string displayVersion && Version.TryParse(displayVersion, out Version? version) ? version : null; } }
    private static readonly Version CurrentMlVersion      = Version.Parse("3.0.3");

    private static string MakeCanonical(string uri)
    {
        return uri.StartsWith("http") ? uri : $"https://{uri}";
    }

    /// <summary>
    /// ProxyServer is read twice here, and each read opens the registry again.
    /// </summary>
    protected override Uri?                       SystemProxyUrl  => string.IsNullOrEmpty(ProxyServer) ? null : new UriBuilder(MakeCanonical(ProxyServer)).Uri;
    protected override async Task<ProxyRedirectorCheckResult> CheckProxyRedirector()
    {
        using RegistryKey? mapleLeafSettings = MapleLeafSettings;
        if (mapleLeafSettings == null)
        {
            // Without an uninstall entry there is no display name or address to report.
            return new ProxyRedirectorCheckResult(ProxyRedirectorStatus.NotInstalled, null, null);
        }

        // A null version compares false, so a DisplayVersion that is missing or unparsable skips
        // the UpgradeAvailable result and goes on to the pipe check.
        if (MapleLeafVersion < CurrentMlVersion)
        {
            return new ProxyRedirectorCheckResult(ProxyRedirectorStatus.UpgradeAvailable, MapleLeafDisplayName, null);
        }

        PipeData mlData;
        try
        {
            // Both steps wait up to 4000, and a timeout surfaces as OperationCanceledException.
            // The client is stopped and disposed after each exchange; a later call starts it again.
            await _pipeClient.StartAsync(4000);
            mlData = await _pipeClient.SendMessageAsync(PipeMessage.HighwayRequest, new [] {PipeMessage.HighwayResponse}, 4000);
            await _pipeClient.StopAsync();
            await _pipeClient.DisposeAsync();
        }
        catch (OperationCanceledException)
        {
            Logger.LogWarning("Connection attempt to MapleLeaf server timed out.");
            // A reply that timed out leaves the client running; stopped, the next call can start it.
            await _pipeClient.StopAsync();
            return new ProxyRedirectorCheckResult(ProxyRedirectorStatus.NotRunning, MapleLeafDisplayName, null);
        }
        Uri uri = new ($"https://{mlData.Modifier1}:{mlData.Modifier2}");
        return new ProxyRedirectorCheckResult(ProxyRedirectorStatus.Ok, MapleLeafDisplayName, uri);
    }
}
