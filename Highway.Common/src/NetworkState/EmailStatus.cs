using Highway.Common.NetIO;
using Highway.Common.SystemReaders;

namespace Highway.Common.NetworkState;

/// <summary>
/// The SMTP handshake result of every configured e-mail provider.
/// </summary>
public record EmailStatus(SmtpProtocolCheckResult[] Results)
{
    private const string ContactAdmin = "Email ports may be blocked. Contact your network administrator.";

    public record Unknown_() : EmailStatus([]);

    public static EmailStatus Unknown => new Unknown_();

    /// <summary>
    /// Every provider reachable is a success, some of them an alert, none of them an error; each
    /// unreachable provider gets a detail line with its reason.
    /// </summary>
    public TestResult Details(ConnectivityCheckResult parentResult)
    {
        if (this is Unknown_)
            return TestResult.Alert(["Email test did not complete successfully."]);

        var failures = Results
            .Where(r => r.Result is not EhloHandshakeResult.Success)
            .Select(r => $"{r.ProviderName} email can't be reached: {Reason(r.Result)}")
            .ToArray();

        if (failures.Length == 0)
            return TestResult.Success([$"Your device can reach {string.Join(", ", Results.Select(r => r.ProviderName))} email."]);

        return failures.Length < Results.Length
            ? TestResult.Alert(failures, [ContactAdmin])
            : TestResult.Error(failures, [ContactAdmin]);
    }

    private static string Reason(EhloHandshakeResult? result) => result switch
    {
        EhloHandshakeResult.SocketError { Reason: var reason } => reason,
        EhloHandshakeResult.Timeout { Reason: var reason } => reason,
        EhloHandshakeResult.ProtocolError { Reason: var reason } => reason,
        _ => "no SMTP port was checked.",
    };
}
