/*
 * Gathers per-field differences between stored and imported entity values and applies them after
 * one user decision. Callers take a ConflictGroup from Add, call AutoResolve for each property,
 * then call Resolve once. A group either writes at once or queues a Conflict whose Apply closure
 * holds a compiled setter for that property. Resolve passes a snapshot to the resolve callback and
 * applies only the conflicts whose UseNew is true afterwards.
 */
using System.Linq.Expressions;

namespace SelreLin.Core.Data;

/// <summary>
/// Collects the differences between stored and imported values. Values that are empty on one side are
/// taken over at once; real differences are handed to <c>resolve</c> (the conflicts dialog) in <see cref="Resolve"/>.
/// </summary>
public class ConflictsResolver(Func<IReadOnlyList<ConflictsResolver.Conflict>, bool> resolve, bool preferNew = true)
{
    /// <summary>
    /// Shared by every group of this resolver and emptied by Resolve.
    /// </summary>
    private readonly List<Conflict> _conflicts = [];

    public ConflictGroup<T> Add<T>(T entity, string key) => new(this, entity, key);

    /// <summary>Lets the user choose for every open conflict, then applies the chosen values. Cancel keeps the stored ones.</summary>
    public void Resolve()
    {
        if (_conflicts.Count == 0) return;
        // Snapshot and clear, so the next batch starts empty even when the dialog is cancelled and
        // these conflicts are dropped.
        var conflicts = _conflicts.ToArray();
        _conflicts.Clear();
        if (!resolve(conflicts)) return;
        // UseNew starts as preferNew, and the dialog may change it for each conflict.
        foreach (var conflict in conflicts.Where(x => x.UseNew))
        {
            conflict.Apply();
        }
    }

    public class Conflict(string key, string field, string? oldValue, string? newValue, bool useNew, Action apply)
    {
        public string Key { get; } = key;
        public string Field { get; } = field;
        public string? OldValue { get; } = oldValue;
        public string? NewValue { get; } = newValue;
        public bool UseNew { get; set; } = useNew;
        public void Apply() => apply();
    }

    public class ConflictGroup<T>(ConflictsResolver resolver, T entity, string key)
    {
        public T Entity { get; } = entity;

        public void AutoResolve<TP>(string name, Expression<Func<TP>> property, TP value, Func<TP, string?>? format = null, bool forceNew = false)
            => Resolve(name, property, value, null, format, forceNew);

        public void AutoResolve<TP>(string name, Expression<Func<TP>> property, TP value, Func<TP, bool> isEmpty, Func<TP, string?>? format = null, bool forceNew = false)
            => Resolve(name, property, value, isEmpty, format, forceNew);

        private void Resolve<TP>(string name, Expression<Func<TP>> property, TP value, Func<TP, bool>? isEmpty, Func<TP, string?>? format, bool forceNew)
        {
            // Compiles the expression and calls it to read the current stored value.
            var old = property.Compile()();
            if (EqualityComparer<TP>.Default.Equals(old, value)) return;
            // By default only null or "" counts as empty. A custom isEmpty replaces that rule, for
            // example to treat 0 as empty.
            bool Empty(TP v) => isEmpty?.Invoke(v) ?? (v is null || v is string { Length: 0 });
            // An empty imported value never overwrites the stored one.
            if (Empty(value)) return;

            // A Convert node appears when the property type differs from TP, for example an int
            // property passed as int?. Stripping it lets the setter assign the member itself, with
            // the value converted back to the member's type.
            var member = property.Body is UnaryExpression { NodeType: ExpressionType.Convert } u ? u.Operand : property.Body;
            var parameter = Expression.Parameter(typeof(TP));
            var setter = Expression.Lambda<Action<TP>>(Expression.Assign(member, Expression.Convert(parameter, member.Type)), parameter).Compile();
            // An empty stored value, or forceNew, takes the new value without asking.
            if (forceNew || Empty(old))
            {
                setter(value);
                return;
            }

            format ??= x => x?.ToString();
            // The dialog shows both values through format, and the closure captures the new value
            // for Apply.
            resolver._conflicts.Add(new Conflict(key, name, format(old), format(value), resolver._preferNew, () => setter(value)));
        }
    }

    /// <summary>
    /// Every conflict this resolver creates starts with UseNew set to this value.
    /// </summary>
    private readonly bool _preferNew = preferNew;
}
