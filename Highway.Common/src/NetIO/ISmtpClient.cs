/*
 * Declares sending an SMTP EHLO greeting to a server given as a URI.
 */
namespace Highway.Common.NetIO;

public interface ISmtpClient
{
	Task<EhloHandshakeResult> SendHello(Uri smtpServer);
}
