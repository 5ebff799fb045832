/*
 * Opens a TCP connection to a host and port under a time limit and reports success, socket failure
 * or timeout as a SocketTest instead of throwing.
 */
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Highway.Common.NetIO;

public class TcpClient : ITcpClient
{
    private readonly ILogger<TcpClient> _logger;

    public TcpClient(ILogger<TcpClient> logger)
    {
        _logger = logger;
    }

    public async Task<SocketTest> CheckSocket(string host, ushort port, int msTimeout = 4000)
    {
        using var client = new System.Net.Sockets.TcpClient();
        // The limit runs from here and covers name resolution and connect; when it expires
        // ConnectAsync is cancelled, and the catch below turns that into a Timeout.
        using var timeout = new CancellationTokenSource(msTimeout);
        try
        {
            _logger.LogDebug("Opening a socket to {host}:{port}", host, port);
            await client.ConnectAsync(host, port, timeout.Token).ConfigureAwait(false);
            return new SocketTest.Success();
        }
        catch (SocketException exception)
        {
            return new SocketTest.Failure(exception.SocketErrorCode, exception.Message);
        }
        catch (OperationCanceledException)
        {
            return new SocketTest.Timeout($"Connecting to {host}:{port} timed out after {msTimeout} ms.");
        }
    }
}
