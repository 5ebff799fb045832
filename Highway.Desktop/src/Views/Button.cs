/*
 * Registers four attached properties that let markup or code attach an icon glyph, an icon brush,
 * a FluentAvalonia icon source and details text to Interactive elements. The class holds no
 * instance state and serves only as the owner of these properties. Each static Get/Set pair reads
 * or writes the value on the given element, and an unset element yields the registered default.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using Highway.Desktop.Pages;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Logging;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using FluentAvalonia.Core;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Enum = System.Enum;

namespace Highway.Desktop.Views
{
    public class Button : AvaloniaObject
    {
        /// <summary>
        /// Registered under the name IconGlyph, while its accessors use ImageFontGlyph. The default
        /// is an empty string, so reading it never yields null unless null is set.
        /// </summary>
        public static readonly AttachedProperty<string> ImageFontGlyphProperty = AvaloniaProperty.RegisterAttached<Button, Interactive, string>("IconGlyph", string.Empty);

        public static void SetImageFontGlyph(AvaloniaObject element, string glyphValue)
            => element.SetValue(ImageFontGlyphProperty, glyphValue);
        
        public static string GetImageFontGlyph(AvaloniaObject element)
            => element.GetValue(ImageFontGlyphProperty);

        /// <summary>
        /// Registered as IconColor. When no brush is set, black is returned.
        /// </summary>
        public static readonly AttachedProperty<IBrush?> ImageColorProperty = AvaloniaProperty.RegisterAttached<Button, Interactive, IBrush?>("IconColor", Brushes.Black);

        public static void SetImageColor(AvaloniaObject element, IBrush? brushValue)
            => element.SetValue(ImageColorProperty, brushValue);

        public static IBrush? GetImageColor(AvaloniaObject element)
            => element.GetValue(ImageColorProperty);

        /// <summary>
        /// Defaults to null, so readers must handle an element that has no icon source. The setter
        /// takes a non-nullable value.
        /// </summary>
        public static readonly AttachedProperty<FAIconSource?> IconSourceProperty = AvaloniaProperty.RegisterAttached<Button, Interactive, FAIconSource?>("IconSource", null);

        public static void SetIconSource(AvaloniaObject element, FAIconSource iconSourceValue)
            => element.SetValue(IconSourceProperty, iconSourceValue);

        public static FAIconSource? GetIconSource(AvaloniaObject element)
            => element.GetValue(IconSourceProperty);
        
        /// <summary>
        /// Optional descriptive text with an empty-string default.
        /// </summary>
        public static readonly AttachedProperty<string> DetailsProperty = AvaloniaProperty.RegisterAttached<Button, Interactive, string>("Details", string.Empty);

        public static void SetDetails(AvaloniaObject element, string detailsValue)
            => element.SetValue(DetailsProperty, detailsValue);
        
        public static string GetDetails(AvaloniaObject element)
            => element.GetValue(DetailsProperty);
    }
}
