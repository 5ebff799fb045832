/*
 * Hosts the app's flyout shell. Two menus choose which page fills the detail area, and the shared
 * error and confirmation interactions are answered here with alert dialogs. Both menus feed one
 * selection handler. It keeps a single item highlighted across both menus, resolves a new page
 * from the service container and hides the flyout when it covers the content.
 */
namespace Highway.Desktop;

using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Runtime.CompilerServices;
using Highway.Desktop.Pages;
using Highway.Desktop.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using ReactiveUI;

public partial class AppFlyout
{
    private readonly ILogger<AppFlyout> _logger;

    public AppFlyout()
    {
        _logger = ServiceHelper.GetRequiredService<ILogger<AppFlyout>>();

        InitializeComponent();

        FlyoutPage.UpperMenu.SelectionChanged += OnSelectionChanged;
        FlyoutPage.LowerMenu.SelectionChanged += OnSelectionChanged;
        Utilities.Interactions.Errors.RegisterHandler(
            async interaction =>
            {
                // The raw exception text is shown only while a debugger is attached; otherwise the
                // user sees just the generic message.
                var details = Debugger.IsAttached ? $" Details: {interaction.Input}" : "";
                await DisplayAlert("Error", $"Something went wrong.{details}", "OK");
                // SetOutput completes the interaction, so the code awaiting Handle resumes with
                // Unit.
                interaction.SetOutput(Unit.Default);
            });
        Utilities.Interactions.Confirmations.RegisterHandler(
            async interaction =>
            {
                var input = interaction.Input;
                var result = await DisplayAlert(input.Title, input.Message, input.Accept, input.Cancel);
                // The caller receives true when the Accept button was pressed and false for
                // Cancel.
                interaction.SetOutput(result);
            });

        // The title and update check wait for Loaded because the page's Window is not set until it
        // is attached to one.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object? sender, EventArgs e)
    {
        Window.Title = "Highway Network Scanner";
        // AboutPageVm is registered as a singleton, so this starts the background check on the one
        // shared instance.
        ServiceHelper.GetRequiredService<AboutPageVm>().CheckUpdatesBackground();
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        try
        {
            // Undo the other's page's selection
            if (sender is not CollectionView collectionView)
            {
                return;
            }

            // Clearing the other menu below raises that menu's SelectionChanged with an empty
            // selection. This return keeps that second call from clearing menus or replacing
            // Detail again.
            if (e.CurrentSelection.FirstOrDefault() is not FlyoutPageItem selection)
            {
                return;
            }

            if (collectionView == FlyoutPage.UpperMenu)
            {
                FlyoutPage.LowerMenu.SelectedItem = null;
            }

            if (collectionView == FlyoutPage.LowerMenu)
            {
                FlyoutPage.UpperMenu.SelectedItem = null;
            }

            // Set detail
            Detail = selection.PageSelection switch
            {
                FlyoutPageSelection.ConnectionTest => ServiceHelper.GetRequiredService<ConnectionTestPage>(),
                FlyoutPageSelection.NetworkScanner => ServiceHelper.GetRequiredService<NetworkScannerPage>(),
                FlyoutPageSelection.InterfaceDetails => ServiceHelper.GetRequiredService<InterfaceDetailsPage>(),
                FlyoutPageSelection.TestHost => ServiceHelper.GetRequiredService<TestHostPage>(),
                FlyoutPageSelection.About => ServiceHelper.GetRequiredService<AboutPage>(),
                _ => throw new SwitchExpressionException(selection.PageSelection)
            };

            // Close flyout
            if (!((IFlyoutPageController)this).ShouldShowSplitMode)
            {
                // In split mode the flyout stays beside the detail, so it is hidden only when it
                // overlays the page.
                IsPresented = false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to activate tab");
            // Subscribe makes the Errors handler registered in the constructor run and show its
            // alert.
            Utilities.Interactions.Errors.Handle(ex).Subscribe();
        }
    }
}
