/*
 * Abstract base for Wi-Fi readers; it passes the logger and SystemWiFiState.Skipped to ReaderBase,
 * and subclasses supply the reading itself.
 */
using Highway.Common.NetworkState;
using Highway.Common.Utilities;
using Microsoft.Extensions.Logging;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Highway.Common.SystemReaders
{
    public abstract class WifiReader : ReaderBase<SystemWiFiState>
    {
        protected WifiReader(ILogger<WifiReader> logger) : base(logger, SystemWiFiState.Skipped)
        {
        }
    }
}
