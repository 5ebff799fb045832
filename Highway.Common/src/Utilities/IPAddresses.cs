using System.Net;
using System.Net.Sockets;
using NetTools;

namespace Highway.Common.Utilities;

public static class IPAddresses
{
	public static IPAddressRange GetIPAddressRange(this IPAddress ipAddress, IPAddress subnetMask)
	{
		var maskLength = IPAddressRange.SubnetMaskLength(subnetMask);
		var allAddresses = new IPAddressRange(ipAddress.GetBaseAddress(subnetMask), maskLength);

		// A network of one or two addresses (an IPv4 /31 or /32) has no base or broadcast address to
		// exclude (RFC 3021): all its addresses are hosts.
		return maskLength >= subnetMask.GetAddressBytes().Length * 8 - 1
			? allAddresses
			: allAddresses.ExcludeNetworkBaseAndBroadcastAddresses();
	}

	static IPAddressRange ExcludeNetworkBaseAndBroadcastAddresses(this IPAddressRange range)
	{
		// Exclude the base address (.0)
		var beginBytes = range.Begin.GetAddressBytes();
		var beginLength = beginBytes.Length;
		// Only the last byte is incremented; it cannot wrap, as /31 and /32 ranges are kept whole.
		beginBytes[beginLength - 1] += 1;

		// Exclude the broadcast address (.255) for IPv4 addresses
		var endBytes = range.End.GetAddressBytes();
		// IPv6 has no broadcast address, so only IPv4 lowers the end address.
		if (range.End.AddressFamily == AddressFamily.InterNetwork)
		{
			var endLength = endBytes.Length;
			endBytes[endLength - 1] -= 1;
		}

		return new IPAddressRange(new IPAddress(beginBytes), new IPAddress(endBytes));
	}

	static IPAddress GetBaseAddress(this IPAddress address, IPAddress subnetMask)
	{
		var addressBytes = address.GetAddressBytes();
		var maskBytes = subnetMask.GetAddressBytes();
		var subnetAddressBytes = new byte[addressBytes.Length];

		// ANDs each byte with the mask; the mask must have the same family and byte length as the
		// address.
		for (int i = 0; i < addressBytes.Length; i++)
		{
			subnetAddressBytes[i] = (byte)(addressBytes[i] & maskBytes[i]);
		}

		return new IPAddress(subnetAddressBytes);
	}

	/// <summary>
	/// RFC 1918 Private IPv4 network ranges and the RFC 3927 link-local range.
	/// </summary>
	static IPNetwork[] PrivateNetworks { get; } = new[]
	{
		IPNetwork.Parse("10.0.0.0/8"),
		IPNetwork.Parse("172.16.0.0/12"),
		IPNetwork.Parse("192.168.0.0/16"),
		IPNetwork.Parse("169.254.0.0/16")
	};

	/// <summary>
	/// Tests if address is routable on public internet or not.
	/// </summary>
	/// <param name="address">IP Address to test.</param>
	public static bool IsPubliclyRoutable(this IPAddress address)
	{
		if (IPAddress.IsLoopback(address))
		{
			return false;
		}

		// For native IPv6, only link-local, site-local, unique-local and multicast count as
		// non-routable.
		if (address is { AddressFamily: AddressFamily.InterNetworkV6, IsIPv4MappedToIPv6: false })
		{
			return !(address.IsIPv6LinkLocal ||
				address.IsIPv6SiteLocal ||
				address.IsIPv6UniqueLocal ||
				address.IsIPv6Multicast);
		}

		// IPv4-mapped IPv6 is unwrapped so the IPv4 private ranges apply to it.
		var ipv4Addr = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
		return !PrivateNetworks.Any((x) => x.Contains(ipv4Addr));
	}

	public static IComparer<IPAddress> Comparer => new IpAddressComparer();

	private class IpAddressComparer : IComparer<IPAddress>
	{
		public int Compare(IPAddress? x, IPAddress? y)
		{
			// The IPv6 check runs before the null checks, so an IPv6 operand throws even when the
			// other side is null.
			if (x?.AddressFamily == AddressFamily.InterNetworkV6 || y?.AddressFamily == AddressFamily.InterNetworkV6)
			{
				throw new InvalidOperationException("IPv6 addresses not supported");
			}

			// Both are null or the same object
			if (ReferenceEquals(x, y))
			{
				return 0;
			}

			// A null value is considered less than non-null
			if (y is null)
			{
				return 1;
			}

			if (x is null)
			{
				return -1;
			}

			// The bytes are compared in network order, so this sorts in dotted-quad order.
			return x.GetAddressBytes().AsSpan().SequenceCompareTo(y.GetAddressBytes());
		}
	}
}
