/*
 * Page view for the connection test; it binds to the view model it receives.
 */
using Avalonia.Controls;

namespace Highway.Desktop.Pages;

public partial class ConnectionTestPage : UserControl
{
    public ConnectionTestPage(ConnectionTestPageVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
