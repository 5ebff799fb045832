using Highway.Common.SystemReaders;

namespace Highway.Common.NetworkState;

/// <summary>
/// The local networks the device is on, and the ways it could get on one when it is on none.
/// </summary>
public record LanStatus(LanStatus.Connected[] Connections, LanStatus.Available[] AvailableConnections)
{
    public record Connected(string NetworkName, string Description);

    public record ConnectedWifi(string NetworkName, string Description, string? Ssid) : Connected(NetworkName, Description);

    public record Available(NicType Type);

    public record WifiAccessDenied() : Available(NicType.Wifi);

    public record WifiOff() : Available(NicType.Wifi);

    public record WifiAvailable(WifiProfile[] Profiles) : Available(NicType.Wifi);

    public bool IsConnected => Connections.Length > 0;

    /// <summary>
    /// The first connected network, which is the one the internet check goes through; null when
    /// offline.
    /// </summary>
    public string? ConnectedNetworkName => Connections.FirstOrDefault()?.NetworkName;

    public TestResult Details => IsConnected
        ? TestResult.Success(Connections.Select(c => $"Connected to {c.NetworkName} ({c.Description}).").ToArray())
        : TestResult.Error(["Your device isn't connected to a network."],
            AvailableConnections.Select(Resolution).DefaultIfEmpty("Connect to a network.").Distinct().ToArray());

    private static string Resolution(Available available) => available switch
    {
        WifiAccessDenied => "Allow this app to use location services, which Windows needs to read Wi-Fi networks.",
        WifiOff => "Turn on Wi-Fi.",
        WifiAvailable { Profiles: var profiles } =>
            $"Connect to a known Wi-Fi network nearby: {string.Join(", ", profiles.Select(p => (string)p.NetworkSSID))}.",
        { Type: NicType.Wifi } => "Connect to a Wi-Fi network.",
        { Type: NicType.Ethernet } => "Plug in a network cable.",
        { Type: var type } => $"Connect your {type} adapter to a network.",
    };
}
