/*
 * Builds the About page from its XAML and binds it to the supplied view model.
 */
using ReactiveUI.Maui;

namespace Highway.Desktop.Pages;

public partial class AboutPage : ReactiveContentPage<AboutPageVm>
{
	public AboutPage(AboutPageVm viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
