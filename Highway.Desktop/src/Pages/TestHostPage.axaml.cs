/*
 * Binds the view model as the page's data context, then, once the port number control has loaded,
 * copies each text change from its inner "InputBox" text box into that control's Text property.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Highway.Desktop.Utilities;
using Highway.Desktop.Views;
using Microsoft.Extensions.Configuration;

namespace Highway.Desktop.Pages;

public partial class TestHostPage : UserControl
{
    public TestHostPage(TestHostPageVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        PortNumberBox.Loaded += PortNumberBoxOnLoaded;
        // Sets an empty error list so the port box starts with no validation errors shown.
        PortNumberBox.SetValue(DataValidationErrors.ErrorsProperty, Array.Empty<string>());
    }

    private void PortNumberBoxOnLoaded(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var textBox = PortNumberBox.FindControlByName<TextBox>("InputBox");
        
        // If no inner text box is found, text is not copied to PortNumberBox.Text.
        if( textBox is not null)
        {
            textBox.TextChanged += (_, _) => { PortNumberBox.Text = textBox.Text; };
        }
    }
}
