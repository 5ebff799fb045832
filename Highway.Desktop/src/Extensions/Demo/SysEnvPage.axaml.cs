/*
 * Loads the control's markup, then binds it to the view model passed in, and defines an untyped
 * key/value record.
 */
using Avalonia.Controls;
using Highway.Desktop.Pages;

namespace Highway.Desktop.Extensions.Demo;

public partial class SysEnvPage : UserControl
{
    public SysEnvPage(SysEnvPageVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}

public record SysEnvItem(object Key, object Value);
