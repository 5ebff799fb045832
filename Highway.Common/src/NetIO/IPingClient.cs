/*
 * Declares awaitable ping, DNS resolution and MAC address lookup by IP address.
 */
namespace Highway.Common.NetIO;

using System.Net.NetworkInformation;

public interface IPingClient
{
    /// <summary>
    /// Timeouts are in milliseconds and default to 4000 for every call except the MAC lookup.
    /// </summary>
    Task<PingReply>   PingAsync(System.Net.IPAddress address, int msTimeout = 4000);
    Task<PingReply>   PingAsync(string hostname, int msTimeout = 4000);
    Task<DnsLookup>   ResolveDnsAsync(string hostnameOrAddress, int msTimeout = 4000);
    Task<PhysicalAddress> LookupMacAddressAsync(System.Net.IPAddress address);
}
