/*
 * Extends a NIC connection with Wi-Fi details looked up from the device connectivity snapshot, and
 * falls back to the base NIC values when no Wi-Fi connection is found.
 */
using Highway.Common.SystemReaders;


#pragma warning disable CA2000 // Dispose objects before losing scope
namespace Highway.Common.NetworkState;

public record WifiNicConnection(
    DeviceConnectivity DeviceConnectivity,
    Nic Nic) : NicConnection(DeviceConnectivity, Nic)
{
    public WifiConnection? WiFiConnection => DeviceConnectivity.GetWiFiConnection(this);

    public bool? RadioOn => WiFiConnection?.RadioOn;

    public override string NetworkName => WiFiConnection?.ConnectedWiFiProfile?.NetworkSSID ?? base.NetworkName;

    /// <summary>
    /// When Wi-Fi data exists, a connected profile alone decides connectivity, overriding the base
    /// value.
    /// </summary>
    public override bool Connected =>
        WiFiConnection != null ? WiFiConnection.ConnectedWiFiProfile != null : base.Connected;
}
