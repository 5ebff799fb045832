using Microsoft.Extensions.Logging;

namespace Highway.Common.SystemReaders;

/// <remarks>
///     This is a base class that should be used to create readers for the various
///     underlying subsystems (ie WiFi, Ethernet, Firewall, etc). The job of the
///     reader is to load the relevant state and report whether it was successful.
/// </remarks>
public abstract class ReaderBase<TState>
{
    /// <summary>
    /// Returned by State while no Read has succeeded, so callers never see the unset value.
    /// </summary>
    private readonly TState _defaultState;
    private readonly ILogger<ReaderBase<TState>> _logger;
    /// <summary>
    /// Left unchanged when Read throws, so State keeps the last successful result, or the default
    /// if there has never been one.
    /// </summary>
    private TState? _state;

    protected ReaderBase(ILogger<ReaderBase<TState>> logger, TState defaultState)
    {
        _logger = logger;
        _defaultState = defaultState;
    }

    /// <remarks>
    ///     Performs the logic that loads necessary values. A default
    ///     constructor instance is constructed prior to calling this function
    ///     to allow access to values even if an exception occurs during the
    ///     loading process.
    /// </remarks>
    protected abstract TState Read();

    /// <summary>
    ///     This is the current state as captured at the last attempt to load the underlying
    ///     system settings.
    /// </summary>
    /// <remarks>
    ///     Note that in circumstances where the reader is constructed, but the underlying
    ///     system API is undirectional and doesn't support reloading the underlying settings,
    ///     reload would require constructing a new instance of the reader.
    /// </remarks>

    public TState State => _state ?? _defaultState;
    /// <summary>
    /// Exposed so subclasses can log under the base category.
    /// </summary>
    protected ILogger<ReaderBase<TState>> Logger => _logger;

    /// <remarks>
    ///     This method is provided to allow for re-reading the underlying settings as needed.
    /// </remarks>
    public bool Load()
    {
        // Any exception from Read is logged and turned into false. It never reaches the caller.
        try
        {
            Logger.LogDebug("Initializing reader for {serviceName}", typeof(TState).Name);
            _state = Read();
            return true;
        }
        catch (Exception exception)
        {
            Logger.LogCritical("Error initializing reader for {typeName}: {exception}", typeof(TState).Name, exception);
            return false;
        }
    }
}
