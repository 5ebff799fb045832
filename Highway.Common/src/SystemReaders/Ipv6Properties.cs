using System.Net;

namespace Highway.Common.SystemReaders;

/// <summary>
///     Contains information about a network interface unit's IPv6 addresses.
/// </summary>
public record Ipv6Properties(IPAddress StaticAddress, IEnumerable<IPAddress> TemporaryAddresses);
