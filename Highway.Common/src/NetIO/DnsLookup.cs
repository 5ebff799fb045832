using System.Net;

namespace Highway.Common.NetIO;

/// <summary>
/// Outcome of a name lookup; each outcome is a nested record deriving from this.
/// </summary>
public record DnsLookup
{
    public record Success(IPHostEntry Entry) : DnsLookup;
    public record SocketError(System.Net.Sockets.SocketError Error, string Reason) : DnsLookup;
    public record Timeout(string Reason) : DnsLookup;
}
