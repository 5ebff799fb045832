/*
 * Turns a WifiReader's state into a WifiConnectivity summary that sorts SSIDs into three groups:
 * connected, nearby with a saved profile, and other nearby networks. Duplicate profiles are
 * removed first. Each connected interface is then matched to a profile by name and keyed by its
 * interface id. Empty nearby SSIDs are relabelled as hidden, and the groups are built so that none
 * of them overlap.
 */
using Highway.Common.SystemReaders;
using System.Collections.Generic;
using System.Linq;

namespace Highway.Common.NetworkState
{
    public static class WifiReaderExtensions
    {
        public static WifiConnectivity ToWifiConnectivity(this WifiReader reader)
        {
            var uniqueWifiProfiles = reader.State.WiFiProfiles.DistinctBy(x => x).ToArray();

            // ToDictionary throws if two connections share an InterfaceId. A connected interface
            // whose profile name matches no profile gets a null profile.
            var interfaceConnections = reader.State.InterfaceConnections
                .Select(conn => new WifiConnection(
                    conn.InterfaceId,
                    conn.RadioOn, 
                    conn.Connected
                        ? uniqueWifiProfiles.FirstOrDefault(p => p.ProfileName == conn.ConnectedProfileName)
                        : null
                ))
                .ToDictionary(s => s.InterfaceId);

            var connectedProfiles = interfaceConnections.Values
                .Where(cs => cs.ConnectedWiFiProfile != null)
                .Select(cs => cs.ConnectedWiFiProfile
            ).ToArray();

            var connectedSsids = connectedProfiles.Select(p => p.NetworkSSID).ToArray();

            // This query is lazy, so it runs again in each Contains check and in the final Except.
            var nearbySsids = reader.State.OtherNetworks.DistinctBy(s => s).Select(MarkHidden);

            var profilesNearby = uniqueWifiProfiles
                .Where(p => !connectedSsids.Contains(p.NetworkSSID) && nearbySsids.Contains(p.NetworkSSID))
                .ToArray();

            IEnumerable<Ssid> profilesNearbySsids = profilesNearby.Select(p => p.NetworkSSID);

            return new WifiConnectivity(interfaceConnections, 
                connectedProfiles, 
                profilesNearby, 
                connectedSsids, 
                profilesNearbySsids.ToArray(),
                nearbySsids.Except(profilesNearbySsids.Concat(connectedSsids)).ToArray()
            );
        }

        /// <summary>
        /// A null or empty SSID becomes "(Hidden network)".
        /// </summary>
        private static Ssid MarkHidden(Ssid network)
        {
            if (string.IsNullOrEmpty(network))
            {
                return new Ssid("(Hidden network)");
            }
            return network;
        }
    }
}
