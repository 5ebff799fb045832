/*
 * Copies any sequence into an ObservableCollection that UI bindings can observe.
 */
using System.Collections.ObjectModel;

namespace Highway.Desktop.Utilities;

public static class CollectionExtensions
{
    public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new(items);
}
