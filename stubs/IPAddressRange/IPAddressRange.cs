// Stand-in for the IPAddressRange package (namespace NetTools), which the registry does not serve.
// Written for this project from its two callers: only the members they use.
using System.Collections;
using System.Net;

namespace NetTools;

/// <summary>
/// The addresses from Begin to End, both included, in order.
/// </summary>
public class IPAddressRange : IEnumerable<IPAddress>
{
    public IPAddress Begin { get; }

    public IPAddress End { get; }

    public IPAddressRange(IPAddress begin, IPAddress end)
    {
        Begin = begin;
        End = end;
    }

    /// <summary>
    /// The whole network of baseAddress with a prefix of maskLength bits.
    /// </summary>
    public IPAddressRange(IPAddress baseAddress, int maskLength)
    {
        var bits = baseAddress.GetAddressBytes().Length * 8;
        var hostMask = maskLength >= bits ? UInt128.Zero : UInt128.MaxValue >> (128 - bits + maskLength);
        var network = ToNumber(baseAddress) & ~hostMask;
        Begin = ToAddress(network, bits);
        End = ToAddress(network | hostMask, bits);
    }

    /// <summary>
    /// The number of leading one bits of a subnet mask, e.g. 24 for 255.255.255.0.
    /// </summary>
    public static int SubnetMaskLength(IPAddress subnetMask)
    {
        var bits = subnetMask.GetAddressBytes().Length * 8;
        var mask = ToNumber(subnetMask) << (128 - bits);
        var length = (int)UInt128.LeadingZeroCount(~mask);
        if (length < bits && mask << length != 0)
            throw new ArgumentException($"{subnetMask} is not a subnet mask.", nameof(subnetMask));
        return Math.Min(length, bits);
    }

    public IEnumerator<IPAddress> GetEnumerator()
    {
        var bits = Begin.GetAddressBytes().Length * 8;
        var end = ToNumber(End);
        for (var current = ToNumber(Begin); current <= end; current++)
        {
            yield return ToAddress(current, bits);
            if (current == UInt128.MaxValue)
                yield break;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private static UInt128 ToNumber(IPAddress address) =>
        address.GetAddressBytes().Aggregate(UInt128.Zero, (number, b) => number << 8 | b);

    private static IPAddress ToAddress(UInt128 number, int bits)
    {
        var bytes = new byte[bits / 8];
        for (var i = bytes.Length - 1; i >= 0; i--, number >>= 8)
            bytes[i] = (byte)number;
        return new IPAddress(bytes);
    }
}
