/*
 * Runs one connectivity check and turns its four parts into status buttons the page shows, each
 * with a details flyout. Run clears the previous result, checks, then fills the four items before
 * setting CheckResult, which gates the e-mail report; selecting an item toggles which result the
 * flyout shows. Errors from all three commands are passed to OnError.
 */
using System.Net.Mail;
using System.Reactive;
using System.Reactive.Linq;
using Highway.Common.NetworkState;
using Highway.Common.Reports;
using Highway.Desktop.Utilities;
using Highway.Desktop.Views;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Highway.Desktop.Pages;

/// <summary>
/// The four results of the connection test, from the local network outwards.
/// </summary>
public enum ConnectionTestItem
{
    Lan,
    Wan,
    Email,
    Filter
}

/// <summary>
/// Page view model that checks the local network, internet access, e-mail services and web
/// filtering in one run and shows each result with its details.
/// </summary>
public class ConnectionTestPageVm : ViewModelBase, IPageVm
{
    private readonly DeviceConnectivity _deviceConnectivity;

    /// <summary>
    /// Null until a run finishes; the e-mail report command is enabled only while it is set.
    /// </summary>
    [Reactive]
    public ConnectivityCheckResult? CheckResult { get; private set; }

    [Reactive]
    public StatusItemViewModel? LanCheck { get; private set; }

    [Reactive]
    public StatusItemViewModel? WanCheck { get; private set; }

    [Reactive]
    public StatusItemViewModel? EmailCheck { get; private set; }

    [Reactive]
    public StatusItemViewModel? FilterCheck { get; private set; }

    /// <summary>
    /// None, with a null key, means no flyout is open.
    /// </summary>
    [Reactive]
    public SelectedTestItem<ConnectionTestItem> SelectedTestItem { get; private set; } = SelectedTestItem<ConnectionTestItem>.None;

    /// <summary>
    /// The name and progress of the check that is running.
    /// </summary>
    public TaskProgressVm TaskProgress { get; }

    public ReactiveCommand<Unit, Unit> RunCommand { get; }
    public ReactiveCommand<Unit, Unit> EmailReportCommand { get; }
    public ReactiveCommand<ConnectionTestItem, Unit> SelectTestItemCommand { get; }

    [ObservableAsProperty] public bool ShowEmailReportButton { get; }

    public ConnectionTestPageVm(ILogger<ConnectionTestPageVm> logger, DeviceConnectivity deviceConnectivity)
        : base(logger)
    {
        _deviceConnectivity = deviceConnectivity;
        TaskProgress = new TaskProgressVm(deviceConnectivity);

        RunCommand = ReactiveCommand.CreateFromTask(RunAsync);
        // Subscribing keeps a failed run from reaching ReactiveUI's default exception handler,
        // which would otherwise rethrow it.
        RunCommand.ThrownExceptions.Subscribe(OnError("Failed to run connection test"));

        EmailReportCommand = ReactiveCommand.Create(SendEmail, this.WhenAnyValue(x => x.CheckResult).Select(x => x is not null));
        EmailReportCommand.ThrownExceptions.Subscribe(OnError("Failed to compose email with connection test results"));

        SelectTestItemCommand = ReactiveCommand.Create<ConnectionTestItem>(SelectTestItem);
        SelectTestItemCommand.ThrownExceptions.Subscribe(OnError("Failed to load test result details"));

        // The report button shows after any finished run, with or without a local network.
        this
            .WhenAnyValue(x => x.RunCommandState)
            .Select(x => x is RunCommandState.Completed or RunCommandState.NoNetwork)
            .ToPropertyEx(this, vm => vm.ShowEmailReportButton, false);
    }

    private async Task RunAsync()
    {
        RunCommandState = RunCommandState.Running;
        // Clearing CheckResult first disables the report command for the whole run, so a stale
        // result can't be sent while the new one is pending.
        CheckResult = null;
        SelectedTestItem = SelectedTestItem<ConnectionTestItem>.None;

        _deviceConnectivity.Refresh();
        var result = await _deviceConnectivity.CheckBasicConnectivity();

        LanCheck = ToStatusItem("Local network", result.LanStatus.Details);
        WanCheck = ToStatusItem("Internet access", result.WanStatus.Details(result));
        EmailCheck = ToStatusItem("Email services", result.EmailStatus.Details(result));
        FilterCheck = ToStatusItem("Web filtering", result.FilterStatus.Details(result));
        // Set last, after all four items exist, so enabling the report command never exposes a
        // half-filled page.
        CheckResult = result;

        // A run with no connected local network ends in NoNetwork instead of Completed.
        RunCommandState = result.LanConnected ? RunCommandState.Completed : RunCommandState.NoNetwork;
    }

    /// <summary>
    /// The first detail line is the button's text; the flyout shows them all with the resolution.
    /// </summary>
    private static StatusItemViewModel ToStatusItem(string testName, TestResult result) => new()
    {
        Status = result.Status,
        StatusItemText = result.Details.FirstOrDefault() ?? testName,
        DetailItems = result.Details,
        ResolutionItems = result.Resolution
    };

    /// <summary>
    /// Keys compare as nullable values, so with nothing selected any item opens; any value other
    /// than the first three maps to the filter result.
    /// </summary>
    private void SelectTestItem(ConnectionTestItem testItem)
    {
        // Selecting the selected item again closes its details.
        SelectedTestItem = SelectedTestItem.Key == testItem
            ? SelectedTestItem<ConnectionTestItem>.None
            : SelectedTestItem<ConnectionTestItem>.From(testItem, testItem switch
            {
                ConnectionTestItem.Lan => LanCheck,
                ConnectionTestItem.Wan => WanCheck,
                ConnectionTestItem.Email => EmailCheck,
                _ => FilterCheck
            });
    }

    private void SendEmail()
    {
        var subject = "Connection test";
        // CheckResult is non-null here because the command can't execute without it; the message
        // is disposed after Open returns, by which time it has been written to disk.
        using var mailMessage = new MailMessage("someone@example.com", "support@vendor.example", subject,
            new WanReport(CheckResult!).RenderText());
        EmailDraft.Open(mailMessage);
    }
}
