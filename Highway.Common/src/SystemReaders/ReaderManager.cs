/*
 * Loads the network-interface reader and, only when asked, the Wi-Fi reader, returning whether
 * every attempted load succeeded.
 */
using Microsoft.Extensions.Logging;

namespace Highway.Common.SystemReaders;

public class ReaderManager
{
    private readonly NicsReader _nicsReader;
    private readonly WifiReader _wifiReader;
    private readonly ILogger<ReaderManager> _logger;

    public ReaderManager(NicsReader nicsReader, WifiReader wifiReader, ILogger<ReaderManager> logger)
    {
        _nicsReader = nicsReader;
        _wifiReader = wifiReader;
        _logger = logger;
    }

    public bool LoadReaders(bool readWifi = false)
    {
        _logger.LogDebug("Begin loading system hardware readers");
        var status = _nicsReader.Load();
        if (!readWifi)
        {
            _logger.LogInformation("Interfaces reader loaded OK: {status} Skipping WiFi reader.", status);
            return status;
        }

        // The non-short-circuiting &= still runs the Wi-Fi load after a failed interface load; the
        // result is true only if both succeeded.
        status &= _wifiReader.Load();
        _logger.LogInformation("Hardware readers loaded OK: {status}", status);
        return status;
    }

    /// <summary>
    /// Reloads both readers the same way as the first load.
    /// </summary>
    public bool Refresh(bool readWifi = false) => LoadReaders(readWifi);
}
