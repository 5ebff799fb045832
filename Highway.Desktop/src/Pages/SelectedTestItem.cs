namespace Highway.Desktop.Pages;

/// <summary>
/// The result button that is checked, and the result its details flyout shows; None when no button
/// is checked.
/// </summary>
public record SelectedTestItem<T>(T? Key, StatusItemViewModel? Result) where T : struct
{
    public static SelectedTestItem<T> None { get; } = new(null, null);

    public static SelectedTestItem<T> From(T key, StatusItemViewModel? result) => new(key, result);
}

/// <summary>
/// The two results of the remote host test.
/// </summary>
public enum RemoteHostTestItem
{
    Hostname,
    Port
}
