/*
 * Avalonia user control that builds its markup controls and binds them to the supplied view model.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace Highway.Desktop.Pages;

public partial class InterfaceDetailsPage : UserControl
{
    public InterfaceDetailsPage(InterfaceDetailsPageVm viewModel)
    {
        InitializeComponent();
        // Set after the controls exist, so the markup's bindings resolve against this view model.
        DataContext = viewModel;
    }
}
