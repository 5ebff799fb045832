using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Highway.Common.NetIO;

/// <summary>
/// Opens the server's port, reads its 220 greeting, sends EHLO and expects 250, then says QUIT.
/// Port 465 speaks TLS from the start (implicit TLS); every other port is plain.
/// </summary>
public class SmtpClient : ISmtpClient
{
    private const int ImplicitTlsPort = 465;
    private const int MsTimeout = 4000;
    private readonly ILogger<SmtpClient> _logger;

    public SmtpClient(ILogger<SmtpClient> logger)
    {
        _logger = logger;
    }

    public async Task<EhloHandshakeResult> SendHello(Uri smtpServer)
    {
        using var timeout = new CancellationTokenSource(MsTimeout);
        var token = timeout.Token;
        try
        {
            using var client = new System.Net.Sockets.TcpClient();
            await client.ConnectAsync(smtpServer.Host, smtpServer.Port, token).ConfigureAwait(false);
            Stream stream = client.GetStream();
            if (smtpServer.Port == ImplicitTlsPort)
            {
                // Only the handshake is checked, nothing is sent, so the server's certificate is
                // not judged here.
                var tls = new SslStream(stream, false, (_, _, _, _) => true);
                await tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = smtpServer.Host }, token).ConfigureAwait(false);
                stream = tls;
            }

            await using var _ = stream;
            using var reader = new StreamReader(stream, Encoding.ASCII);
            await using var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };

            var greeting = await ReadReply(reader, token);
            if (!greeting.StartsWith("220"))
                return new EhloHandshakeResult.ProtocolError($"Unexpected greeting from {smtpServer.Host}:{smtpServer.Port}: {greeting}");

            await writer.WriteLineAsync("EHLO " + Dns.GetHostName());
            var hello = await ReadReply(reader, token);
            if (!hello.StartsWith("250"))
                return new EhloHandshakeResult.ProtocolError($"{smtpServer.Host}:{smtpServer.Port} refused EHLO: {hello}");

            await writer.WriteLineAsync("QUIT");
            _logger.LogDebug("EHLO handshake with {host}:{port} succeeded", smtpServer.Host, smtpServer.Port);
            return new EhloHandshakeResult.Success();
        }
        catch (SocketException exception)
        {
            return new EhloHandshakeResult.SocketError(exception.SocketErrorCode, exception.Message);
        }
        catch (OperationCanceledException)
        {
            return new EhloHandshakeResult.Timeout($"{smtpServer.Host}:{smtpServer.Port} didn't answer within {MsTimeout} ms.");
        }
        catch (Exception exception) when (exception is IOException or AuthenticationException)
        {
            return new EhloHandshakeResult.ProtocolError($"{smtpServer.Host}:{smtpServer.Port}: {exception.Message}");
        }
    }

    /// <summary>
    /// Reads one reply; the lines of a multi-line reply carry a '-' after the code, the last one a
    /// space. Returns the last line.
    /// </summary>
    private static async Task<string> ReadReply(StreamReader reader, CancellationToken token)
    {
        while (true)
        {
            var line = await reader.ReadLineAsync(token) ?? throw new IOException("The server closed the connection.");
            if (line.Length < 4 || line[3] != '-')
                return line;
        }
    }
}
