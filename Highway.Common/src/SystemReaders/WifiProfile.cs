namespace Highway.Common.SystemReaders;

/// <summary>
/// Encapsulates the Wifi structure, profile and SSID information.
/// </summary>
public record WifiProfile(string ProfileName, Ssid NetworkSSID);
