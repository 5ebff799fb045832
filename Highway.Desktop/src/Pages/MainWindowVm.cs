/*
 * Drives the main window's navigation. The view model holds the list of nav items, the selected
 * item and the active page view model. When FluentAvalonia asks for a page, it resolves the page
 * from the service provider. GetPageFromObject takes a Type, fetches it from the container,
 * requires a UserControl and adopts that control's DataContext as the current page view model.
 * LoadOptionalPagesAsync runs on the task pool: it asks each registered optional nav item whether
 * its page is available within five seconds and appends a nav item for each one that is. Failures
 * are logged and passed to the shared error interaction instead of being thrown.
 */
using System.Collections.ObjectModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using FluentAvalonia.UI.Controls;

using Highway.Desktop.Extensions;
using Highway.Desktop.Utilities;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using System.Reactive.Linq;

namespace Highway.Desktop.Pages;

public class MainWindowVm : ViewModelBase, IFANavigationPageFactory
{
    private readonly ILogger<MainWindowVm> _logger;
    private readonly IServiceProvider _serviceProvider;

    private NavItemVm _currentNavbarItem;

    private IPageVm _currentPageVm;

    private ObservableCollection<NavItemVm> _navItems;

    public MainWindowVm(ILogger<MainWindowVm> logger, IServiceProvider serviceProvider)
        : base(logger)
    {
        // Starts empty so LoadOptionalPages can append to it.
        NavItems = [];
        _logger = logger;
        _serviceProvider = serviceProvider;
    }

    [Reactive]
    public NavItemVm CurrentNavbarItem
    {
        get => _currentNavbarItem;
        set => this.RaiseAndSetIfChanged(ref _currentNavbarItem, value);
    }

    [Reactive]
    public IPageVm CurrentPageVm
    {
        get => _currentPageVm;
        set => this.RaiseAndSetIfChanged(ref _currentPageVm, value);
    }

    [Reactive]
    public ObservableCollection<NavItemVm> NavItems
    {
        get => _navItems;
        set => this.RaiseAndSetIfChanged(ref _navItems, value);
    }

    /// <summary>
    /// Lookup by type always returns null; pages are created through GetPageFromObject instead.
    /// </summary>
    public Control? GetPage(Type srcType) { return null; }

    public Control? GetPageFromObject(object? pageControlType)
    {
        try
        {
            _logger.LogInformation("Loading page {pageType}", pageControlType);
            // The argument is expected to be a page control Type, as stored in
            // NavItemVm.PageControl.
            Type? pageType = pageControlType as Type;

            object? page = _serviceProvider.GetService(pageType!);
            if (page == null)
            {
                throw new KeyNotFoundException($"Implementation for {pageControlType} not found!" + $" (Custom pages must be placed in the {nameof(Highway)}.{nameof(Desktop)}.{nameof(Extensions)} namespace.)");
            }

            if (page is not UserControl control)
            {
                throw new InvalidCastException($"{pageControlType} must be of type {typeof(UserControl).FullName}");
            }

            // If the DataContext is not an IPageVm, CurrentPageVm becomes null.
            CurrentPageVm = control.DataContext as IPageVm;

            return control;
        }
        catch (Exception ex)
        {
            // Errors are reported rather than rethrown, and returning null hands navigation no
            // page.
            OnError(ex);
            return null;
        }
    }

    private void OnError(Exception exception)
    {
        _logger.LogError(exception, "Failed to load page.");
        // Subscribing starts the interaction so the registered handlers receive the exception; the
        // result is ignored.
        Interactions.Errors.Handle(exception).Subscribe();
    }

    /// <summary>
    /// Fire-and-forget entry point: loading runs on the ReactiveUI task pool scheduler, and the
    /// inner catch routes failures to OnError.
    /// </summary>
    public async void LoadOptionalPagesAsync()
    {
        await Observable.StartAsync(async () =>
        {
            try
            {
                await LoadOptionalPages();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }, RxApp.TaskpoolScheduler);
    }

    private async Task LoadOptionalPages()
    {
        // Items are checked one after another, so each slow check delays the ones after it by up
        // to five seconds.
        foreach (IOptionalNavItem item in _serviceProvider.GetServices<IOptionalNavItem>())
        {
            if (!await CheckPageAvailabilityAsync(item))
            {
                _logger.LogInformation("Optional page {page} is not available and will be hidden", item.Title);
                continue;
            }

            _logger.LogInformation("Showing tab for optional page {page}", item.Title);

            // The font family is looked up as an application resource keyed by its string form; a
            // missing or non-FontFamily resource leaves it null.
            FontFamily? fontFamily = Application.Current.TryGetResource(item.IconFontFamily.ToString(), out object? resource) ? resource as FontFamily : null;

            NavItemVm vm = new()
            {
                PageControl = item.PageControlType,
                IconSource = new FAFontIconSource { Glyph = item.IconFontGlyph, FontFamily = fontFamily, FontSize = item.IconFontSize },
                Text = item.Title
            };

            // Available items are appended in the order the container returns their registrations.
            NavItems.Add(vm);
        }
    }

    private async Task<bool> CheckPageAvailabilityAsync(IOptionalNavItem item)
    {
        try
        {
            return await item
                .CheckPageAvailabilityAsync()
                .WaitAsync(TimeSpan.FromSeconds(5));
        }
        catch (TimeoutException)
        {
            _logger.LogWarning("Loading {tab} tab timed out", item.Title);

            InfoBarMsg msg = new("Plugin error", "Loading " + item.Title + " tab timed out.", "OK", FAInfoBarSeverity.Error);
            // Waits for the info bar interaction to finish before reporting the tab as
            // unavailable.
            await Interactions.InfoBarMsg.Handle(msg);
            return false;
        }
        catch (Exception ex)
        {
            // Any other failure hides this tab only; the error is shown and the remaining items still load.
            OnError(ex);
            return false;
        }
    }
}
