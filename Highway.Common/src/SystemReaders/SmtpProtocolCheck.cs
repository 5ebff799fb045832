/*
 * Checks each configured email service by sending an SMTP hello to its ports in order, with
 * progress reported per attempt, and returns one result per service in an EmailStatus.
 */
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Highway.Common.Utilities;
using Microsoft.Extensions.Logging;
using static Highway.Common.SystemReaders.BackgroundTask;

namespace Highway.Common.SystemReaders;

public class SmtpProtocolCheck(ISmtpClient smtpClient, ILogger<SmtpProtocolCheck> logger)
    : LazyReaderBase<EmailStatus>(logger)
{
    protected override async Task<EmailStatus> ReadAsync()
    {
        PublishTaskStarted(CheckEmailServices);
        var statuses = new List<SmtpProtocolCheckResult>();
        // The total number of ports across all services is the progress denominator; ports skipped
        // after a failure are never counted, so Load's CompleteProgress publishes the final 100.
        var checksCount = Configuration.EmailServices.Select(s => s.SmtpPorts.Length).Sum();
        foreach (var service in Configuration.EmailServices)
        {
            EhloHandshakeResult? result = null;
            foreach (var smtpPort in service.SmtpPorts)
            {
                result =
                    await ReportProgress(
                        smtpClient.SendHello(Uris.WithPort(service.SmtpServer, smtpPort)),
                        checksCount);
                // abort on the first failure
                if (result is not EhloHandshakeResult.Success)
                    break;
            }

            // The recorded result is the first failing handshake, or the last port's result when
            // all of them succeed.
            statuses.Add(new SmtpProtocolCheckResult(service.ServiceProvider, result!));
        }

        return new EmailStatus(statuses.ToArray());
    }
}
