// Stand-in for the ReactiveUI.Fody package, written for this project.
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;

namespace ReactiveUI.Fody.Helpers;

public static class ObservableAsPropertyExtensions
{
    /// <summary>
    /// Pushes every value of <paramref name="item"/> into the get-only auto-property named by
    /// <paramref name="property"/> (by setting its backing field) and raises its change notification.
    /// <paramref name="deferSubscription"/> is accepted for signature compatibility and ignored (subscribes at once).
    /// </summary>
    public static IDisposable ToPropertyEx<TObj, TRet>(
        this IObservable<TRet> item,
        TObj source,
        Expression<Func<TObj, TRet>> property,
        TRet initialValue = default!,
        bool deferSubscription = false,
        IScheduler? scheduler = null)
        where TObj : ReactiveObject
    {
        if (property.Body is not MemberExpression { Member: PropertyInfo prop })
        {
            throw new ArgumentException("Expected a property access like x => x.Name.", nameof(property));
        }

        var field = FindBackingField(source.GetType(), prop.Name)
            ?? throw new InvalidOperationException($"{prop.Name} on {source.GetType()} is not an auto-property.");

        void Set(TRet value)
        {
            source.RaisePropertyChanging(prop.Name);
            field.SetValue(source, value);
            source.RaisePropertyChanged(prop.Name);
        }

        Set(initialValue);

        var values = scheduler is null ? item : item.ObserveOn(scheduler);
        return values.Subscribe(Set);
    }

    private static FieldInfo? FindBackingField(Type? type, string propertyName)
    {
        for (; type is not null; type = type.BaseType)
        {
            var field = type.GetField($"<{propertyName}>k__BackingField",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field is not null)
            {
                return field;
            }
        }

        return null;
    }
}
