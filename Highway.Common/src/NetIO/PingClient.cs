using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace Highway.Common.NetIO;

public class PingClient : IPingClient
{
    private readonly ILogger<PingClient> _logger;

    public PingClient(ILogger<PingClient> logger)
    {
        _logger = logger;
    }

    public Task<PingReply> PingAsync(IPAddress address, int msTimeout = 4000)
        => Send(address.ToString(), ping => ping.SendPingAsync(address, msTimeout));

    public Task<PingReply> PingAsync(string hostname, int msTimeout = 4000)
        => Send(hostname, ping => ping.SendPingAsync(hostname, msTimeout));

    /// <summary>
    /// A ping that can't be sent at all (a name that doesn't resolve, no permission) is reported as
    /// an Unknown status instead of throwing, so one bad address doesn't fail a whole scan.
    /// </summary>
    private async Task<PingReply> Send(string target, Func<Ping, Task<System.Net.NetworkInformation.PingReply>> send)
    {
        using var ping = new Ping();
        try
        {
            var reply = await send(ping).ConfigureAwait(false);
            // A reply that timed out has no address of its own (0.0.0.0): it carries the pinged one.
            var address = reply.Address.Equals(IPAddress.Any) && IPAddress.TryParse(target, out var pinged) ? pinged : reply.Address;
            return new PingReply(address, reply.Status,
                reply.Status == IPStatus.Success ? reply.RoundtripTime : null);
        }
        catch (PingException exception)
        {
            _logger.LogInformation("Ping of {target} failed: {error}", target, exception.InnerException?.Message ?? exception.Message);
            return new PingReply(IPAddress.TryParse(target, out var address) ? address : IPAddress.None, IPStatus.Unknown, null);
        }
    }

    public async Task<DnsLookup> ResolveDnsAsync(string hostnameOrAddress, int msTimeout = 4000)
    {
        try
        {
            // An address is looked up in reverse, which gives the host name of that address.
            var entry = await Dns.GetHostEntryAsync(hostnameOrAddress).WaitAsync(TimeSpan.FromMilliseconds(msTimeout)).ConfigureAwait(false);
            return new DnsLookup.Success(entry);
        }
        catch (SocketException exception)
        {
            _logger.LogDebug("DNS lookup of {host} failed: {error}", hostnameOrAddress, exception.Message);
            return new DnsLookup.SocketError(exception.SocketErrorCode, exception.Message);
        }
        catch (TimeoutException)
        {
            return new DnsLookup.Timeout($"DNS lookup of {hostnameOrAddress} timed out after {msTimeout} ms.");
        }
    }

    /// <summary>
    /// Reads the operating system's neighbour (ARP) table; an address that isn't in it gives
    /// PhysicalAddress.None.
    /// </summary>
    public async Task<PhysicalAddress> LookupMacAddressAsync(IPAddress address)
    {
        if (OperatingSystem.IsWindows())
        {
            var mac = new byte[6];
            var length = mac.Length;
            // SendARP answers from the neighbour table, asking the network only when the entry is
            // missing.
            return SendARP(BitConverter.ToUInt32(address.GetAddressBytes()), 0, mac, ref length) == 0
                ? new PhysicalAddress(mac[..length])
                : PhysicalAddress.None;
        }

        // /proc/net/arp: "IP address  HW type  Flags  HW address  Mask  Device"; flags 0x0 is an
        // incomplete entry.
        var lines = await File.ReadAllLinesAsync("/proc/net/arp").ConfigureAwait(false);
        var entry = lines.Skip(1)
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .FirstOrDefault(columns => columns.Length >= 4 && columns[0] == address.ToString() && columns[2] != "0x0");
        return entry is null ? PhysicalAddress.None : PhysicalAddress.Parse(entry[3]);
    }

    [DllImport("iphlpapi.dll")]
    private static extern int SendARP(uint destIp, uint srcIp, byte[] macAddress, ref int macAddressLength);
}
