using System.Diagnostics.CodeAnalysis;


namespace Highway.Common.SystemReaders;

/// <summary>
/// Type alias for the <see cref="String"/> value returned by <see cref="WifiProfile.ToString"/> and <see cref="WifiProfile.NetworkSSID"/>.
/// </summary>
public record Ssid(string WiFiSsid) {
    /// <summary>
    /// Returns the value of <see cref="WiFiSsid"/> as a <see cref="string"/>.
    /// </summary>
    public static implicit operator string(Ssid ssid) =>
        ssid.ToString();

    /// <summary>
    /// Generates a <see cref="string"/> value from the
    /// <see cref="WiFiSsid"/> property.
    /// </summary>
    public override string ToString() => WiFiSsid;
}
