using System.Net;

namespace Highway.Common.SystemReaders;

/// <summary>
///     Contains information about a network interface unit's DHCP configuration.
/// </summary>
public record DhcpProperties(bool IsEnabled, bool AutomaticAddressingEnabled, DateTime? LeaseExpires,
    IEnumerable<IPAddress> ServerAddresses);
