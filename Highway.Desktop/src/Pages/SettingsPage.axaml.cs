/*
 * Page view for the settings; it binds to the view model it receives.
 */
using Avalonia.Controls;

namespace Highway.Desktop.Pages;

public partial class SettingsPage : UserControl
{
    public SettingsPage(SettingsPageVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
