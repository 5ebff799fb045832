/*
 * Immutable record that pairs an interface identifier with an array of PingReply values.
 */
using Highway.Common.NetIO;

namespace Highway.Common.SystemReaders;

public record NetworkScanResult(string InterfaceId, PingReply[] ValidAddresses);
