using System.Net;

namespace Highway.Common.SystemReaders;

/// <summary>
///     Contains information about a DNS server's IP address.
/// </summary>
/// <param name="Address">The IP address of the server.</param>
/// <param name="StaticallyAssigned">Determines whether the address was assigned manually.</param>
public record DnsServerAddress(IPAddress Address, bool StaticallyAssigned)
{
    /// <summary>
    ///     Returns a string representation of the DNS server address, optionally including a note if the address was manually
    ///     assigned.
    /// </summary>
    /// <returns>A string representation of the DNS server.</returns>
    public override string ToString()
    {
        return $"{Address}{(StaticallyAssigned ? " (statically assigned)" : "")}";
    }
}
