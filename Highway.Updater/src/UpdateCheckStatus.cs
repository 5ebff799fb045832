/*
 * Four coarse states of an update check, fewer than UpdateCheckResult's cases.
 */
namespace Highway.Updater;

public enum UpdateCheckStatus
{
    Pending,
    UpdateAvailable,
    NoUpdate,
    Failed,
}
