/*
 * Base view model that supplies activation, a shared RunCommandState, and error handling that
 * sends exceptions to the shared Errors interaction. The Try helpers catch exceptions and return a
 * fallback value, and OnError builds ThrownExceptions handlers for commands.
 */
using System.Reactive.Linq;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Highway.Desktop.Pages;

public class ViewModelBase : ReactiveObject, IActivatableViewModel
{
    private readonly ILogger _logger;
    public ViewModelBase(ILogger logger)
    {
        _logger = logger;
        Activator = new ViewModelActivator();
    }

    public ViewModelActivator Activator { get; }

    [Reactive]
    public RunCommandState RunCommandState { get; protected set; }

    public void Try(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            // Subscribe starts the interaction; this synchronous path does not wait for its
            // outcome.
            Utilities.Interactions.Errors.Handle(ex).Subscribe();
        }
    }

    public T Try<T>(Func<T> f, T defaultValue)
    {
        try
        {
            return f();
        }
        catch (Exception ex)
        {
            Utilities.Interactions.Errors.Handle(ex).Subscribe();
            return defaultValue;
        }
    }

    public async Task Try(Task task)
    {
        try
        {
            // The task is already running, so awaiting here only observes its result or exception;
            // the async variants also wait for the interaction to finish.
            await task;
        }
        catch (Exception ex)
        {
            await Utilities.Interactions.Errors.Handle(ex);
        }
    }

    public async Task<T> Try<T>(Task<T> task, T defaultValue)
    {
        try
        {
            return await task;
        }
        catch (Exception ex)
        {
            await Utilities.Interactions.Errors.Handle(ex);
            return defaultValue;
        }
    }

    protected Action<Exception> OnError(string errorMessage)
    {
        return exception =>
        {
            _logger.LogError(exception, "Error processing user action: {errorMessage}", errorMessage);
            // Resets the state so the page leaves Running after a failed command.
            RunCommandState = RunCommandState.Pending;
            Utilities.Interactions.Errors.Handle(exception).Subscribe();
        };
    }
}
