// Stand-in for the ReactiveUI.Fody package, written for this project.
namespace ReactiveUI.Fody.Helpers;

/// <summary>Marks an auto-property whose setter the ReactiveUI.Fody weaver turns into RaiseAndSetIfChanged.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ReactiveAttribute : Attribute
{
}

/// <summary>Marks a get-only auto-property that ToPropertyEx fills from an observable.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ObservableAsPropertyAttribute : Attribute
{
}
