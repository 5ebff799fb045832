// Stand-in for the ManagedNativeWifi package, written for this project from its caller
// (WindowsWifiReader): only the members it uses. The package wraps Windows' WLAN API; this
// stand-in reports no Wi-Fi adapter, so every enumeration is empty.
namespace ManagedNativeWifi;

public static class NativeWifi
{
    public static IEnumerable<InterfaceConnectionInfo> EnumerateInterfaceConnections() => [];

    public static IEnumerable<ProfilePack> EnumerateProfiles() => [];

    public static IEnumerable<NetworkIdentifier> EnumerateAvailableNetworkSsids() => [];
}

public record InterfaceConnectionInfo(Guid Id, bool IsRadioOn, bool IsConnected, string ProfileName);

public record ProfilePack(string Name, ProfileDocument Document);

public record ProfileDocument(NetworkIdentifier Ssid);

/// <summary>
/// A network's SSID; ToString gives it as text.
/// </summary>
public class NetworkIdentifier(string ssid)
{
    public override string ToString() => ssid;
}
