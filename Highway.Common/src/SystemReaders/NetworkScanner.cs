/*
 * Pings every address in a network interface's IPv4 range and keeps the hosts that answered or
 * timed out. ReadAsync starts one ScanAddress task per address through ScanInterface, reports
 * progress on each against the total, then filters the replies. ScanAddress adds MAC and DNS
 * details only to replies that will be kept.
 */
using Highway.Common.NetIO;
using Highway.Common.Utilities;
using Microsoft.Extensions.Logging;
using System.Net;

namespace Highway.Common.SystemReaders
{
    public class NetworkScanner : LazyReaderBase<Nic, NetworkScanResult>
    {
        private IPingClient _pingClient;

        public NetworkScanner(IPingClient pingClient, ILogger<NetworkScanner> logger)
            : base(logger)
        {
            _pingClient = pingClient;
        }

        /// <summary>
        /// Lazy: each enumeration calls ScanAddress again and starts new pings, so ReadAsync
        /// materializes it exactly once.
        /// </summary>
        private IEnumerable<Task<PingReply>> ScanInterface(IPAddress interfaceAddress, IPAddress ipv4NetMask)
        {
            foreach (var address in IPAddresses.GetIPAddressRange(interfaceAddress, ipv4NetMask))
            {
                yield return ScanAddress(address);
            }
        }

        private async Task<PingReply?> ScanAddress(IPAddress address)
        {
            var pingReply = await _pingClient.PingAsync(address, 8000).ConfigureAwait(false);

            // A null reply or any other status returns early and skips the MAC and DNS lookups;
            // ReadAsync discards such replies later.
            if (pingReply?.Status != System.Net.NetworkInformation.IPStatus.Success &&
                pingReply?.Status != System.Net.NetworkInformation.IPStatus.TimedOut)
                return pingReply;

            var physicalAddress = await _pingClient.LookupMacAddressAsync(address).ConfigureAwait(false);
            var dnsLookup = await _pingClient.ResolveDnsAsync(address.ToString(), 4000).ConfigureAwait(false);

            return pingReply with
            {
                PhysicalAddress = physicalAddress,
                DnsHostName = (dnsLookup as DnsLookup.Success)?.Entry.HostName
            };
        }

        protected override async Task<NetworkScanResult> ReadAsync(Nic nic)
        {
            var ipv4Address = nic.Ipv4Address ?? throw new InvalidOperationException("IPv6 addresses not supported");
            var ipv4NetMask = nic.Ipv4SubnetMask ?? throw new InvalidOperationException("IPv6 addresses not supported");

            PublishTaskStarted(BackgroundTask.ScanNetwork);
            // ToList starts every ping once and fixes the count passed to ReportProgress.
            var ipTasks = ScanInterface(ipv4Address, ipv4NetMask).ToList();
            var addresses = (await Task.WhenAll(
                ipTasks.Select(x => ReportProgress(x, ipTasks.Count))))
                .OfType<PingReply>()
                .Where(pingReply => pingReply?.Status == System.Net.NetworkInformation.IPStatus.Success ||
                                    pingReply?.Status == System.Net.NetworkInformation.IPStatus.TimedOut)
                .ToArray();

            return new NetworkScanResult(nic.Id, addresses);
        }
    }
}
