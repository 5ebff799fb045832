/*
 * Builds a picture of the device's network connectivity from interface and Wi-Fi reader state plus
 * several remote checks. Each read of AllNics re-runs a projection over the reader state, wrapping
 * Wi-Fi adapters in a Wi-Fi-specific connection type, and every other interface property is built
 * on it. CheckBasicConnectivity works out the LAN status, then runs the gateway WAN, SMTP and
 * filter checks in turn. It stops early when no LAN is connected. Progress events from those four
 * checks are re-raised through one event, subscribed in the constructor and detached in Dispose.
 */
using System.Net.NetworkInformation;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.Logging;

namespace Highway.Common.NetworkState;

public class DeviceConnectivity : IDisposable
{
    private readonly NicsReader _nicsReader;
    private readonly WifiReader _wifiReader;
    private readonly NetworkScanner _networkScanner;
    private readonly WanCheck _wanCheck;
    private readonly SmtpProtocolCheck _smtpProtocolCheck;
    private readonly IFilterCheck _filterCheck;
    private readonly ReaderManager _readerManager;
    private readonly ILogger<DeviceConnectivity> _logger;

    public DeviceConnectivity(NicsReader nicsReader,
        WifiReader wifiReader,
        NetworkScanner networkScanner,
        WanCheck wanCheck,
        SmtpProtocolCheck smtpProtocolCheck,
        IFilterCheck filterCheck,
        ReaderManager readerManager,
        ILogger<DeviceConnectivity> logger)
    {
        _nicsReader = nicsReader;
        _wifiReader = wifiReader;
        _networkScanner = networkScanner;
        _wanCheck = wanCheck;
        _smtpProtocolCheck = smtpProtocolCheck;
        _filterCheck = filterCheck;
        _readerManager = readerManager;
        _logger = logger;

        // Dispose removes exactly these four subscriptions, so the two lists must be kept in step.
        _networkScanner.TaskStatusChanged += OnTaskStatusChanged;
        _wanCheck.TaskStatusChanged += OnTaskStatusChanged;
        _smtpProtocolCheck.TaskStatusChanged += OnTaskStatusChanged;
        _filterCheck.TaskStatusChanged += OnTaskStatusChanged;
    }

    public event EventHandler<ProgressEventArgs>? TaskStatusChanged;

    private void OnTaskStatusChanged(object? sender, ProgressEventArgs progressEventArgs)
    {
        // Passes the original sender through, so listeners can tell which check reported progress.
        TaskStatusChanged?.Invoke(sender, progressEventArgs);
    }

    private NicConnection ToNicConnection(Nic nic)
    {
        // A new wrapper is built on every call, so two enumerations of AllNics yield distinct
        // instances.
        return nic.Type == NicType.Wifi ? new WifiNicConnection(this, nic) : new NicConnection(this, nic);
    }
   
    public IEnumerable<NicConnection> AllNics => _nicsReader.State.Select(ToNicConnection);

    public IEnumerable<WifiNicConnection> WiFiNics => AllNics.OfType<WifiNicConnection>();
    
    /// <summary>
    /// Except relies on NicConnection equality, because the Wi-Fi wrappers come from a separate
    /// enumeration of freshly built objects.
    /// </summary>
    public IEnumerable<NicConnection> OtherNics => AllNics.Except(WiFiNics);
    
    public IEnumerable<NicConnection> ConnectedNics => AllNics.Where(x => x.Connected);

    /// <summary>
    /// The "not null" arm takes every non-Wi-Fi connection, and the discard arm is reached only for
    /// a null element. The SSID is null whenever the connection, profile or SSID is missing.
    /// </summary>
    public IEnumerable<LanStatus.Connected> ConnectedNetworks => ConnectedNics.Select(nic => nic switch
    {
        WifiNicConnection wifiNic => new LanStatus.ConnectedWifi(nic.NetworkName, nic.Nic.Description, wifiNic.WiFiConnection?.ConnectedWiFiProfile?.NetworkSSID?.ToString()),
        not null => new LanStatus.Connected(nic.NetworkName, nic.Nic.Description),
        _ => throw new ArgumentOutOfRangeException(nameof(nic))
    });

