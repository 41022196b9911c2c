/*
 * Watches an observable collection and turns property changes on its items into batched Edited
 * events. Subclasses hook and unhook each item through Attach and Detach, and route the item's
 * property changes into HandleEdit. HandleEdit records the item and a PropertyName in one of two
 * pending maps, chosen by the server flag. The first edit after a flush queues one dispatcher
 * callback. That callback raises local edits first, then server edits in a second event.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Serilog;

namespace SelreLin.App.Business.Edits;

public abstract class TypedEditListener<T> : IDisposable
{
    private readonly ObservableCollection<T> _collection;
    private readonly Dictionary<T, HashSet<PropertyName>> _pendingEdits = new();
    private readonly Dictionary<T, HashSet<PropertyName>> _pendingServerEdits = new();
    /// <summary>
    /// Holds the hooked items so a Reset, whose event args carry no old items, can still detach
    /// everything that was hooked.
    /// </summary>
    private readonly List<T> _attached = new();
    /// <summary>
    /// Decides which pending map HandleEdit writes to; it is read when an edit is recorded, not
    /// when the batch is flushed.
    /// </summary>
    private bool _isHandlingServer;
    private bool _disposed;

    protected TypedEditListener(ObservableCollection<T> collection)
    {
        _collection = collection;
        _collection.CollectionChanged += CollectionChanged;
        AttachCollection(_collection);
    }

    public event EventHandler<TypedEditEventArgs<T>>? Edited;

    public void Dispose()
    {
        // Set first so a flush already queued on the dispatcher returns without raising events.
        _disposed = true;
        _collection.CollectionChanged -= CollectionChanged;
        DetachCollection(_collection);
    }

    public void SetIsHandlingServer(bool isHandlingServer)
    {
        _isHandlingServer = isHandlingServer;
    }

    private void CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems is not null) AttachCollection(e.NewItems.Cast<T>());
                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems is not null) DetachCollection(e.OldItems.Cast<T>());
                break;
            case NotifyCollectionChangedAction.Reset:
                // Copied because DetachCollection removes from _attached while this loop runs over
                // it.
                DetachCollection(_attached.ToList());
                AttachCollection(_collection);
                break;
            case NotifyCollectionChangedAction.Replace:
                if (e.OldItems is not null) DetachCollection(e.OldItems.Cast<T>());
                if (e.NewItems is not null) AttachCollection(e.NewItems.Cast<T>());
                break;
            // A move keeps the same items, so their hooks stay in place.
            case NotifyCollectionChangedAction.Move:
            default:
                break;
        }
    }

    private void AttachCollection(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Attach(item);
            _attached.Add(item);
        }
    }

    private void DetachCollection(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Detach(item);
            _attached.Remove(item);
        }
    }

    protected abstract void Attach(T item);
    protected abstract void Detach(T item);

    protected void HandleEdit(object? sender, PropertyChangedEventArgs e,
                              Dictionary<string, PropertyName> lookup)
    {
        if (sender is not T item) return;
        // Property names missing from the lookup are ignored, so only mapped properties count as
        // edits.
        if (e.PropertyName != null && lookup.TryGetValue(e.PropertyName, out var name))
            HandleEdit(item, name);
    }

    protected void HandleEdit(T item, PropertyName name)
    {
        // Both maps being empty means no flush is queued yet; for example, three changes before
        // the dispatcher runs queue a single callback.
        if (_pendingEdits.Count == 0 && _pendingServerEdits.Count == 0)
            Application.Current.Dispatcher.BeginInvoke(FlushPendingEdits);

        var edits = _isHandlingServer ? _pendingServerEdits : _pendingEdits;

        if (!edits.TryGetValue(item, out var properties))
        {
            properties = new HashSet<PropertyName>();
            edits.Add(item, properties);
        }
        // The set collapses repeated changes to the same property of one item into one entry.
        properties.Add(name);
    }

    private void FlushPendingEdits()
    {
        if (_disposed) return;
        try
        {
            // Snapshots and clears first, so edits made inside Edited handlers start a new batch
            // that queues its own flush.
            var edits       = new Dictionary<T, HashSet<PropertyName>>(_pendingEdits);
            var serverEdits = new Dictionary<T, HashSet<PropertyName>>(_pendingServerEdits);

            _pendingEdits.Clear();
            _pendingServerEdits.Clear();

            if (edits.Any())
                Edited?.Invoke(this, new TypedEditEventArgs<T>(false, edits));

            if (serverEdits.Any())
                Edited?.Invoke(this, new TypedEditEventArgs<T>(true, serverEdits));
        }
        catch (Exception e)
        {
            // If the local Edited handler throws, the exception is logged and the server event for
            // that batch is not raised.
            Log.Error(e, "Flush pending edits");
        }
    }
}
