/*
 * Classifies network interfaces as Ethernet, Wi-Fi, mobile broadband or other.
 */
namespace Highway.Common.SystemReaders;

public enum NicType
{
	Ethernet, Wifi, MobileBroadband, Other
}
