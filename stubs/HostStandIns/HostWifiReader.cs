// Stands in for WindowsWifiReader on a machine that is not Windows: it reports no Wi-Fi, as
// WindowsWifiReader does when the WLAN service is absent.
using Highway.Common.SystemReaders;
using Microsoft.Extensions.Logging;

namespace Highway.HostStandIns;

public class HostWifiReader(ILogger<HostWifiReader> logger) : WifiReader(logger)
{
    protected override SystemWiFiState Read() => SystemWiFiState.None;
}
