/*
 * Keeps an observable collection of view models in step with an observable collection of models.
 * Each model is mapped to exactly one view model by its Id. Initialize fills the collection
 * (optionally) and subscribes to source changes, and Dispose clears and unsubscribes. Models
 * matched by the ignore predicate still get a view model in the map but are left out of the
 * visible collection. All access goes through one lock.
 */
using System.Collections.ObjectModel;
using SelreLin.Core.Data;
using Serilog;

namespace SelreLin.Core.ViewModel;

public class ViewModelMapping<TModel, TVm> : ObservableCollection<TVm>, IViewModelMapping, IDisposable
    where TModel : EntityBase
    where TVm : class, IViewModelEntity, IDisposable, new()
{
    private ViewModelRepositoryBase _repo;
    private ObservableCollection<TModel> _source;
    private Predicate<TModel> _ignoreFunc;
    private readonly object _lock;
    /// <summary>
    /// Keyed by model Id, so models sharing an Id share a single view model.
    /// </summary>
    private readonly Dictionary<int, TVm> _map;

    public ViewModelMapping(ViewModelRepositoryBase repo, ObservableCollection<TModel> source, Predicate<TModel> ignoreFunc = null)
    {
        _repo = repo;
        _source = source;
        _ignoreFunc = ignoreFunc;
        _lock = new object();
        _map = new Dictionary<int, TVm>();
    }

    public void Dispose()
    {
        // Clearing happens before unsubscribing, while the lock is held, so a concurrent change
        // notification cannot add to the collection mid-clear.
        lock (_lock)
        {
            InternalClear();
            _source.CollectionChanged -= Models_CollectionChanged;
        }
    }

    public void Initialize(bool addData)
    {
        lock (_lock)
        {
            if (addData)
            {
                foreach (var model in _source)
                {
                    InternalAdd(model);
                }
            }

            _source.CollectionChanged += Models_CollectionChanged;
        }
    }

    /// <summary>
    /// Returns the existing view model for the model's Id, or creates and registers one. The source
    /// handler also uses this when adding, so a model with Id 5 that is added twice does not
    /// produce a second view model. The handler already holds the lock, and C# locks are reentrant,
    /// so the nested lock does not block.
    /// </summary>
    public object GetViewModel(object model)
    {
        lock (_lock)
        {
            var m = (TModel)model;
            return _map.TryGetValue(m.Id, out var vm)
                ? vm
                : InternalAdd(m);
        }
    }

    private TVm InternalAdd(TModel model)
    {
        // The view model is created and registered even when the predicate hides it, so
        // GetViewModel can still return it.
        var vm = model.ToVm<TVm>(_repo);
        if (_ignoreFunc == null || !_ignoreFunc(model))
        {
            Add(vm);
        }

        _map[model.Id] = vm;
        return vm;
    }

    private void InternalRemove(TModel model)
    {
        if (!_map.TryGetValue(model.Id, out var vm))
        {
            return;
        }

        // Disposed before removal. Removal from the visible collection happens only when the
        // predicate did not hide it, matching InternalAdd.
        vm.Dispose();
        if (_ignoreFunc == null || !_ignoreFunc(model))
        {
            Remove(vm);
        }

        _map.Remove(model.Id);
    }

    /// <summary>
    /// Disposes each view model in the visible collection, then empties both the collection and the
    /// Id map.
    /// </summary>
    private void InternalClear()
    {
        foreach (var vm in Items)
        {
            vm.Dispose();
        }

        Clear();
        _map.Clear();
    }

    private void Models_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        lock (_lock)
        {
            try
            {
                // Move has no case, so reordering the source leaves this collection's order
                // unchanged. Any exception is logged and swallowed, which can leave the mapping
                // partly updated.
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (var model in e.NewItems)
                            {
                                GetViewModel(model);
                            }
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        if (e.OldItems != null)
                        {
                            foreach (TModel model in e.OldItems)
                            {
                                InternalRemove(model);
                            }
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        foreach (TModel model in e.OldItems!)
                        {
                            InternalRemove(model);
                        }
                        foreach (var model in e.NewItems!)
                        {
                            GetViewModel(model);
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        // A source Reset drops every view model. They are not rebuilt from the
                        // source here.
                        InternalClear();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ViewModelMapping collections changed");
            }
        }
    }
}
