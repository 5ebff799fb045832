/*
 * Navigation entry contract: icon, title, page type and an async availability check; icon size
 * defaults to 24.
 */
namespace Highway.Desktop.Extensions;

public interface IOptionalNavItem
{
    int IconFontSize => 24;
    IconFontFamily IconFontFamily { get; }
    string IconFontGlyph { get; }
    string Title { get; }
    Type PageControlType { get; }
    Task<bool> CheckPageAvailabilityAsync();
}
