/*
 * Holds a snapshot of Wi-Fi state: connections keyed by string, the connected and nearby known
 * profiles and SSIDs, and other SSIDs.
 */
using Highway.Common.SystemReaders;

namespace Highway.Common.NetworkState;

public record WifiConnectivity(
    Dictionary<string, WifiConnection> WifiConnections,
    WifiProfile[] ConnectedWifiProfiles,
    WifiProfile[] NearbyKnownWifiProfiles,
    Ssid[] ConnectedSsids,
    Ssid[] NearbyKnownSsids,
    Ssid[] OtherSsids)
{
}

/// <summary>
/// A null profile means this interface is not connected.
/// </summary>
public record WifiConnection(
    string InterfaceId,
    bool RadioOn,
    WifiProfile? ConnectedWiFiProfile);
