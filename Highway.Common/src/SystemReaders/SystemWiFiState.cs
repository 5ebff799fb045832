using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

namespace Highway.Common.SystemReaders;

public record SystemWiFiState(
    ConnectionInfo[] InterfaceConnections,
    WifiProfile[] WiFiProfiles,
    Ssid[] OtherNetworks)
{
    /// <summary>
    /// Empty arrays keep every state enumerable without null checks.
    /// </summary>
    public record None_() : SystemWiFiState([], [], []);

    public record Skipped_() : SystemWiFiState([], [], []);

    public record AccessDenied_() : SystemWiFiState([], [], []);

    /// <summary>
    /// Each access returns a new instance, so recognise these states by type, not by reference.
    /// </summary>
    public static SystemWiFiState Skipped => new Skipped_();
    public static SystemWiFiState None => new None_();
    public static SystemWiFiState AccessDenied => new AccessDenied_();
}
