/*
 * Code-behind that only loads the flyout menu's XAML layout, plus a plain data class describing
 * one menu entry.
 */
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Layouts;

namespace Highway.Desktop.Pages;

public partial class FlyoutMenuPage : ContentPage
{
	public FlyoutMenuPage()
	{
		InitializeComponent();
	}
}

public class FlyoutPageItem
{
    public string Title { get; set; }
    public string IconGlyph { get; set; }
    public FlyoutPageSelection PageSelection { get; set; }
}
