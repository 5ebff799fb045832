namespace Highway.Common.NetIO;

/// <summary>
/// Outcome of opening a TCP connection; each outcome is a nested record deriving from this.
/// </summary>
public record SocketTest
{
    public record Success : SocketTest;
    public record Failure(System.Net.Sockets.SocketError Error, string Reason) : SocketTest;
    public record Timeout(string Reason) : SocketTest;
}
