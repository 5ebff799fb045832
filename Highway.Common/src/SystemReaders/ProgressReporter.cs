/*
 * Counts completions of a known number of awaited subtasks and raises TaskStatusChanged with a
 * rounded percentage for the current BackgroundTask. PublishTaskStarted sets the task and raises
 * 0, ReportProgress counts each finished task, and CompleteProgress ends with 100.
 */
using static System.Math;

namespace Highway.Common.SystemReaders;

public class ProgressReporter
{
    private readonly object _lock = new();
    private BackgroundTask _currentTask;
    private int _counter;
    private int _lastPublishedPercent;
    public event EventHandler<ProgressEventArgs>? TaskStatusChanged;

    protected void ResetCounters()
    {
        _counter = 0;
        _lastPublishedPercent = 0;
    }

    protected void PublishTaskStarted(BackgroundTask task)
    {
        _currentTask = task;
        ResetCounters();
        TaskStatusChanged?.Invoke(this, new ProgressEventArgs(_currentTask, 0));
    }

    protected async Task<T> ReportProgress<T>(Task<T> task, int taskCount)
    {
        var result = await task;

        // With no subscribers, nothing is counted.
        if (TaskStatusChanged is null)
            return result;

        lock (_lock)
        {
            _counter++;
            // Example: with taskCount 200, the first completion gives 0.5, which Math.Round rounds
            // to 0, so nothing is published; the third gives 2.
            var percent = (int)Round(((double)_counter / taskCount) * 100);
            if (percent > _lastPublishedPercent)
            {
                TaskStatusChanged?.Invoke(this, new ProgressEventArgs(_currentTask, percent));
                _lastPublishedPercent = percent;
            }
        }
        return result;
    }

    protected void CompleteProgress()
    {
        if (_lastPublishedPercent < 100)
            TaskStatusChanged?.Invoke(this, new ProgressEventArgs(_currentTask, 100));
    }
}
