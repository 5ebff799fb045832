/*
 * Possible outcomes of contacting a known server, including proxy and server failures.
 */
namespace Highway.Common.NetworkState;

public enum KnownServerStatus
{
	Unreachable, NonSuccessProxyResponse, Reachable, ServerError
}
