/*
 * Whether the system proxy is set and, if set, reachable or down.
 */
namespace Highway.Common.NetworkState;

public enum SystemProxyStatus
{
	Reachable, Down, NotSet
}
