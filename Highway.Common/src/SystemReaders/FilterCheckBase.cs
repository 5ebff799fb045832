/*
 * Works out what sits between this machine and the network by trying three checks in a fixed
 * order: a proxy redirector, a system proxy, then a local DrawBridge health endpoint. ReadAsync
 * sends each check through ReportProgress and stops at the first one that finds something, so a
 * later check runs only when every earlier one reported nothing. Subclasses supply the redirector
 * check and the system proxy address, and both report nothing by default. The injected ping, TCP
 * and HTTP clients are used only by the system proxy and DrawBridge checks.
 */
using Highway.Common.NetIO;
using Highway.Common.NetworkState;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net.Http;

namespace Highway.Common.SystemReaders
{
    public class FilterCheckBase(IPingClient pingClient, ITcpClient tcpClient, IHttpClient httpClient, ILogger<LazyReaderBase<FilterStatus>> logger) 
        : LazyReaderBase<FilterStatus>(logger), IFilterCheck
    {
        private IPingClient _pingClient = pingClient;
        private ITcpClient _tcpClient = tcpClient;
        private IHttpClient _httpClient = httpClient;

        protected override async Task<FilterStatus> ReadAsync()
        {
            PublishTaskStarted(BackgroundTask.CheckFilter);


            // A redirector in any state other than NotInstalled ends the read here, so neither the
            // proxy nor the DrawBridge check runs.
            var redirectResult = await ReportProgress(CheckProxyRedirector(), 3);
                if (redirectResult.Status != ProxyRedirectorStatus.NotInstalled)
                    return FilterStatus.ProxyRedirector(redirectResult);

            var sysProxyResult = await ReportProgress(CheckSystemProxy(), 3);
            if (sysProxyResult.Status != SystemProxyStatus.NotSet)
                    return FilterStatus.SystemProxy(sysProxyResult);

            // Only NotFound maps to None; Unreachable and Reachable both become LocalDrawBridge,
            // with the health check null unless the payload parsed.
            var (drawBridgeStatus, hc) = await ReportProgress(CheckDrawBridge(), 3);
            return drawBridgeStatus is DrawBridgeStatus.NotFound
                    ? FilterStatus.None
                    : FilterStatus.LocalDrawBridge(drawBridgeStatus, hc);
        }

        /// <summary>
        /// Null by default, which makes CheckSystemProxy return NotSet without touching the
        /// network.
        /// </summary>
        protected virtual Uri? SystemProxyUrl
            => null;

        private async Task<SystemProxyCheckResult> CheckSystemProxy()
        { 
            if (SystemProxyUrl is null)
                return new SystemProxyCheckResult(SystemProxyStatus.NotSet, null);
            // A proxy that doesn't accept a connection is reported as Down.
            var tcpResult = (await _tcpClient.CheckSocket(SystemProxyUrl.Host, (ushort)SystemProxyUrl.Port, 4000)) is SocketTest.Success
                ? SystemProxyStatus.Reachable
                : SystemProxyStatus.Down;

            return new SystemProxyCheckResult(tcpResult, SystemProxyUrl);
        }

        protected virtual Task<ProxyRedirectorCheckResult> CheckProxyRedirector()
            => Task.FromResult(new ProxyRedirectorCheckResult(ProxyRedirectorStatus.NotInstalled, null, null));

        private async Task<(DrawBridgeStatus, DrawBridgeHealthCheck?)> CheckDrawBridge()
        { 
            var address = new Uri("https://drawbridge.example/system/health/status/?skip=watchman.checks.storage");
            // A null result or any status other than Success gives NotFound, and the HTTP request
            // is skipped.
            var pingResult = await _pingClient.PingAsync(address.Host, 4000);
            if (pingResult?.Status != System.Net.NetworkInformation.IPStatus.Success)
                return (new DrawBridgeStatus.NotFound(), null);

            var dict = new Dictionary<string, string> { { "Authorization", "health-token <HEALTH_TOKEN>" } };
            var httpResult = await _httpClient.Get(address, dict);
            // Only statuses from 200 up to but not including 300 count as success; a null response
            // or any other status gives Unreachable at the pinged address.
            if (httpResult?.StatusCode is not (>= System.Net.HttpStatusCode.OK and < System.Net.HttpStatusCode.Ambiguous))
                return (new DrawBridgeStatus.Unreachable(pingResult.Address), null);

            var content = await httpResult.Content.ReadAsStringAsync();
            // If the body deserializes to null, the status is still Reachable but comes with no
            // health check.
            var db = JsonConvert.DeserializeObject<DbHealthPayload>(content);
            return (new DrawBridgeStatus.Reachable(pingResult.Address), db?.DrawBridge);
        }
    }
}
