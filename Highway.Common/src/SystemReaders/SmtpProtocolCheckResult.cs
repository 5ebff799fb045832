using Highway.Common.NetIO;

namespace Highway.Common.SystemReaders;

/// <summary>
///     Represents the result of the EHLO SMTP handshake for a single mail provider MX host.
/// </summary>
/// <param name="ProviderName">The name of the provider.</param>
/// <param name="Result">The EHLO handshake result.</param>
public record SmtpProtocolCheckResult(string ProviderName, EhloHandshakeResult Result);
