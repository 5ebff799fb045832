/*
 * Finds the first of three fixed ports on which a server's host accepts a TCP connection, then
 * replaces the shared HttpClient with one aimed at that port, carrying a version-based User-Agent
 * and opening its connections through a custom callback. Both the port probe and that callback
 * first try a socket whose address family is left open and, only on AddressNotAvailable, retry
 * once with IPv4 only. DetectOpenPortAsync must succeed before HttpClient is used; until then it
 * is a default client with no base address or User-Agent.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace Highway.Updater;

public static class NetworkHelper
{
    /// <summary>
    /// HTTP Client used to make network requests
    /// </summary>
    public static HttpClient HttpClient => _httpClient;

    /// <summary>
    /// The network port successfully used to connect to the server
    /// </summary>
    public static int _openPort = 0;

    /// <summary>
    /// Ports are tried in the order 443, 5938, 8040, and the loop stops at the first open one. If
    /// none answers, it returns false and leaves _openPort and HttpClient unchanged. A malformed
    /// baseUrl throws here, because the Uri is built outside the try.
    /// </summary>
    public static async Task<bool> DetectOpenPortAsync(string baseUrl, Version version, ILoggerFactory loggerFactory) {
        var logger = loggerFactory.CreateLogger("NetworkHelper");
        var ports = new[] { 443, 5938, 8040 };
        var isConnected = false;

        foreach (var port in ports) {
            var uri = new Uri(baseUrl);
            try {
                if (await TestForOpenHttpsPort(uri.Host, port)) {
                    _openPort = port;
                    var userAgentString = $"Highway/{version.Major}.{version.Minor}.{version.Build}";

                    var handler = new SocketsHttpHandler { ConnectCallback = HandleConnectionAsync };
                    _httpClient = new HttpClient(handler);
                    _httpClient.BaseAddress = new UriBuilder(uri) { Port = port }.Uri;
                    _httpClient.DefaultRequestHeaders.Add("User-Agent", userAgentString);
                    isConnected = true;
                    logger.LogDebug("Connected on port {port}", port);
                    break;
                }
            } catch {
                // Any exception while probing or building the client counts as a closed port, and
                // the next port is tried.
                logger.LogInformation("Port {port} is not open.", port);
            }
        }

        if (!isConnected) {
            logger.LogWarning("Unable to connect on any of the specified ports.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Success only means the port accepted a TCP connection, which is disposed at once; no TLS
    /// handshake is made. A socket error, or no connection within timeout milliseconds, yields
    /// false.
    /// </summary>
    private static async Task<bool> TestForOpenHttpsPort(string host, int port, bool enableIPv6 = true, int timeout = 3000) {
        try {
            var addressFamily = enableIPv6 ? AddressFamily.Unknown : AddressFamily.InterNetwork;

            using var client = new TcpClient(addressFamily);

            var cancellationTokenSource = new CancellationTokenSource(timeout);
            await client.ConnectAsync(host, port, cancellationTokenSource.Token);

            return true;
        } catch (SocketException ex) when (enableIPv6 && ex.SocketErrorCode == SocketError.AddressNotAvailable) {
            // The IPv4-only retry passes enableIPv6 false, so this filter cannot match again and
            // recursion stops after one retry.
            return await TestForOpenHttpsPort(host, port, false, timeout);
        } catch (SocketException) {
            return false;
        } catch (OperationCanceledException) {
            return false;
        }
    }

    /// <summary>
    /// SocketsHttpHandler calls this for each new connection; it resolves every address of the host
    /// and returns the stream of whichever connection ConnectAsync establishes.
    /// </summary>
    private static async ValueTask<Stream> HandleConnectionAsync(SocketsHttpConnectionContext context,
                                                                 CancellationToken cancellationToken) {
        var addresses = await Dns.GetHostEntryAsync(context.DnsEndPoint.Host, cancellationToken);
        var tcpClient = await ConnectTcpClientAsync(addresses.AddressList, context.DnsEndPoint.Port, cancellationToken);

        return tcpClient.GetStream();
    }

    /// <summary>
    /// The client is returned undisposed on success because the HTTP stream depends on it. On
    /// failure it is disposed before the IPv4-only retry or the rethrow, so the handler sees the
    /// original error.
    /// </summary>
    private static async Task<TcpClient> ConnectTcpClientAsync(IPAddress[] addresses, int port,
                                                               CancellationToken cancellationToken,
                                                               bool enableIPv6 = true) {
        var addressFamily = enableIPv6 ? AddressFamily.Unknown : AddressFamily.InterNetwork;

        var tcpClient = new TcpClient(addressFamily);

        try {
            await tcpClient.ConnectAsync(addresses, port, cancellationToken);

            return tcpClient;
        } catch (SocketException ex) when (enableIPv6 && ex.SocketErrorCode == SocketError.AddressNotAvailable) {
            tcpClient.Dispose();
            return await ConnectTcpClientAsync(addresses, port, cancellationToken, false);
        } catch (Exception) {
            tcpClient.Dispose();

            throw;
        }
    }

    private static  HttpClient _httpClient = new();
}
