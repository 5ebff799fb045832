/*
 * View model for an about page that shows the product title, build time and credits read from the
 * running assembly, and runs an update check-and-install flow. CheckStatus is the shared state:
 * the command's enabled flag and the button text both follow it. CheckUpdate moves it from null or
 * a final state to Pending, then to UpdateAvailable, NoUpdate or CheckFailed. The button command
 * and CheckUpdatesBackground both call CheckUpdate, and a call made while an update is available
 * installs it instead of checking again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Highway.Common.Utilities;
using Highway.Desktop.Utilities;
using Highway.Updater;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Application = Microsoft.Maui.Controls.Application;

namespace Highway.Desktop.Pages;

[SuppressMessage("Roslyn", "CA1506")]
public class AboutPageVm : ViewModelBase
{
    private readonly ILogger<AboutPageVm> _logger;
    private readonly ProductInfo _productInfo;
    private readonly UpdateService _updateService;

    public AboutPageVm(
        ILogger<AboutPageVm> logger,
        UpdateService       updateService)
    {
        _logger           = logger;
        _productInfo      = ProductInfo.Read(Assembly.GetExecutingAssembly());
        _updateService    = updateService;

        // The command is disabled only while Pending, and the flag is observed on the main thread
        // so the button updates on the UI thread.
        CheckUpdateCommand = ReactiveCommand.CreateFromTask(
            CheckUpdate,
            this.WhenAnyValue(x => x.CheckStatus)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => x is not UpdateCheckStatus.Pending));
        // Exceptions that CheckUpdate rethrows from the command end here and are logged and shown.
        CheckUpdateCommand.ThrownExceptions.Subscribe(OnError);
        // Null, Pending, NoUpdate and CheckFailed all read "Check for Update". Only
        // UpdateAvailable reads "Install Update", which matches CheckUpdate installing when in
        // that state.
        this.WhenAnyValue(x => x.CheckStatus)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(x => x is UpdateCheckStatus.UpdateAvailable ? "Install Update" : "Check for Update")
            .ToPropertyEx(this, x => x.CheckUpdateButtonText);
    }

    public string ProductTitle => $"{_productInfo.Product} {_productInfo.DisplayVersion}";

    /// <summary>
    /// The "F" format gives the full long date and time in the current culture.
    /// </summary>
    public string BuildTime => $"Built on {_productInfo.BuildTimeStamp:F}";

    public string ProductCredits => $"{_productInfo.Copyright} {_productInfo.Company}. All rights reserved.";

    [Reactive]
    public UpdateCheckStatus? CheckStatus { get; set; }

    [Reactive]
    public string? UpdateStatusMessage { get; private set; }

    [ObservableAsProperty]
    public string CheckUpdateButtonText { get; }

    public ReactiveCommand<Unit, Unit> CheckUpdateCommand { get; }

    public async void CheckUpdatesBackground()
    {
        // Runs on the main thread, as the button does, so the two can't both pass the Pending guard.
        // Every exception is routed to OnError, because one escaping an async void method cannot be
        // caught by any caller.
        await Observable.StartAsync(async () =>
        {
            try
            {
                await CheckUpdate();
            }
            catch (Exception error)
            {
                OnError(error);
            }
        }, RxApp.MainThreadScheduler);
    }

    private async Task CheckUpdate()
    {
        // A call while Pending does nothing, so a second trigger during a running check returns at
        // once.
        if (CheckStatus is not UpdateCheckStatus.Pending)
        {
            if (CheckStatus is UpdateCheckStatus.UpdateAvailable)
            {
                InstallUpdate();
                return;
            }

            CheckStatus       = UpdateCheckStatus.Pending;
            UpdateStatusMessage = "Checking for updates...";

            UpdateCheckResult result;
            try
            {
                // A missing semantic version becomes an exception here, so it ends as CheckFailed
                // through the catch below.
                var version = _productInfo.SemanticVersion ?? throw new Exception("Error parsing version from assembly manifest.");
                result      = await _updateService.InitializeAndCheckForUpdatesAsync(version);
            }
            catch
            {
                // A check that throws ends as failed, so the button and later checks are not held at Pending.
                (CheckStatus, UpdateStatusMessage) = (UpdateCheckStatus.CheckFailed, "Update check failed.");
                throw;
            }

            (CheckStatus, UpdateStatusMessage) = result switch
            {
                UpdateCheckResult.UpdateAvailable updateAvailable => (UpdateCheckStatus.UpdateAvailable, $"Version {updateAvailable.NewVersion} is ready to be installed."),
                UpdateCheckResult.NoUpdate                        => (UpdateCheckStatus.NoUpdate,         "You are running the latest version."),
                UpdateCheckResult.UpdateCheckFailed               => (UpdateCheckStatus.CheckFailed,      "Update check failed.")
            };

            if (CheckStatus is UpdateCheckStatus.UpdateAvailable)
            {
                // This cast always succeeds here, because CheckStatus was just set to
                // UpdateAvailable from this same result.
                var newVersion = (result as UpdateCheckResult.UpdateAvailable)?.NewVersion;
                var confirm = new Confirm("An update is available.", $"Would you like to install version {newVersion}?", "Yes", "No");
                // If the user answers No, the status stays UpdateAvailable, so the next press
                // installs without checking again.
                if (await Interactions.Confirmations.Handle(confirm))
                {
                    InstallUpdate();
                }
            }
        }
    }

    private void InstallUpdate()
    {
        // If the service reports no update, nothing happens and the status is left unchanged.
        if (!_updateService.IsUpdateAvailable()) return;

        _updateService.InstallUpdate(forceUpdate: true);
        _logger.LogWarning("Application going down now for update!");
        // The app quits after the install is handed to the service, and the call is skipped when
        // there is no current application.
        Application.Current?.Quit();
    }

    private void OnError(Exception exception)
    {
        _logger.LogError(exception, "Failed to check for updates.");
        // Subscribing starts the error interaction, and its result is ignored.
        Interactions.Errors.Handle(exception).Subscribe();
    }
}
