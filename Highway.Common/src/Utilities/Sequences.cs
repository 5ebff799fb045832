/*
 * Lets a literal list of items be passed as an IEnumerable<T>.
 */
namespace Highway.Common.Utilities;

public static class Sequences
{
	public static IEnumerable<T> Seq<T>(params T[] items) =>
		items;
}
