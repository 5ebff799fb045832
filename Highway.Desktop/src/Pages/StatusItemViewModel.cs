using Highway.Common.NetworkState;

namespace Highway.Desktop.Pages;

/// <summary>
/// One test result as a result button and the details flyout show it.
/// </summary>
public class StatusItemViewModel
{
    public required TestItemStatus Status { get; init; }

    public required string StatusItemText { get; init; }

    public string[] DetailItems { get; init; } = [];

    public string[] ResolutionItems { get; init; } = [];
}
