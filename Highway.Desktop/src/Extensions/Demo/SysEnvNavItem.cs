/*
 * Demo navigation entry for a system environment page, offered only when the
 * HIGHWAY_SHOW_SYSTEM_ENVIRONMENT variable is set.
 */
namespace Highway.Desktop.Extensions.Demo;

public class SysEnvNavItem : IOptionalNavItem
{
    public async Task<bool> CheckPageAvailabilityAsync()
    {
        await Task.Delay(750);
        // Any value of the variable counts; only an unset variable hides the page.
        return Environment.GetEnvironmentVariable("HIGHWAY_SHOW_SYSTEM_ENVIRONMENT") is not null;
    }

    public IconFontFamily IconFontFamily => IconFontFamily.FAIcons;
    public string IconFontGlyph => "\uE114";
    public string Title => "System env";
    public Type PageControlType => typeof(SysEnvPage);
}
