/*
 * States of a proxy redirector: missing, upgradable, stopped, or Ok.
 */
namespace Highway.Common.NetworkState;

public enum ProxyRedirectorStatus
{
	NotInstalled,
	UpgradeAvailable,
	NotRunning,
	Ok
}
