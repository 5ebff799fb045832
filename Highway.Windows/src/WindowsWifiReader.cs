/*
 * Reads the system Wi-Fi state in two stages: it first checks that the wlansvc service exists and
 * is running, then enumerates interface connections, saved profiles and visible SSIDs through
 * ManagedNativeWifi and maps each into the common records. A missing or stopped service, or an
 * InvalidOperationException while listing services, gives SystemWiFiState.None. A location-access
 * denial during enumeration gives AccessDenied.
 */
using System.ServiceProcess;
using Highway.Common.SystemReaders;
using ManagedNativeWifi;
using Microsoft.Extensions.Logging;

namespace Highway.Windows;

public class WindowsWifiReader : WifiReader
{
    /// <summary>
    /// The same logger handed to the base, kept typed for the mapping methods.
    /// </summary>
    private ILogger<WindowsWifiReader> typedLogger;

    public WindowsWifiReader(ILogger<WindowsWifiReader> logger) : base(logger)
    {
        typedLogger = logger;
    }

    protected override SystemWiFiState Read()
    {
        // Starts empty so the finally loop has nothing to dispose when GetServices throws.
        ServiceController[] services = [];
        try
        {
            services = ServiceController.GetServices();
            // The case-insensitive match accepts "WLANSVC" or "WlanSvc" alike.
            ServiceController? wlanSvc = services.FirstOrDefault(x => x.ServiceName.Equals("wlansvc", StringComparison.CurrentCultureIgnoreCase));
            if (wlanSvc == null)
            {
                Logger.LogInformation("This device does not support WiFi. Windows service WLANSVC not found.");
                return SystemWiFiState.None;
            }

            if (wlanSvc.Status != ServiceControllerStatus.Running)
            {
                Logger.LogInformation("This device does not support WiFi. Windows service WLANSVC not running.");
                return SystemWiFiState.None;
            }
        }
        catch (InvalidOperationException e)
        {
            Logger.LogError(e, "Unknown error during attempt to read system WiFi state");
            return SystemWiFiState.None;
        }
        finally
        {
            // Each service controller holds a native handle.
            foreach (ServiceController service in services) service.Dispose();
        }

        // Only the location-access denial is caught here; any other exception from enumeration
        // reaches the caller.
        try
        {
            var interfaces = NativeWifi.EnumerateInterfaceConnections().Select(MapInfo).ToArray();
            var profiles = NativeWifi.EnumerateProfiles().Select(MapProfile).ToArray();
            var networks = NativeWifi.EnumerateAvailableNetworkSsids().Select(MapSsid).ToArray();

            return new SystemWiFiState(InterfaceConnections: interfaces, WiFiProfiles: profiles, OtherNetworks: networks);
        }
        catch (UnauthorizedAccessException e) when (IsLocationApiAccessException(e))
        {
            Logger.LogError("This device supports WiFi but access to the Location APIs is denied.");
            return SystemWiFiState.AccessDenied;
        }
    }
    
    private ConnectionInfo MapInfo(InterfaceConnectionInfo info)
    {
        typedLogger.LogDebug("Interface connection: Id: {id} Radio On: {radioOn} Connected: {connected} Profile Name: {profileName}", info.Id, info.IsRadioOn, info.IsConnected, info.ProfileName);
        return new ConnectionInfo(InterfaceId: ToWinUuid(info.Id), RadioOn: info.IsRadioOn, Connected: info.IsConnected, ConnectedProfileName: info.ProfileName);
    }

    private static string ToWinUuid(Guid id)
    {
        // Wraps the GUID in braces and upper-cases it, so a1b2… becomes "{A1B2…}".
        return $"{{{id}}}".ToUpper();
    }

    private WifiProfile MapProfile(ProfilePack pp)
    {
        typedLogger.LogDebug("Wi-Fi profile: Name: {name} SSID: {ssid}", pp.Name, pp.Document.Ssid);
        // The profile's SSID goes through MapSsid, so it is logged a second time at debug level.
        return new WifiProfile(ProfileName: pp.Name, NetworkSSID: MapSsid(pp.Document.Ssid));
    }

    private Ssid MapSsid(NetworkIdentifier netId)
    {
        typedLogger.LogDebug("Network identifier (SSID): {ssid}", netId);
        return new Ssid(netId.ToString());
    }

    private static bool IsLocationApiAccessException(UnauthorizedAccessException accessException)
    {
        // The low byte of the HResult must be 5 and the throwing method must be named CheckResult;
        // for example 0x80070005 masked with 0xFF gives 5.
        return (accessException.HResult & 0xFF) == 5 && accessException.TargetSite?.Name == "CheckResult";
    }
}
