using Avalonia.Controls;
using Avalonia.VisualTree;

namespace Highway.Desktop.Utilities;

public static class ControlExtensions
{
    /// <summary>
    /// Finds a named control anywhere below this one, template parts included; null if there is
    /// none.
    /// </summary>
    public static T? FindControlByName<T>(this Control control, string name) where T : Control =>
        control.GetVisualDescendants().OfType<T>().FirstOrDefault(x => x.Name == name);
}
