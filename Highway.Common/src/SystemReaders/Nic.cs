/*
 * Holds one snapshot of a network interface's identity, status, addressing and DHCP details as an
 * immutable positional record; the six trailing parameters may be omitted and then default to
 * null.
 */
using System.Net.NetworkInformation;
using System.Net;
using System;
using Highway.Common.SystemReaders;

namespace Highway.Common.SystemReaders;

/// <summary>
/// Record equality compares array members by reference, so two instances with equal address
/// contents but separate arrays are not equal.
/// </summary>
public record Nic(
    int Index,
    string Id,
    string Name,
    string Description,
    NicType Type,
    OperationalStatus Status,
    PhysicalAddress MacAddress,
    bool SupportsIPv4,
    bool SupportsIPv6,
    IPAddress Ipv4Address,
    IPAddress Ipv4SubnetMask,
    IPAddress[] GatewayIpAddresses,
    string DnsSuffix,
    DnsServerAddress[] DnsServerAddresses,
    IPAddress Ipv6LinkLocalAddress,
    IPAddress[]? Ipv6TemporaryAddresses = default,
    IPAddress? Ipv6StaticAddress = default,
    bool? DhcpEnabled = default,
    bool? AutomaticAddressingEnabled = default,
    DateTime? DhcpLeaseExpires = default,
    IPAddress[]? DhcpServerAddresses = default);
