/*
 * Determines WAN health for a gateway address in three stages, stopping at the first failure: ping
 * the gateway, resolve every configured public host concurrently, then probe the configured HTTP
 * endpoints one at a time. Each awaited step is wrapped in ReportProgress with one shared total.
 * That total is one ping plus one per host plus one per endpoint, and it counts every endpoint
 * even though the endpoint loop can stop early.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Highway.Common.NetworkState;
using Microsoft.Extensions.Logging;
using Highway.Common.NetIO;

namespace Highway.Common.SystemReaders;

/// <summary>
/// Checks the WAN gateway. This needs to:
/// <list type="number">
///     <item>Confirm that the default gateway (or other specified gateway) is accessible</item>
///     <item>Attempt to open a TCP connection to a captive portal detection endpoint. Allow for the single proxy endpoint response.</item>
/// </list>
/// </summary>
public class WanCheck : LazyReaderBase<IPAddress, WanStatus>
{
    private readonly IPingClient pingClient;
    private readonly IHttpClient httpClient;

    public WanCheck(IPingClient pingClient, IHttpClient httpClient, ILogger<WanCheck> logger) : base(logger)
    {
        this.pingClient = pingClient;
        this.httpClient = httpClient;
    }

    protected override async Task<WanStatus> ReadAsync(IPAddress gatewayAddress)
    {
        PublishTaskStarted(BackgroundTask.CheckWan);

        // Example: 3 public hosts and 2 endpoints give a total of 6.
        var taskCount = 1 + Configuration.CommonPublicHosts.Length + Configuration.WellKnownServerEndpoints.Length;

        var reply = await ReportProgress(pingClient.PingAsync(gatewayAddress, 4000), taskCount);
        // A null reply and any non-Success status are both treated as an unreachable gateway, so
        // no DNS or HTTP checks run.
        if (reply == null || reply.Status != System.Net.NetworkInformation.IPStatus.Success)
        {
            return WanStatus.GatewayUnreachable(gatewayAddress);
        }

        var dnsResult = new DnsTests(await TestDnsResolution(taskCount));
        if (!dnsResult.AllPass)
        {
            return dnsResult.AsFailure;
        }

        var serverVerification = await TestHttpConnection(taskCount);
        return WanStatus.WellKnownServerStatus(gatewayAddress, serverVerification);
    }

    /// <summary>
    /// All lookups start at once, and Task.WhenAll returns their results in the same order as the
    /// hosts.
    /// </summary>
    private async Task<DnsLookup[]> TestDnsResolution(int taskCount) => await Task.WhenAll(Configuration.CommonPublicHosts.Select(endpoint => ReportProgress(pingClient.ResolveDnsAsync(endpoint.Host, 4000), taskCount)));

    private async Task<KnownServerStatus> TestHttpConnection(int taskCount)
    {
        // This stays null only when no endpoints are configured, which leads to the exception
        // below.
        KnownServerStatus? result = null;
        foreach (var endpoint in Configuration.WellKnownServerEndpoints)
        {
            Logger.LogDebug("Checking captive portal endpoint {url}", endpoint);

            result = await ReportProgress(CheckEndpoint(endpoint), taskCount);

            // A reachable or proxy result ends the search. Unreachable and server-error results
            // move on to the next endpoint, so the last endpoint's result is returned if none
            // succeed.
            if (result is KnownServerStatus.Reachable or KnownServerStatus.NonSuccessProxyResponse)
            {
                Logger.LogDebug("{Url}: {status}", endpoint, result);
                break;
            }
            else
            {
                Logger.LogInformation("{Url}: {status}", endpoint, result);
            }
        }

        return result ?? throw new InvalidOperationException("No captive portal endpoints configured");
    }

    private async Task<KnownServerStatus> CheckEndpoint(Uri endpoint)
    {
        // A null response or a missing status code becomes null, which is later reported as
        // Unreachable.
        var connectResult = (await httpClient.Get(endpoint, null))?.StatusCode is HttpStatusCode code 
                          ?(int)code
                          : (int?)null;

        // Example: 204 gives Reachable; 200 or 302 gives NonSuccessProxyResponse; 500 or anything
        // below 200 gives ServerError.
        if (connectResult is int statusCode && statusCode is >= (int)HttpStatusCode.OK and < (int)HttpStatusCode.InternalServerError)
        {
            return statusCode switch
            {
                (int)HttpStatusCode.NoContent => KnownServerStatus.Reachable,
                _ => KnownServerStatus.NonSuccessProxyResponse
            };
        }

        return connectResult is not null
            ? KnownServerStatus.ServerError
            : KnownServerStatus.Unreachable;
    }
}
