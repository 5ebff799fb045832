namespace Highway.Common.NetIO;

/// <summary>
/// Outcome of the SMTP greeting and EHLO exchange; each outcome is a nested record deriving from this.
/// </summary>
public record EhloHandshakeResult
{
    public record Success : EhloHandshakeResult;
    public record SocketError(System.Net.Sockets.SocketError Error, string Reason) : EhloHandshakeResult;
    public record Timeout(string Reason) : EhloHandshakeResult;
    /// <summary>
    /// The server answered, but not with the replies of an SMTP server (or the TLS handshake failed).
    /// </summary>
    public record ProtocolError(string Reason) : EhloHandshakeResult;
}
