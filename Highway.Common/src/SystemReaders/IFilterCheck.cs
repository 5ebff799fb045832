/*
 * Loads filter status asynchronously and exposes an event carrying progress arguments.
 */
namespace Highway.Common.SystemReaders;
using NetworkState;

public interface IFilterCheck
{
    public event EventHandler<ProgressEventArgs>? TaskStatusChanged;
    Task<FilterStatus> Load();
}
