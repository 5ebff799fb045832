/*
 * Three-level result of a test item: success, alert or error.
 */
namespace Highway.Common.NetworkState;

public enum TestItemStatus
{
	Success,
	Alert,
	Error
}
