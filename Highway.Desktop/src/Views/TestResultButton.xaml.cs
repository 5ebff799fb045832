/*
 * Extends the MAUI radio button with bindable properties for an image name, a font colour, a
 * details text and a command, so that a test result can be shown and picked through bindings.
 * Checking the button runs Command with CommandParameter. Any change to Details first unchecks the
 * button, so it must be checked again before Command runs for the new details.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Color = Microsoft.Maui.Graphics.Color;

namespace Highway.Desktop.Views;

public class TestResultButton : RadioButton
{
	public static readonly BindableProperty ImageNameProperty = BindableProperty.Create(
		nameof(ImageName), typeof(string), typeof(TestResultButton));

	public string ImageName
	{
		get => (string)GetValue(ImageNameProperty);
		set => SetValue(ImageNameProperty, value);
	}

	public static readonly BindableProperty ImageFontColorProperty = BindableProperty.Create(
		nameof(ImageFontColor), typeof(Color), typeof(TestResultButton));

	public Color ImageFontColor
	{
		get => (Color)GetValue(ImageFontColorProperty);
		set => SetValue(ImageFontColorProperty, value);
	}

	public static readonly BindableProperty DetailsProperty = BindableProperty.Create(
		nameof(Details), typeof(string), typeof(TestResultButton), string.Empty, propertyChanging: DetailsPropertyChanging);
	
	public string Details
	{
		get => (string)GetValue(DetailsProperty);
		set => SetValue(DetailsProperty, value);
	}
	
	/// <summary>
	/// Runs as the propertyChanging callback, before the new Details value is stored. Unchecking
	/// here raises CheckedChanged with a false value, which OnCheckedChanged ignores.
	/// </summary>
	private static void DetailsPropertyChanging(BindableObject bindable, object oldValue, object newValue)
	{
		if (bindable is TestResultButton button)
		{
			button.IsChecked = false;
		}
	}
	
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(
		nameof(Command), typeof(ICommand), typeof(TestResultButton));

	public ICommand Command
	{
		get => (ICommand)GetValue(CommandProperty);
		set => SetValue(CommandProperty, value);
	}

	public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
		nameof(CommandParameter), typeof(object), typeof(TestResultButton));

	public object CommandParameter
	{
		get => GetValue(CommandParameterProperty);
		set => SetValue(CommandParameterProperty, value);
	}

	/// <summary>
	/// Subscribing in the constructor makes each instance, including those created from XAML,
	/// forward checks to its own Command.
	/// </summary>
	public TestResultButton()
	{
		CheckedChanged += OnCheckedChanged;
	}

	private void OnCheckedChanged(object sender, CheckedChangedEventArgs e)
	{
		// CheckedChanged also fires on unchecking, when another button in the group is picked or
		// Details changes; Command runs only for the button that was checked.
		if (e.Value) Command?.Execute(CommandParameter);
	}
	
}
