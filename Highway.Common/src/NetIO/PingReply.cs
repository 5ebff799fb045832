using System.Net;
using System.Net.NetworkInformation;

namespace Highway.Common.NetIO;

/// <summary>
/// One echo answer. RoundtripTime is null when no reply arrived; the scanner fills the hardware
/// address and host name in later with a copy.
/// </summary>
public record PingReply(
    IPAddress Address,
    IPStatus Status,
    long? RoundtripTime,
    PhysicalAddress? PhysicalAddress = null,
    string? DnsHostName = null);
