/*
 * Builds its content from its paired markup and adds no behaviour.
 */
using Avalonia.Controls;

namespace Highway.Desktop.Views;

public partial class DetailsFlyout : UserControl
{
    public DetailsFlyout()
    {
        InitializeComponent();
    }
}
