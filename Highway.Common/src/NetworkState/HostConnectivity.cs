/*
 * Checks whether a host and TCP port can be reached and reports the outcome as a
 * HostConnectivityStatus variant. The hostname path resolves the name through the ping client with
 * a limit of 5000, then passes the first resolved address to the IP path. The IP path opens a test
 * socket on that address and port with the same limit. Expected failures come back as status
 * values; an unmatched result throws.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Highway.Common.NetIO;
using Microsoft.Extensions.Logging;

namespace Highway.Common.NetworkState;

public class HostConnectivity
{
    private readonly ILogger<HostConnectivity> logger;
    private readonly IPingClient pingClient;
    private readonly ITcpClient tcpClient;

    public HostConnectivity(ILogger<HostConnectivity> logger, IPingClient pingClient, ITcpClient tcpClient)
    {
        this.logger = logger;
        this.pingClient = pingClient;
        this.tcpClient = tcpClient;
    }

    public async Task<HostConnectivityStatus> AttemptHostReachability(string hostname, ushort port)
    {
        // The Uri constructor throws on a hostname it cannot parse, before any lookup; only
        // uri.Host is resolved, while logs use the raw hostname.
        var uri = new Uri($"http://{hostname}:{port}/");
        var dns = await this.pingClient.ResolveDnsAsync(uri.Host, 5000);

        switch (dns)
        {
            case DnsLookup.SocketError dnsError:
                this.logger.LogInformation("Failed to resolve {host} to a valid IP.", hostname);
                return new HostConnectivityStatus.DnsLookupFailure($"Error code {(int)dnsError.Error}: {dnsError.Reason}");
            case DnsLookup.Timeout dnsTimeout:
                this.logger.LogInformation("Failed to resolve {host} to a valid IP.", hostname);
                return new HostConnectivityStatus.DnsLookupFailure(dnsTimeout.Reason);
            // A success with an empty address list matches no case and reaches default, so it
            // throws instead of returning a status.
            case DnsLookup.Success {
                    Entry.AddressList.Length: > 0
                } dnsSuccess:
            {
                // Only the first address is tried; a host resolving to two addresses is judged by
                // the first alone.
                var address = dnsSuccess.Entry.AddressList[0];
                
                return await this.AttemptIpAddressReachability(address, port);
            }
            default:
                throw new SwitchExpressionException(dns);
        }
    }

    public async Task<HostConnectivityStatus> AttemptIpAddressReachability(IPAddress ipAddress, ushort port)
    {
        var socketTest = await this.tcpClient.CheckSocket(ipAddress.ToString(), port, 5000);

        switch (socketTest)
        {
            case SocketTest.Failure socketFailure:
                this.logger.LogInformation("Opening a socket on port {port} failed.", port);
                // The numeric error code and reason are folded into one message alongside the
                // tested address.
                return new HostConnectivityStatus.PortConnectionFailure(ipAddress, $"Error code {(int)socketFailure.Error}: {socketFailure.Reason}");
            case SocketTest.Timeout socketTimeout:
                this.logger.LogInformation("Opening a socket on port {port} timed out.", port);
                return new HostConnectivityStatus.PortConnectionFailure(ipAddress, socketTimeout.Reason);
            case SocketTest.Success:
                this.logger.LogInformation("Port {port} is open.", port);
                // Only this case yields HostConnectivityOk, carrying the address that was actually
                // tested.
                return new HostConnectivityStatus.HostConnectivityOk(ipAddress);
            default:
                throw new SwitchExpressionException(socketTest);
        }
    }
}
