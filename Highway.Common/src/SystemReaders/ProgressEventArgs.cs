/*
 * Event data naming the running background task and its completion percentage.
 */
namespace Highway.Common.SystemReaders;

public class ProgressEventArgs : EventArgs
{
    public ProgressEventArgs(BackgroundTask backgroundTask, int percentComplete)
    {
        BackgroundTask = backgroundTask;
        PercentComplete = percentComplete;
    }

    public BackgroundTask BackgroundTask { get; }
    public int PercentComplete { get; }
}
