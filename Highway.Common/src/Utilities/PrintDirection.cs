/*
 * Direction to lay out printed items: across or down.
 */
namespace Highway.Common.Utilities;

public enum PrintDirection
{
    Across, Down
}
