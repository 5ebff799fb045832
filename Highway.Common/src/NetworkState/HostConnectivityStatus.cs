/*
 * Represents a host connectivity check's result as one of three nested records: DNS lookup
 * failure, port connection failure with an address, or success with an address.
 */
using System.Net;

namespace Highway.Common.NetworkState;

public record HostConnectivityStatus
{
    public record DnsLookupFailure(string Reason) : HostConnectivityStatus;
    public record PortConnectionFailure(IPAddress Address, string Reason) : HostConnectivityStatus;
    public record HostConnectivityOk(IPAddress Address) : HostConnectivityStatus;
}
