using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SelreLin.MVVM;

/// <summary>
/// Filtered, sorted view over a collection of view models, kept up to date with it.
/// </summary>
public class ViewWrapper<T> : PropertyChangedBase
{
    public ViewWrapper(IEnumerable source, Func<T, IComparable?>? sortBy = null, Predicate<T>? filter = null)
    {
        // The typed delegates are wrapped with casts, so every source item must be a T or sorting
        // and filtering throw InvalidCastException.
        View = new FilteredView(source, sortBy == null ? null : x => sortBy((T)x));
        if (filter != null)
            View.Filter = x => filter((T)x);
    }

    /// <summary>The items that pass the filter, in sort order; bind lists to it.</summary>
    public FilteredView View { get; }

    /// <summary>
    /// Re-enumerated on each access; it always reflects the current view content.
    /// </summary>
    public IEnumerable<T> ViewItems => View.Cast<T>();

    public void Refresh() => View.Refresh();

    /// <summary>
    /// Unsubscribes from the source and its items so they stop refreshing this view.
    /// </summary>
    public virtual void Detach() => View.Detach();
}

/// <summary>
/// View wrapper that also keeps only the items whose search fields contain <see cref="SearchQuery"/>.
/// </summary>
public class SearchableViewWrapper<T> : ViewWrapper<T>
{
    private readonly Func<T, string?>[] _searchFields;
    private string _searchQuery = "";

    public SearchableViewWrapper(IEnumerable source, Func<T, IComparable?>? sortBy = null, params Func<T, string?>[] searchFields)
        : base(source, sortBy)
    {
        _searchFields = searchFields;
        View.Filter = x => Matches((T)x);
    }

    public string SearchQuery
    {
        get => _searchQuery;
        set
        {
            // Null is stored as "". The view is refreshed only when SetProperty reports a change.
            if (SetProperty(ref _searchQuery, value ?? ""))
                Refresh();
        }
    }

    private bool Matches(T item)
    {
        // Trimmed, so a blank query keeps every item. A field returning null never matches.
        // Comparison uses the current culture and ignores case.
        var query = SearchQuery.Trim();
        return query.Length == 0
               || _searchFields.Any(field => field(item)?.Contains(query, StringComparison.CurrentCultureIgnoreCase) == true);
    }
}

/// <summary>
/// The items of a source collection that pass <see cref="Filter"/>, sorted; follows the source's changes
/// and, with live sorting on, the changes of the item properties named in <see cref="LiveSortingProperties"/>.
/// </summary>
public class FilteredView : ObservableCollection<object>
{
    private readonly IEnumerable _source;
    private readonly Func<object, IComparable?>? _sortBy;
    private readonly List<INotifyPropertyChanged> _watched = [];
    private Predicate<object>? _filter;

    public FilteredView(IEnumerable source, Func<object, IComparable?>? sortBy)
    {
        _source = source;
        _sortBy = sortBy;
        if (_source is INotifyCollectionChanged notify)
            notify.CollectionChanged += Source_CollectionChanged;
        Refresh();
    }

    public Predicate<object>? Filter
    {
        get => _filter;
        set
        {
            // Every assignment rebuilds the view, including assigning the same predicate.
            _filter = value;
            Refresh();
        }
    }

    public ObservableCollection<string> LiveSortingProperties { get; } = [];

    /// <summary>
    /// Null and false both leave live sorting off.
    /// </summary>
    public bool? IsLiveSorting { get; set; }

    public void Refresh()
    {
        // Unsubscribing first keeps each item subscribed exactly once, and items that left the
        // source are no longer watched.
        Unwatch();
        _watched.AddRange(_source.OfType<INotifyPropertyChanged>());
        _watched.ForEach(x => x.PropertyChanged += Item_PropertyChanged);

        var items = _source.Cast<object>().Where(x => _filter?.Invoke(x) ?? true);
        if (_sortBy != null)
            items = items.OrderBy(_sortBy, Comparer<IComparable?>.Create((a, b) => Comparer.Default.Compare(a, b)));
        // Syncing rather than clearing gives bindings individual remove, insert and move
        // notifications instead of a reset.
        this.SyncTo(items.ToList());
    }