    /// <summary>
    /// Several statuses can be yielded together, for example access denied followed by Wi-Fi off.
    /// </summary>
    public IEnumerable<LanStatus.Available> AvailableConnections
    {
        get
        {
            if (HasWifi && _wifiReader.State == SystemWiFiState.AccessDenied)
            {
                yield return new LanStatus.WifiAccessDenied();
            }
            // The HasWifi guard matters because All returns true on an empty set, which would
            // report Wi-Fi off on a device with no Wi-Fi adapter.
            if (HasWifi && WiFiNics.All(wifiNic => wifiNic.RadioOn == false))
            {
                yield return new LanStatus.WifiOff();
            }
            // Only an adapter whose radio is on and that is not connected counts here.
            // WifiConnectivity is rebuilt from the reader on each access, so it is rebuilt twice
            // in this branch.
            if (WiFiNics.Any(wifiNic => wifiNic is {RadioOn: true, Connected: false}))
            {
                if (WifiConnectivity.NearbyKnownWifiProfiles.Any())
                {
                    yield return new LanStatus.WifiAvailable(WifiConnectivity.NearbyKnownWifiProfiles);
                }
                else
                {
                    yield return new LanStatus.Available(NicType.Wifi);
                }
            }
            // Each idle non-Wi-Fi adapter yields its own entry, so two unplugged Ethernet ports
            // give two Available items.
            foreach(NicConnection nic in OtherNics.Where(nic => !nic.Connected))
            {
                yield return new LanStatus.Available(nic.NicType);
            }
        }
    }

    public bool HasConnectedNics => ConnectedNetworks.Any();

    public WifiConnectivity WifiConnectivity => _wifiReader.ToWifiConnectivity();

    public bool HasWifi => WiFiNics.Any();
        
    /// <summary>
    /// Looks up by adapter Id and returns null when the adapter has no entry.
    /// </summary>
    public WifiConnection? GetWiFiConnection(WifiNicConnection wifiNic) => WifiConnectivity.WifiConnections.GetValueOrDefault(wifiNic.Nic.Id);
    
    public NicConnection? GetInterfaceByName(string interfaceName)
    {
        // Names match case-insensitively under the current culture, and the first match wins.
        return AllNics.FirstOrDefault(nic => string.Equals(nic.Nic.Name, interfaceName, StringComparison.CurrentCultureIgnoreCase));
    }
    
    public void Refresh(bool readWifi = false)
    {
        // A false result from the reader manager becomes an exception, so callers see either
        // success or a throw.
        if (!_readerManager.Refresh(readWifi))
        {
            throw new ApplicationException("Failed to refresh hardware connection details");
        }
    }
    
    public async Task<(NicConnection nic, NetworkScanResult)> ScanInterfaceNetwork(string interfaceName)
    {
        var ifc = GetInterfaceByName(interfaceName);
        if (ifc == null)
        {
            throw new ArgumentException("No interface named " + interfaceName);
        }
        var networkScanResult = await _networkScanner.Load(ifc.Nic);
        return (ifc, networkScanResult ?? throw new IOException("Failed to scan interface " + interfaceName));
    }
    
    public async Task<ConnectivityCheckResult> CheckBasicConnectivity()
    {
        // Re-reads hardware state including Wi-Fi before building the LAN status. Refresh throws
        // if that fails.
        if (!HasConnectedNics && HasWifi)
        {
            Refresh(true);
        }

        LogNetworkInterfaces();
        
        var connections = ConnectedNetworks.ToArray();
        var available = AvailableConnections.ToArray();
        var lanStatus = new LanStatus(connections, available);
        // Without a LAN connection the remote checks are skipped, and all three are reported as
        // Unknown.
        if (!lanStatus.IsConnected)
        {
            return new ConnectivityCheckResult(lanStatus, WanStatus.Unknown, EmailStatus.Unknown,
                FilterStatus.Unknown);
        }

        // Only the first gateway of the first connected adapter is used. With no gateway, WAN is
        // NoGateway but the email and filter checks still run.
        var gatewayAddress = ConnectedNics.First().Nic.GatewayIpAddresses.FirstOrDefault();
        var wanStatus = gatewayAddress != null
            ? await _wanCheck.Load(gatewayAddress) ?? throw new IOException("WAN check failed")
            : WanStatus.NoGateway;
        
        // The checks run one after another, and a null result from any of them aborts the whole
        // call with an IOException.
        var emailStatus = await _smtpProtocolCheck.Load() ??
                          throw new IOException("Email providers check failed");

        var filteringStatus =
            await _filterCheck.Load() ?? throw new IOException("Web filter check failed");

        return new ConnectivityCheckResult(lanStatus, wanStatus, emailStatus, filteringStatus);
    }

    public void Dispose()
    {
        _networkScanner.TaskStatusChanged -= OnTaskStatusChanged;
        _wanCheck.TaskStatusChanged -= OnTaskStatusChanged;
        _smtpProtocolCheck.TaskStatusChanged -= OnTaskStatusChanged;
        _filterCheck.TaskStatusChanged -= OnTaskStatusChanged;
    }

    /// <summary>
    /// Logs every adapter at debug level, whether connected or not.
    /// </summary>
    private void LogNetworkInterfaces()
    {
        foreach (var connection in AllNics)
        {
            var nic = connection.Nic;
            _logger.LogDebug("Detected network interface '{name}'\tType: {type}\tStatus: {status}", nic.Name, nic.Type, nic.Status);
        }
    }
}
