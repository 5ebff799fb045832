/*
 * Compares DnsLookup results by value: only results of the same kind match, successes by their
 * address lists, socket errors by error code, and any two timeouts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Highway.Common.NetIO;

namespace Highway.Common.Utilities;

public class DnsLookupComparer : IEqualityComparer<DnsLookup>
{
	public static DnsLookupComparer Instance { get; } = new DnsLookupComparer();

	private static bool IPHostEntryEquals(IPHostEntry x, IPHostEntry y)
	{
		if (ReferenceEquals(x, y))
		{
			return true;
		}

		if (x is null)
		{
			return false;
		}

		if (y is null)
		{
			return false;
		}

		// SequenceEqual is order-sensitive, so the same addresses in a different order are
		// unequal.
		return
			x.GetType() == y.GetType() &&
			x.AddressList.SequenceEqual(y.AddressList);
	}

	private static int IPHostEntryHashCode(IPHostEntry? entry)
	{
		if (entry is null)
		{
			return 0;
		}

		// XOR ignores order, so equal lists still hash equally; duplicate pairs cancel, e.g. [A,
		// A] hashes to 0.
		return entry.AddressList.Aggregate(
			0,
			(current, addr) => current ^ addr.GetHashCode()
		);
	}

	/// <summary>
	/// Mixed kinds fall to the default arm and are unequal.
	/// </summary>
	public bool Equals(DnsLookup? x, DnsLookup? y) => (x, y) switch
	{
		(DnsLookup.Success xOk, DnsLookup.Success yOk) => IPHostEntryEquals(xOk.Entry, yOk.Entry),
		(DnsLookup.SocketError xSock, DnsLookup.SocketError ySock) => xSock.Error == ySock.Error,
		(DnsLookup.Timeout, DnsLookup.Timeout) => true,
		_ => false,
	};

	public int GetHashCode([DisallowNull] DnsLookup entry) => entry switch
	{
		DnsLookup.Success ok => IPHostEntryHashCode(ok.Entry),
		DnsLookup.SocketError sock => sock.Error.GetHashCode(),
		DnsLookup.Timeout => 0,
		_ => 0,
	};
}