    public void Detach()
    {
        if (_source is INotifyCollectionChanged notify)
            notify.CollectionChanged -= Source_CollectionChanged;
        Unwatch();
    }

    private void Source_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Refresh();

    private void Unwatch()
    {
        _watched.ForEach(x => x.PropertyChanged -= Item_PropertyChanged);
        _watched.Clear();
    }

    private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null PropertyName, which stands for all properties, never triggers a refresh.
        if (IsLiveSorting == true && e.PropertyName != null && LiveSortingProperties.Contains(e.PropertyName))
            Refresh();
    }
}

/// <summary>
/// The items of a source collection that pass a filter, sorted by a key; follows the source's changes.
/// </summary>
public class FilteredObservableCollection<T> : ObservableCollection<T>, IDisposable
{
    private readonly ObservableCollection<T> _source;
    private readonly Func<T, bool> _filter;
    private readonly Func<T, IComparable?> _sortBy;

    public FilteredObservableCollection(ObservableCollection<T> source, Func<T, bool> filter, Func<T, IComparable?> sortBy)
    {
        _source = source;
        _filter = filter;
        _sortBy = sortBy;
        // Every change of the source re-filters and re-sorts the whole list. Dispose ends this.
        _source.CollectionChanged += Source_CollectionChanged;
        Sort();
    }

    /// <summary>Brings the content in line with the source again (after a sort key changed).</summary>
    public void Sort() => this.SyncTo(_source.Where(_filter).OrderBy(_sortBy, Comparer<IComparable?>.Create((a, b) => Comparer.Default.Compare(a, b))).ToList());

    public void Dispose()
    {
        _source.CollectionChanged -= Source_CollectionChanged;
        GC.SuppressFinalize(this);
    }

    private void Source_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Sort();
}

/// <summary>
/// The items of several collections one after another; follows their changes.
/// </summary>
public class MultiObservableCollection<T> : ObservableCollection<T>
{
    private readonly ObservableCollection<T>[] _sources;

    public MultiObservableCollection(params ObservableCollection<T>[] sources)
    {
        _sources = sources;
        foreach (var source in _sources)
            source.CollectionChanged += (_, _) => this.SyncTo(_sources.SelectMany(x => x).ToList());
        this.SyncTo(_sources.SelectMany(x => x).ToList());
    }
}

internal static class ObservableCollectionSync
{
    /// <summary>Makes the collection equal to <paramref name="items"/> with removes, inserts and moves (no reset).</summary>
    public static void SyncTo<T>(this ObservableCollection<T> collection, IList<T> items)
    {
        // Items missing from the target are removed first. For example, [A,B,C] to [C,A]: remove
        // B, then move C from 1 to 0.
        var keep = new HashSet<T>(items);
        for (var i = collection.Count - 1; i >= 0; i--)
        {
            if (!keep.Contains(collection[i]))
                collection.RemoveAt(i);
        }

        // After step i, positions 0..i equal items[0..i]. The search starts at i so already placed
        // items are never taken.
        for (var i = 0; i < items.Count; i++)
        {
            if (i < collection.Count && EqualityComparer<T>.Default.Equals(collection[i], items[i]))
                continue;

            var index = -1;
            for (var j = i; j < collection.Count; j++)
            {
                if (EqualityComparer<T>.Default.Equals(collection[j], items[i]))
                {
                    index = j;
                    break;
                }
            }
            if (index < 0)
                collection.Insert(i, items[i]);
            else
                collection.Move(index, i);
        }

        // What remains is extra copies of items that appear fewer times in the target.
        while (collection.Count > items.Count)
            collection.RemoveAt(collection.Count - 1);
    }
}
