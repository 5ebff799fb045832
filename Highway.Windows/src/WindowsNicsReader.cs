/*
 * Fills in the Windows-specific adapter details the base NicsReader asks for, combining
 * System.Net.NetworkInformation data with values from the TCP/IP registry keys. An adapter's Id
 * opens its subkey under Tcpip\Parameters\Interfaces and is compared with the ServiceName GUIDs
 * under NetworkCards. Each method opens its registry keys and disposes them before returning.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Highway.Common.SystemReaders;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace Highway.Windows;

public class WindowsNicsReader(ILogger<WindowsNicsReader> logger) : NicsReader(logger)
{
    /// <summary>
    /// Opens a new handle on every access and throws rather than returning null when the key is
    /// missing.
    /// </summary>
    private static RegistryKey RegKeySystemInterfaces => Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces") ?? throw new KeyNotFoundException("Required registry key is missing");
    
    /// <summary>
    /// A missing interface subkey, a missing value or a non-DWORD value all count as DHCP disabled.
    /// </summary>
    private static bool IsDhcpEnabled(string interfaceId)
    {
        using RegistryKey interfaces = RegKeySystemInterfaces;
        using RegistryKey? interfaceKey = interfaces.OpenSubKey(interfaceId);
        object? enableDhcp = interfaceKey?.GetValue("EnableDHCP");
        if (enableDhcp is int i)
        {
            return i == 1;
        }
        return false;
    }

    protected override Ipv6Properties GetIpv6Properties(NetworkInterface ifc)
    {
        var unicastAddresses = ifc.GetIPProperties().UnicastAddresses.WhereFamilyIs(AddressFamily.InterNetworkV6).ToList();
        // The address with a router-advertised prefix and a link-layer-derived suffix is taken;
        // null when none matches.
        IPAddress? linkLocalIp = unicastAddresses.FirstOrDefault(adr => adr != null && adr.PrefixOrigin == PrefixOrigin.RouterAdvertisement && adr.SuffixOrigin == SuffixOrigin.LinkLayerAddress)?.Address;
        // Lazy: the filter runs when Ipv6Properties enumerates it, over the list already
        // materialised above.
        IEnumerable<IPAddress> dynamicIps = unicastAddresses.Where(adr => adr != null && adr.PrefixOrigin == PrefixOrigin.RouterAdvertisement && adr.SuffixOrigin == SuffixOrigin.Random).Select(adr => adr.Address);

        return new Ipv6Properties(linkLocalIp, dynamicIps);
    }

    protected override DhcpProperties GetDhcpProperties(NetworkInterface ifc)
    {
        var nicProps = ifc.GetIPProperties();
        var unicastAddressIpV4 = nicProps.UnicastAddresses.WhereFamilyIs(AddressFamily.InterNetwork).FirstOrDefault();

        bool      hwDhcpEnabled = IsDhcpEnabled(ifc.Id);
        // Checking IPv4 support first keeps GetIPv4Properties from being called on an adapter
        // without IPv4.
        bool      apipaEnabled  = ifc.Supports(NetworkInterfaceComponent.IPv4) && nicProps.GetIPv4Properties().IsAutomaticPrivateAddressingEnabled;
        // The lifetime counts seconds from now, so 3600 read at 10:00 gives 11:00 local time; null
        // only when there is no IPv4 address.
        DateTime? ipLeaseExpire = unicastAddressIpV4 is { DhcpLeaseLifetime: var lifeTime } ? DateTime.Now + TimeSpan.FromSeconds(lifeTime) : null;
        var       servers       = nicProps.DhcpServerAddresses;

        return new DhcpProperties(hwDhcpEnabled, apipaEnabled, ipLeaseExpire, servers);
    }

    protected override bool IsPhysicalNetworkInterface(NetworkInterface ifc)
    {
        using var cardKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkCards") ?? throw new KeyNotFoundException("Required registry key is missing");
        // Each card's ServiceName must be a non-null GUID string; Guid.Parse accepts the braced
        // form.
        IEnumerable<Guid> guids = cardKey.GetSubKeyNames().Select(k => { using RegistryKey card = cardKey.OpenSubKey(k)!; return card.GetValue("ServiceName"); }).Select(s => (string) s!).Select(Guid.Parse);
        // Comparing parsed GUIDs ignores brace and letter-case differences between the registry
        // and the Id.
        return guids.Contains(Guid.Parse(ifc.Id));
    }

    protected override IPAddress[] GetStaticallyAssignedDnsServers(string interfaceId)
    {
        using RegistryKey interfaces = RegKeySystemInterfaces;
        using RegistryKey? adapterKey = interfaces.OpenSubKey(interfaceId);
        // NameServer entries come before ProfileNameServer ones; a missing adapter key gives an
        // empty array.
        return RegConcatDnsServers(adapterKey?.GetValue("NameServer")).Concat(RegConcatDnsServers(adapterKey?.GetValue("ProfileNameServer"))).ToArray();
    }

    internal static IEnumerable<IPAddress> RegConcatDnsServers(object? regValue)
    {
        // Null, non-string or empty values give no servers.
        if (regValue is not string regValueString || regValueString.Length <= 0)
        {
            return [];
        }

        // A two-entry comma list gives two addresses; the sequence is lazy, so IPAddress.Parse
        // runs when it is enumerated.
        return regValueString.Split(',').Select(IPAddress.Parse);
    }
}
