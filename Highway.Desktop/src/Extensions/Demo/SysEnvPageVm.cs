/*
 * Loads the user-level and machine-level environment variables into two bindable collections when
 * RunCommand executes. Run marks RunCommandState as Running, replaces both collections, then marks
 * it Completed. Exceptions thrown by the command go to the base class's OnError handler with a
 * fixed message.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Reactive;
using Microsoft.Extensions.Logging;
using Highway.Desktop.Pages;
using Highway.Desktop.Utilities;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Highway.Desktop.Extensions.Demo;

public class SysEnvPageVm : ViewModelBase, IPageVm
{
    private readonly ILogger<SysEnvPageVm> _logger;

    [Reactive]
    public ObservableCollection<SysEnvItem> UserVariables { get; set; } = new();

    [Reactive]
    public ObservableCollection<SysEnvItem> SystemVariables { get; set; } = new();

    public ReactiveCommand<Unit, Unit> RunCommand { get; }

    public ReactiveCommand<Unit, Unit> EmailReportCommand { get; }

    public SysEnvPageVm( ILogger<SysEnvPageVm> logger )
        : base(logger)
    {
        _logger = logger;

        RunCommand = ReactiveCommand.Create(Run);
        // Failures raised while Run executes are delivered to ThrownExceptions, so this
        // subscription is where they get handled.
        RunCommand.ThrownExceptions.Subscribe(OnError("Failed to get system environment variables"));
    }

    private void Run()
    {
        RunCommandState = RunCommandState.Running;

        // New collection instances are assigned rather than refilled, so the change notifications
        // from [Reactive] let bound views pick them up.
        UserVariables = GetVariables(EnvironmentVariableTarget.User).ToObservableCollection();
        SystemVariables = GetVariables(EnvironmentVariableTarget.Machine).ToObservableCollection();

        RunCommandState = RunCommandState.Completed;
    }

    private IEnumerable<SysEnvItem> GetVariables( EnvironmentVariableTarget target )
    {
        // GetEnvironmentVariables returns a non-generic IDictionary, hence the Cast; the query
        // stays lazy until ToObservableCollection enumerates it.
        return Environment.GetEnvironmentVariables(target)
            .Cast<DictionaryEntry>()
            .Select(variable => new SysEnvItem(variable.Key, variable.Value));
    }
}
