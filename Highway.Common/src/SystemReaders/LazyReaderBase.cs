using Microsoft.Extensions.Logging;

namespace Highway.Common.SystemReaders;

/// <remarks>
///     This is a base class that should be used to create readers for the various
///     underlying subsystems (ie WiFi, Ethernet, Firewall, etc) for networking API's
///     that require network access to build the state value.
/// </remarks>
public abstract class LazyReaderBase<TState> : ProgressReporter
{
    /// <summary>
    /// Unlike ReaderBase, this keeps no state. Each Load returns a fresh result.
    /// </summary>
    private readonly ILogger<LazyReaderBase<TState>> _logger;

    protected LazyReaderBase(ILogger<LazyReaderBase<TState>> logger)
    {
        _logger = logger;
    }

    /// <remarks>
    ///     Performs the logic that loads necessary values. A default
    ///     constructor instance is constructed prior to calling this function
    ///     to allow access to values even if an exception occurs during the
    ///     loading process.
    /// </remarks>
    protected abstract Task<TState> ReadAsync();

    protected ILogger<LazyReaderBase<TState>> Logger => _logger;

    /// <remarks>
    ///     This method is provided to allow for re-reading the underlying settings as needed.
    /// </remarks>
    public async Task<TState?> Load()
    {
        // Clears counts left over from an earlier Load, so percentages restart from zero.
        ResetCounters();
        try
        {
            Logger.LogDebug("Initializing reader for {serviceName}", typeof(TState).Name);
            var result = await ReadAsync().ConfigureAwait(false);
            // Runs only on success. After a failure, listeners never receive 100.
            CompleteProgress();
            return result;
        }
        catch (Exception exception)
        {
            Logger.LogCritical("Error initializing reader for {typeName}: {exception}", typeof(TState).Name, exception);
            // On failure the caller gets default for TState, which is null for reference types, in
            // place of an exception.
            return default;
        }
    }
}
