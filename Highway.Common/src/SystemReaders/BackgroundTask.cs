/*
 * Names the background jobs: network scan, WAN, email service and filter checks.
 */
namespace Highway.Common.SystemReaders;

public enum BackgroundTask
{
	ScanNetwork, CheckWan, CheckEmailServices, CheckFilter
}
