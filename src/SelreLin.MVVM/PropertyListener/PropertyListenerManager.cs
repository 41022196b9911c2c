using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelreLin.MVVM.Attributes;

namespace SelreLin.MVVM.PropertyListener;

/// <summary>
/// Raises the change of each [DependsOn] property when one of its sources changes.
/// A source is a property path ("Hill.Name") from the attribute's context (the object itself,
/// its Model or its Computed); "Context|Path" starts from the named property of the object instead.
/// A bare [DependsOn] follows the property of the same name in its context.
/// </summary>
public class PropertyListenerManager
{
    private readonly ConcurrentDictionary<Type, (string Target, string[] Path)[]> _dependencies = new();
    private readonly ConditionalWeakTable<object, List<PathListener>> _listeners = new();

    public void Attach(object target, Action<string> raise)
    {
        Detach(target);
        var listeners = GetDependencies(target.GetType())
            .Select(d => new PathListener(target, d.Path, 0, () => raise(d.Target)))
            .ToList();
        _listeners.Add(target, listeners);
    }

    public void Detach(object target)
    {
        if (!_listeners.TryGetValue(target, out var listeners))
            return;

        listeners.ForEach(x => x.Dispose());
        _listeners.Remove(target);
    }

    private (string Target, string[] Path)[] GetDependencies(Type type) => _dependencies.GetOrAdd(type, t =>
        t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .SelectMany(p => p.GetCustomAttributes<DependsOnAttribute>(true)
                .SelectMany(a => (a.Properties.Length > 0 ? a.Properties : [p.Name])
                    .Select(source => (p.Name, Path: ToPath(a.ContextPath, source)))))
            .Where(d => !(d.Path.Length == 1 && d.Path[0] == d.Name))
            .Distinct()
            .ToArray());

    private static string[] ToPath(string? contextPath, string source)
    {
        var split = source.Split('|', 2);
        var path = split.Length == 2 ? split[0] + "." + split[1] : contextPath == null ? source : contextPath + "." + source;
        return path.Split('.', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>Follows one step of a path and, below it, the rest of the path on the current value.</summary>
    private sealed class PathListener : IDisposable
    {
        private readonly string[] _path;
        private readonly int _index;
        private readonly Action _changed;
        private readonly INotifyPropertyChanged? _source;
        private PathListener? _next;

        public PathListener(object? source, string[] path, int index, Action changed)
        {
            _path = path;
            _index = index;
            _changed = changed;
            _source = source as INotifyPropertyChanged;
            if (_source != null)
                _source.PropertyChanged += Source_PropertyChanged;
            Follow();
        }

        public void Dispose()
        {
            if (_source != null)
                _source.PropertyChanged -= Source_PropertyChanged;
            _next?.Dispose();
        }

        private void Follow()
        {
            _next?.Dispose();
            _next = _index + 1 < _path.Length && _source != null
                ? new PathListener(GetValue(_source, _path[_index]), _path, _index + 1, _changed)
                : null;
        }

        private static object? GetValue(object source, string name)
        {
            // Walk up so that a property hidden with "new" finds its most derived form.
            for (var type = source.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property == null || property.GetIndexParameters().Length > 0)
                    continue;
                try
                {
                    return property.GetValue(source);
                }
                catch (TargetInvocationException)
                {
                    return null; // a getter that cannot give a value yet (e.g. no computation context): nothing to follow
                }
            }
            return null;
        }

        private void Source_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _path[_index])
                return;

            Follow();
            _changed();
        }
    }
}
