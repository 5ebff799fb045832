/*
 * Backs the settings page: it shows product and build details read from the running assembly and
 * drives one update button that either checks for updates or installs an update already found.
 * CheckStatus is the shared state: it enables the command, picks the button text and decides in
 * CheckUpdate whether to check, install or do nothing. The button and CheckUpdatesBackground both
 * reach CheckUpdate, which maps the updater's result to a status and a message, then asks through
 * an info bar whether to install or retry. _lastCheckStatus keeps the previous outcome so a
 * success after a failure can be shown.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Highway.Common.Utilities;
using Highway.Desktop.Utilities;
using Highway.Updater;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using FluentAvalonia.UI.Controls;
using ReactiveUI.Fody.Helpers;

namespace Highway.Desktop.Pages;

public class SettingsPageVm : ViewModelBase
{
	private readonly ILogger<SettingsPageVm> _logger;
	private readonly ProductInfo _productInfo;
	private readonly UpdateService _updateService;
	/// <summary>
	/// Outcome of the previous finished check; after each check it is compared so that a success
	/// bar appears only when the check before it failed.
	/// </summary>
	private UpdateCheckStatus? _lastCheckStatus;

	public string ProductTitle => _productInfo.Product + " " + _productInfo.InformationalVersion;
	/// <summary>
	/// Null unless both branch and hash are set; a missing build timestamp leaves the date empty in
	/// the text.
	/// </summary>
	public string? GitInfo => _productInfo is { GitBranch: { } branch, GitHash: { } hash }
		? $"Built from {branch} ({hash}) on {_productInfo.BuildTimeStamp?.ToString("F")}"
		: null;
	public string ProductCopyright => _productInfo.Copyright ?? "";
	public string ProductCompany => _productInfo.Company ?? "";
	public Uri ProductSupportUrl => new Uri("https://www.syrenix.io/support");
	
	[Reactive]
	public UpdateCheckStatus? CheckStatus { get; set; }
	[Reactive]
	public string? UpdateStatusMessage { get; private set; }
	[ObservableAsProperty]
	public string? CheckUpdateButtonText { get; }
	public ReactiveCommand<Unit, Unit> CheckUpdateCommand { get; }

	public SettingsPageVm(
		ILogger<SettingsPageVm> logger, 
		UpdateService updateService) : base(logger)
	{
		_logger = logger;
		// Read once here; every product property above reads from this instance.
		_productInfo = ProductInfo.Read(Assembly.GetExecutingAssembly())!;
		_updateService = updateService;
		
		// disable the update button while a check is already running
		this.CheckUpdateCommand = ReactiveCommand.CreateFromTask(
			CheckUpdate,
			this.WhenAnyValue(x => x.CheckStatus)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Select(x => x != UpdateCheckStatus.Pending)
			);
		// Exceptions rethrown by CheckUpdate reach this handler.
		CheckUpdateCommand.ThrownExceptions.Subscribe(OnError("Failed to check for updates"));
		// update the button text depending on what action the button is in: updates available, or idle
		this.WhenAnyValue(x => x.CheckStatus)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Select(x => x == UpdateCheckStatus.UpdateAvailable ? "Install updates" : "Check for updates")
			.ToPropertyEx(this, x => x.CheckUpdateButtonText);
	}

	public async void CheckUpdatesBackground()
	{
		// Runs the check on the main thread, as the button does, so the two can't both pass the
		// Pending guard. Background catches its own exceptions because this method is async void.
		await Observable.StartAsync(Background, RxApp.MainThreadScheduler);
	}
	
	private async Task Background()
	{
		try
		{
			await CheckUpdate();
		}
		catch (Exception ex)
		{
			OnError("Failed to check for updates").Invoke(ex);
		}
	}

	private void InstallUpdate()
	{
		// Does nothing unless the service still reports an update.
		if (_updateService.IsUpdateAvailable())
		{
			_updateService.InstallUpdate(relaunchAfterInstall: true);
			_logger.LogWarning("Application shutting down now for update.");
			// Runs after the install call; when there is no desktop lifetime, no shutdown is
			// requested.
			App.DesktopLifetime?.TryShutdown();
		}
	}
	
	private async Task CheckUpdate()
	{
		// Pending means a check is already running, so this call ends at once; UpdateAvailable
		// turns the same call into an install instead of a new check.
		if (CheckStatus == UpdateCheckStatus.Pending)
		{
			return;
		}
		else if (CheckStatus == UpdateCheckStatus.UpdateAvailable)
		{
			InstallUpdate();
			return;
		}

		CheckStatus = UpdateCheckStatus.Pending;
		UpdateStatusMessage = "Checking for updates...";
		UpdateCheckResult result;
		string displayVersion;
		try
		{
			// Missing version data throws inside the try, so the catch below still records the
			// failure.
			var version = _productInfo.SemanticVersion ?? throw new Exception("Error parsing semantic version from assembly manifest.");

			displayVersion = _productInfo.InformationalVersion ?? throw new Exception("Error parsing informational version from assembly manifest.");
			result = await _updateService.InitializeAndCheckForUpdatesAsync(version);
		}
		catch
		{
			// A check that throws ends as failed, so the button and later checks are not held at Pending.
			(CheckStatus, UpdateStatusMessage) = (UpdateCheckStatus.Failed, "Check for new version failed. Try again or contact your network administrator.");
			throw;
		}
		(UpdateCheckStatus status, string message) = result switch
		{
			UpdateCheckResult.UpdateReady update => (UpdateCheckStatus.UpdateAvailable, $"Version {update.NewVersion} is ready to be installed."),
			UpdateCheckResult.NoUpdate => (UpdateCheckStatus.NoUpdate, "You are running the latest version."),
			UpdateCheckResult.ServerUnreachable => (UpdateCheckStatus.Failed, "Couldn't reach update server. Run a connection test for details."),
			UpdateCheckResult.NonSuccessStatusCode or UpdateCheckResult.MalformedResponse => (UpdateCheckStatus.Failed, "Check for new version failed. Try again or contact your network administrator."),
			UpdateCheckResult.DownloadFailed => (UpdateCheckStatus.Failed, "A new version is available but we couldn't download it."),
			_ => throw new SwitchExpressionException(result)
		};
		// Status and message are set before any info bar is awaited, so the button text and
		// message change first.
		CheckStatus = status;
		UpdateStatusMessage = message;
		// For example, a failed check followed by a retry that finds no update shows this bar;
		// NoUpdate after NoUpdate shows nothing.
		if (_lastCheckStatus == UpdateCheckStatus.Failed && CheckStatus == UpdateCheckStatus.NoUpdate)
		{
			await Interactions.InfoBarMsg.Handle(new InfoBarMsg("No update available.", $"Version {displayVersion} is already up to date.", "OK", FAInfoBarSeverity.Success));
		}
		if (CheckStatus == UpdateCheckStatus.UpdateAvailable)
		{
			var newVersion = (result as UpdateCheckResult.UpdateReady)?.NewVersion;
			// The severity is Success when the previous check failed and Informational otherwise;
			// install holds the user's answer.
			var install = await Interactions.InfoBarMsg.Handle(new InfoBarMsg("An update is available.", $"Would you like to install version {newVersion}?", "Install Now",
				_lastCheckStatus == UpdateCheckStatus.Failed ? FAInfoBarSeverity.Success : FAInfoBarSeverity.Informational));
			if (install)
			{
				InstallUpdate();
			}
		}
		else if (CheckStatus == UpdateCheckStatus.Failed)
		{
			// CheckStatus is Failed here, so the retried call passes both guards and runs a fresh
			// check.
			var retry = await Interactions.InfoBarMsg.Handle(new InfoBarMsg("Error", UpdateStatusMessage, "Try Again", FAInfoBarSeverity.Warning));
			if (retry)
			{
				// Recording Failed before the retry lets the retried check show a success info bar
				// if it finds no update or an update. The assignment at the end of this method then
				// overwrites this once the retry returns.
				_lastCheckStatus = CheckStatus;
				await CheckUpdate();
			}
		}
		
		// Set last, so the next check compares against this outcome.
		_lastCheckStatus = CheckStatus;
	}
}
