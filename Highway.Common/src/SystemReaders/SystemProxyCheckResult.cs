/*
 * Immutable record holding a proxy status plus an optional proxy Uri, which defaults to null.
 */
using Highway.Common.NetworkState;
using System;

namespace Highway.Common.SystemReaders;

public record SystemProxyCheckResult(SystemProxyStatus Status, Uri? ProxyServer = null);
