using Avalonia.Controls;

namespace Highway.Desktop.Pages;

/// <summary>
/// The landing page the main window opens on.
/// </summary>
public partial class HomePage : UserControl
{
    public HomePage()
    {
        InitializeComponent();
    }
}
