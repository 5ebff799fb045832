/*
 * Tests the SMTP greeting check at two levels. SendHello runs against tiny loopback servers;
 * SmtpProtocolCheck runs against FakeSmtpClient. Respond plays one server conversation, and Hello
 * wires it to the real ISmtpClient, so those cases go through real sockets and TLS. The second
 * test steers per-host refusals to show how one failing port ends a provider and sets the overall
 * status.
 */
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Highway.Common;
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.DependencyInjection;

namespace Highway.Tests.Common;

public class EmailCheckTests
{
    // Answers one client: the greeting, then 250 to EHLO, inside TLS when given a certificate.
    private static async Task Respond(TcpListener listener, string greeting, X509Certificate2? certificate = null)
    {
        // Accepts exactly one connection; disposing the client at the end closes it.
        using var client = await listener.AcceptTcpClientAsync();
        Stream stream = client.GetStream();
        if (certificate is not null)
        {
            // TLS wraps the raw stream before any SMTP text is written, so the greeting itself
            // travels encrypted.
            var tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(certificate);
            stream = tls;
        }
        using var reader = new StreamReader(stream);
        using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
        await writer.WriteLineAsync(greeting);
        // A null line means the client closed without sending EHLO, and then no reply is sent.
        // Otherwise the reply goes out as two lines, "250-x" then "250 y".
        if (await reader.ReadLineAsync() is not null)
            await writer.WriteLineAsync("250-x\r\n250 y");
        // Waits for the client's next line or close, so the server does not hang up while the
        // client is still reading.
        await reader.ReadLineAsync();
    }

    private static async Task<EhloHandshakeResult> Hello(ushort port, Func<TcpListener, Task>? server = null)
    {
        // The real ISmtpClient from the library's own registrations, without the test substitutes.
        var smtp = new ServiceCollection().AddLogging().BootstrapCommonDependencies().BuildServiceProvider().GetRequiredService<ISmtpClient>();
        var listener = new TcpListener(IPAddress.Loopback, port);
        // 465 is a fixed port, so a test run in another process may hold it for a moment.
        for (var tries = 0; ; tries++)
            try { listener.Start(); break; }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse && tries < 300) { await Task.Delay(100); }
        // Port 0 lets the OS pick a free port, and LocalEndpoint reports the port chosen; 465
        // stays 465.
        var uri = new Uri($"smtp://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        // With no server, the listener is stopped before the call, so connecting is refused. That
        // gives the ConnectionRefused case.
        if (server is null)
            listener.Stop();
        // The server task starts before SendHello so an accept is pending when the client
        // connects. Awaiting it afterwards surfaces server-side exceptions.
        var responding = server?.Invoke(listener) ?? Task.CompletedTask;
        var result = await smtp.SendHello(uri);
        await responding;
        listener.Stop();
        return result;
    }

    [Fact]
    public async Task SendHelloTellsAnSmtpServerFromARefusalOrAClosedPortAndSpeaksTlsOn465()
    {
        using var rsa = RSA.Create(2048);
        using var selfSigned = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // Linux's TLS server needs the key from a PFX, not the ephemeral one CreateSelfSigned holds.
        using var certificate = X509CertificateLoader.LoadPkcs12(selfSigned.Export(X509ContentType.Pfx), null);

        Assert.IsType<EhloHandshakeResult.Success>(await Hello(0, l => Respond(l, "220-test\r\n220 ESMTP")));
        // Only the 465 server speaks TLS from the first byte, and SendHello must still succeed
        // there.
        Assert.IsType<EhloHandshakeResult.Success>(await Hello(465, l => Respond(l, "220 tls ESMTP", certificate)));
        // A 554 greeting counts as a ProtocolError, not a Success.
        Assert.IsType<EhloHandshakeResult.ProtocolError>(await Hello(0, l => Respond(l, "554 no")));
        Assert.Equal(SocketError.ConnectionRefused, Assert.IsType<EhloHandshakeResult.SocketError>(await Hello(0)).Error);
    }

    [Fact]
    public async Task TheFirstFailingPortEndsAProviderAndDecidesTheStatus()
    {
        var services = new CommonServices();
        var check = services.Build().GetRequiredService<SmtpProtocolCheck>();
        var progress = new List<int>();
        // Every progress event must belong to the email task; the percentages are kept so the last
        // one can be checked as 100.
        check.TaskStatusChanged += (_, e) => { Assert.Equal(BackgroundTask.CheckEmailServices, e.BackgroundTask); progress.Add(e.PercentComplete); };
        var refused = new EhloHandshakeResult.SocketError(SocketError.ConnectionRefused, "refused");
        // Refuses every port of mail.sunmere.example and only port 587 of smtp.gmail.com.
        services.Smtp.Answer = uri => uri.Host == "mail.sunmere.example" || uri is { Host: "smtp.gmail.com", Port: 587 }
            ? refused : new EhloHandshakeResult.Success();

        var some = (await check.Load())!;

        // Sunmere stops at 465; every other provider is asked on 465 and 587.
        Assert.Equal(7, services.Smtp.Asked.Count);
        Assert.DoesNotContain(services.Smtp.Asked, u => u is { Host: "mail.sunmere.example", Port: 587 });
        var details = some.Details(null!);
        // One or more failing providers among working ones give Alert, and the details list only
        // the failing ones: Sunmere, then Gmail.
        Assert.Equal(TestItemStatus.Alert, details.Status);
        Assert.Collection(details.Details, d => Assert.StartsWith("Sunmere ", d), d => Assert.StartsWith("Gmail ", d));
        Assert.Equal(100, progress[^1]);

        services.Smtp.Answer = _ => refused;
        services.Smtp.Asked.Clear();
        var none = (await check.Load())!;

        // With every answer refused, each of the four providers stops at its first port, giving 4
        // asks and Error instead of Alert.
        Assert.Equal(4, services.Smtp.Asked.Count);
        Assert.Equal(TestItemStatus.Error, none.Details(null!).Status);
    }
}
