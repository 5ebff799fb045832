using Highway.Common.NetworkState;

namespace Highway.Common.SystemReaders;

/// <summary>
/// Name is the installed redirector's display name; Uri is where it filters, known only when it
/// answered.
/// </summary>
public record ProxyRedirectorCheckResult(ProxyRedirectorStatus Status, string? Name, Uri? Uri);
