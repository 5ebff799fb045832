/*
 * Hosts the main window: it routes navigation-view clicks to page navigation in a frame and
 * answers two app-wide interactions. Error interactions show a modal task dialog. Info-bar
 * interactions open a bar and wait until its action button is clicked or it is closed. They share
 * `_infoBarButtonTcs` with the two info-bar event handlers, which report true or false back to the
 * caller.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Platform;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Media;
using FluentAvalonia.UI.Media.Animation;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using Highway.Desktop.Utilities;
using FluentAvalonia.UI.Navigation;
using ReactiveUI;

namespace Highway.Desktop.Pages;

public partial class MainWindow : Window
{
    private readonly MainWindowVm _viewModel;
    private readonly SettingsPageVm _settingsPageVm;
    /// <summary>
    /// Completed by whichever info-bar event fires first; `TrySetResult` makes the second
    /// completion a no-op.
    /// </summary>
    private TaskCompletionSource<bool>? _infoBarButtonTcs;

    public List<NavItemVm> NavItems { get; set; } = new();

    public MainWindow(MainWindowVm viewModel, SettingsPageVm settingsPageVm)
    {
        _viewModel = viewModel;
        _settingsPageVm = settingsPageVm;
        InitializeComponent();
        DataContext = _viewModel;

        NavView.ItemInvoked += OnNavigationViewItemInvoked;
        AppInfoBar.Closed += AppInfoBarClosed;
        AppInfoBarActionButton.Click += AppInfoBarButtonClicked;

        // Register interaction handlers for showing Error, and Info messages
        Highway.Desktop.Utilities.Interactions.Errors.RegisterHandler(async interaction =>
        {
            TaskDialog.Title = "Error";
            TaskDialog.Header = "Something went wrong";

            // With a debugger attached, the raw interaction input is shown; otherwise users get a
            // generic retry message.
            TaskDialog.Content = Debugger.IsAttached ? $" Details: {interaction.Input}" : "Try again or report a bug to support@highway-scanner.example.";
            TaskDialog.IconSource = this.FindResource("WarningGlyph") as FAIconSource;


            TaskDialog.Buttons =
            [
                FATaskDialogButton.CloseButton
            ];

            await TaskDialog.ShowAsync(true);
            // Output is set only after the dialog is dismissed, so the code raising the
            // interaction resumes after the user closes it.
            interaction.SetOutput(Unit.Default);
        });

        Highway.Desktop.Utilities.Interactions.InfoBarMsg.RegisterHandler(async interaction =>
        {
            InfoBarMsg msg = interaction.Input;
            AppInfoBar.Severity = msg.Severity;
            AppInfoBar.Title = msg.Title;
            AppInfoBar.Message = msg.Message;
            AppInfoBarActionButton.Content = msg.ActionButtonText;
            AppInfoBar.IsOpen = true;

            // A new source is made for each message, so the awaiting handler stays suspended until
            // a click or close completes it.
            _infoBarButtonTcs = new TaskCompletionSource<bool>();
            var clicked = await _infoBarButtonTcs.Task;
            interaction.SetOutput(clicked);
        });
    }

    private void AppInfoBarButtonClicked(object? sender, RoutedEventArgs e)
    {
        _infoBarButtonTcs?.TrySetResult(true);
        AppInfoBar.IsOpen = false;
    }

    private void AppInfoBarClosed(FAInfoBar sender, FAInfoBarClosedEventArgs args)
    {
        _infoBarButtonTcs?.TrySetResult(false);
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The window's `NavItems` list is copied into the view model as an observable collection
        // once the window has loaded.
        _viewModel.NavItems = new ObservableCollection<NavItemVm>(NavItems);
        LoadPage(typeof(HomePage), new FADrillInNavigationTransitionInfo());
        _settingsPageVm.CheckUpdatesBackground();
        // Not awaited, so optional pages load without delaying the first page.
        _viewModel.LoadOptionalPagesAsync();
    }

    private void OnNavigationViewItemInvoked(object? sender, FANavigationViewItemInvokedEventArgs e)
    {
        // Any selection that is not a `NavItemVm`, including null, throws instead of navigating.
        var selectedNavItem =
            NavView.SelectedItem as NavItemVm ?? throw new InvalidCastException("SelectedItem must be a NavItemVm");
        _viewModel.CurrentNavbarItem = selectedNavItem;
        LoadPage(selectedNavItem.PageControl, e.RecommendedNavigationTransitionInfo);
    }

    /// <summary>
    /// The override forces the frame to use the given transition rather than its default.
    /// </summary>
    private void LoadPage(Type pageControl, FANavigationTransitionInfo navTransition)
    {
        NavFrame.NavigateFromObject(
            pageControl,
            new FAFrameNavigationOptions() { TransitionInfoOverride = navTransition }
        );
    }
}
