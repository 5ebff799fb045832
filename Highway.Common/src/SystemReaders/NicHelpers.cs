/*
 * Extension helpers that filter collections of interface address entries by a test on each entry's
 * IPAddress.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Highway.Common.SystemReaders
{
	public static class NicHelpers
	{
		/// <summary>
		/// Shadows Enumerable.Where for these types, so predicates see the bare IPAddress rather
		/// than the wrapping entry.
		/// </summary>
		private static IEnumerable<T> Where<T>(this IEnumerable<T> addressCollection, Func<IPAddress, bool> predicate)
			where T : IPAddressInformation
		{
			return Enumerable.Where(addressCollection, adr => predicate(adr.Address));
		}

		internal static T? FirstOrDefault<T>(this IEnumerable<T> addressCollection, Func<IPAddress, bool> predicate)
			where T : IPAddressInformation
		{
			return addressCollection.Where(predicate).FirstOrDefault();
		}

		public static IEnumerable<T> WhereFamilyIs<T>(this IEnumerable<T> addressCollection, AddressFamily addressFamily)
			where T : IPAddressInformation
		{
			// The lambda binds to the private Where, so this compares each entry's
			// Address.AddressFamily.
			return addressCollection.Where(adr => adr.AddressFamily == addressFamily);
		}
	}
}
