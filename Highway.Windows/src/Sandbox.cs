/*
 * Prints the machine's Wi-Fi and network-adapter state to the console, and queries the IPv6, IPv4,
 * DHCP and DNS details of one adapter. The Wi-Fi method runs the ManagedNativeWifi enumerations in
 * turn and writes a header line before each listing. The adapter method walks every interface from
 * GetAllNetworkInterfaces and prints its unicast and gateway addresses with their IPv6
 * classification flags. The single-adapter method assigns each result to the discard, so it writes
 * nothing.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ManagedNativeWifi;

using Console = System.Console;

namespace Highway.Windows;

public class Sandbox
{
    /// <summary>
    /// An enumeration that yields nothing leaves only its header line on the console.
    /// </summary>
    private static void PrintWiFiInfo()
    {
        Console.WriteLine("EnumerateInterfaces()");
        foreach (InterfaceInfo i in NativeWifi.EnumerateInterfaces())
        {
            Console.WriteLine($"ID: {i.Id}\tDescription: {i.Description}\tState: {i.State}");
        }
        Console.WriteLine("EnumerateInterfaceConnections()");
        foreach (InterfaceConnectionInfo i in NativeWifi.EnumerateInterfaceConnections())
        {
            Console.WriteLine($"ID: {i.Id}\tDescription: {i.Description}\tState: {i.State}\tProfileName: {i.ProfileName}\tConnectionMode: {i.ConnectionMode}\tIsConnected: {i.IsConnected}\tIsRadioOn: {i.IsRadioOn}");
        }
        Console.WriteLine("EnumerateProfiles()");
        foreach (ProfilePack pp in NativeWifi.EnumerateProfiles())
        {
            Console.WriteLine($"Interface: {pp.Interface.Description}\tProfileName: {pp.Name}\tSSID: {pp.Document.Ssid}");
        }
        Console.WriteLine("EnumerateAvailableNetworkSsids()");
        foreach (NetworkIdentifier id in NativeWifi.EnumerateAvailableNetworkSsids())
        {
            Console.WriteLine(id);
        }
        Console.WriteLine("EnumerateConnectedNetworkSsids()");
        foreach (NetworkIdentifier id in NativeWifi.EnumerateConnectedNetworkSsids())
        {
            Console.WriteLine(id);
        }
        Console.WriteLine("EnumerateBssNetworks()");
        foreach (BssNetworkPack pack in NativeWifi.EnumerateBssNetworks())
        {
            // A BSS entry may have no interface, and then "---" is printed in place of the
            // description.
            Console.WriteLine($"InterfaceDescription: {pack.Interface?.Description ?? "---"}\tBssType: {pack.BssType}\tPhyType: {pack.PhyType}\tSSID: {pack.Ssid}\tBSSID: {pack.Bssid}");
        }
        Console.WriteLine("GetWiFiNetworks()");
        foreach (AvailableNetworkPack n in NativeWifi.EnumerateAvailableNetworks())
        {
            // Unlike the SSID-only listings above, each entry here also carries its BSS type and
            // whether security is enabled.
            Console.WriteLine($"ID: {n.Interface?.Id.ToString() ?? "---"}\tSSID: {n.Ssid}\tBssType: {n.BssType}\tSecure: {n.IsSecurityEnabled}");
        }
    }
    /// <summary>
    /// No filter is applied, so every interface gets a block, whatever its type or status.
    /// </summary>
    private static void PrintNicProperties()
    {
        foreach (NetworkInterface ifc in NetworkInterface.GetAllNetworkInterfaces())
        {
            Console.WriteLine($"{ifc.Name} ({ifc.Description}):");

            IPInterfaceProperties nicProps = ifc.GetIPProperties();

            foreach (UnicastIPAddressInformation addr in nicProps.UnicastAddresses)
            {
                IPAddress? ip = addr.Address;
                // The -35 alignment left-aligns the address in 35 characters so the flag columns
                // line up; IsTemporary is simply true when the suffix origin is Random.
                Console.WriteLine(
                    $"Unicast: {ip,-35}" +
                    $"\tFamily: {ip.AddressFamily}" +
                    $"\tIsMulti: {ip.IsIPv6Multicast}" +
                    $"\tIsTerredo: {ip.IsIPv6Teredo}" +
                    $"\tIsLinkLocal: {ip.IsIPv6LinkLocal}" +
                    $"\tIsSiteLocal: {ip.IsIPv6SiteLocal}" +
                    $"\tIsUniqueLocal: {ip.IsIPv6UniqueLocal}" +
                    $"\tIsMapped: {ip.IsIPv4MappedToIPv6}" +
                    $"\tIsTemporary: {addr.SuffixOrigin == SuffixOrigin.Random}" +
                    $"\tPrefix Origin: {addr.PrefixOrigin}" +
                    $"\tSuffix Origin: {addr.SuffixOrigin}"
                );
            }

            foreach (GatewayIPAddressInformation gwAddresses in nicProps.GatewayAddresses)
            {
                IPAddress? ip = gwAddresses.Address;
                // Gateway entries expose only an address, so no prefix or suffix origin is
                // printed.
                Console.WriteLine(
                    $"Gateway: {ip,-35}" +
                    $"\tFamily: {ip.AddressFamily}" +
                    $"\tIsMulti: {ip.IsIPv6Multicast}" +
                    $"\tIsTerredo: {ip.IsIPv6Teredo}" +
                    $"\tIsLinkLocal: {ip.IsIPv6LinkLocal}" +
                    $"\tIsSiteLocal: {ip.IsIPv6SiteLocal}" +
                    $"\tIsUniqueLocal: {ip.IsIPv6UniqueLocal}" +
                    $"\tIsMapped: {ip.IsIPv4MappedToIPv6}"
                );
            }
        }
    }
    private static void GetNicProperties(NetworkInterface ifc)
    {
        IPInterfaceProperties nicProps = ifc.GetIPProperties();
        UnicastIPAddressInformationCollection unicast = nicProps.UnicastAddresses;

        // The property pattern also rejects a null element and requires an IPv6 address with a
        // router-advertised prefix and a link-layer-derived suffix.
        _ = unicast.FirstOrDefault(adr => 
            adr is { 
                Address.AddressFamily: AddressFamily.InterNetworkV6, 
                PrefixOrigin: PrefixOrigin.RouterAdvertisement, 
                SuffixOrigin: SuffixOrigin.LinkLayerAddress 
            }
        );

        // Same prefix origin with a Random suffix, but this keeps every match; ToArray forces the
        // lazy query to run.
        _ = unicast.Where( adr =>
            adr is {
                Address.AddressFamily:  AddressFamily.InterNetworkV6,
                PrefixOrigin:           PrefixOrigin.RouterAdvertisement,
                SuffixOrigin:           SuffixOrigin.Random
            }
        ).ToArray();

        // IsIPv6LinkLocal is false for IPv4 addresses, so this finds the first link-local IPv6
        // address whatever its origin.
        _ = unicast.FirstOrDefault(adr => adr.Address.IsIPv6LinkLocal);

        // The null-conditional gives null instead of throwing when the adapter has no IPv4
        // address.
        _ = unicast.FirstOrDefault(adr => adr.Address.AddressFamily == AddressFamily.InterNetwork)?.IPv4Mask;

        _ = nicProps.DhcpServerAddresses.ToArray();

        _ = nicProps.DnsAddresses;

        _ = nicProps.DnsSuffix;

        _ = nicProps.GetIPv4Properties().IsDhcpEnabled;
    }
}
