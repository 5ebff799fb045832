/*
 * Holds one navigation entry: the page control type to resolve, its icon, its text and whether a
 * header shows.
 */
using FluentAvalonia.UI.Controls;

namespace Highway.Desktop.Pages;
public class NavItemVm
{
    public required Type PageControl { get; init; }
    public required FAIconSource IconSource { get; init; }
    public required string Text { get; init; }
    public bool ShowHeader { get; init; } = true;
}
