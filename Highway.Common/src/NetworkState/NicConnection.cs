using System.Net.NetworkInformation;
using Highway.Common.SystemReaders;

namespace Highway.Common.NetworkState;

/// <summary>
/// A network interface as the connectivity checks see it. Records compare by value, so wrappers
/// built anew for the same Nic are equal.
/// </summary>
public record NicConnection(
    DeviceConnectivity DeviceConnectivity,
    Nic Nic)
{
    /// <summary>
    /// An interface that is up counts as connected.
    /// </summary>
    public virtual bool Connected => Nic.Status == OperationalStatus.Up;

    /// <summary>
    /// The name of the network the interface is on: the interface's own name here, the SSID for
    /// Wi-Fi.
    /// </summary>
    public virtual string NetworkName => Nic.Name;

    public NicType NicType => Nic.Type;
}
