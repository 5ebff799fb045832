namespace Highway.Common;

/// <summary>
/// One e-mail provider with its IMAP and SMTP servers and the ports each listens on.
/// </summary>
public record EmailService(
    string ServiceProvider,
    Uri ImapServer,
    short[] ImapPorts,
    Uri SmtpServer,
    short[] SmtpPorts);
