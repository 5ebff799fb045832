using Microsoft.Extensions.Logging;

namespace Highway.Common.SystemReaders;

/// <remarks>
///     This is a base class that should be used to create readers for the various
///     underlying subsystems (ie WiFi, Ethernet, Firewall, etc) for networking API's
///     that require network access to build the state value.
///     <para>
///         This version requires arguments be passed to the read function.
///     </para>
/// </remarks>
public abstract class LazyReaderBase<TArg, TState> : ProgressReporter
{
    private readonly ILogger<LazyReaderBase<TArg, TState>> _logger;

    protected LazyReaderBase(ILogger<LazyReaderBase<TArg, TState>> logger)
    {
        _logger = logger;
    }

    /// <remarks>
    ///     Performs the logic that loads necessary values. A default
    ///     constructor instance is constructed prior to calling this function
    ///     to allow access to values even if an exception occurs during the
    ///     loading process.
    /// </remarks>
    protected abstract Task<TState> ReadAsync(TArg arg);

    protected ILogger<LazyReaderBase<TArg, TState>> Logger => _logger;

    /// <remarks>
    ///     This method is provided to allow for re-reading the underlying settings as needed.
    /// </remarks>
    public async Task<TState?> Load(TArg arg)
    {
        // Same flow as the no-argument reader, except the argument is passed through to ReadAsync.
        ResetCounters();
        try
        {
            Logger.LogDebug("Initializing reader for {serviceName}", typeof(TState).Name);
            var result = await ReadAsync(arg).ConfigureAwait(false);
            // Skipped when ReadAsync throws, so a failed load never publishes 100.
            CompleteProgress();
            return result;
        }
        catch (Exception exception)
        {
            Logger.LogCritical("Error initializing reader for {typeName}: {exception}", typeof(TState).Name, exception);
            // Returns default for TState on any exception. The exception is logged and not
            // rethrown.
            return default;
        }
    }
}
