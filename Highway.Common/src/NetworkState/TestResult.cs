namespace Highway.Common.NetworkState;

/// <summary>
/// What one check found: its level, what was seen, and what the user can do about it. A missing
/// resolution becomes an empty array.
/// </summary>
public record TestResult(TestItemStatus Status, string[] Details, string[] Resolution)
{
    public static TestResult Success(string[] details, string[]? resolution = null) =>
        new(TestItemStatus.Success, details, resolution ?? []);

    public static TestResult Alert(string[] details, string[]? resolution = null) =>
        new(TestItemStatus.Alert, details, resolution ?? []);

    public static TestResult Error(string[] details, string[]? resolution = null) =>
        new(TestItemStatus.Error, details, resolution ?? []);
}
