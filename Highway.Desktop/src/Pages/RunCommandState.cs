namespace Highway.Desktop.Pages;

/// <summary>
/// Where a page's Run command stands; the pages show one view per state.
/// </summary>
public enum RunCommandState
{
    Pending,
    Running,
    Completed,
    NoInterfaces,
    NoNetwork,
    IPv6NotSupported
}
