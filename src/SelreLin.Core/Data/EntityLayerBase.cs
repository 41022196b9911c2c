/*
 * Base for a data layer that owns a DbContext and the observable tables mirroring its sets. Reload
 * applies migrations, fills the tables and seeds the entity id counter. Edits go through the
 * tables and are written by SaveChanges, which is skipped for a read-only layer and while
 * auto-save is suspended. DisableAutoSave and EnableAutoSave work as a counter, and
 * LockCollections hands out a Monitor-based scope; AutoContext combines both.
 */
using Microsoft.EntityFrameworkCore;

namespace SelreLin.Core.Data;

public abstract class EntityLayerBase : IDisposable
{
    /// <summary>
    /// This field is static, so the id counter is seeded from the database only on the first Reload
    /// of any layer in the process.
    /// </summary>
    private static bool _firstInit;
    public class CollectionLock : IDisposable
    {
        private readonly object _lock;
        public CollectionLock(object lockObject)
        {
            _lock = lockObject;
            Monitor.Enter(_lock);
        }
        public void Dispose()
        {
            Monitor.Exit(_lock);
        }
    }
    private readonly object _collectionLock = new object();
    /// <summary>
    /// Counts outstanding DisableAutoSave calls; SaveChanges writes only when it is zero.
    /// </summary>
    private int _saveStack = 0;

    public EntityLayerBase(bool readOnly)
    {
        ReadOnly = readOnly;
        Tables = new List<IEntityTable>();
    }

    protected abstract DbContext GetContext();
    protected abstract int GetMaxId();
    public bool ReadOnly { get; }
    public List<IEntityTable> Tables { get; }
    public event EventHandler? ReloadedTables;

    public void Reload()
    {
        SetSources();
        var context = GetContext();
        context.Database.Migrate();
        // With automatic detection off, edits are found only by the explicit DetectChanges call in
        // SaveChanges.
        context.ChangeTracker.AutoDetectChangesEnabled = false;
        ReloadTables();
        if (_firstInit == false)
        {
            _firstInit = true;
            EntityBase.SetMaxId(GetMaxId());
        }
        ReloadedTables?.Invoke(this, EventArgs.Empty);
    }

    public void Unload(bool saveBeforeUnload)
    {
        if (saveBeforeUnload) { SaveChanges(); }
        foreach (var table in Tables)
        {
            table.Clear();
        }
        GetContext().Dispose();
    }

    protected abstract void SetSources();
    protected abstract void ReloadTables();

    public void Dispose()
    {
        GetContext().Dispose();
    }

    public T? FindItem<T>(T item)
        where T : EntityBase
    {
        if (item == null) return null;
        // Single throws unless exactly one table is registered for exactly type T; Find returns
        // null when no entity has the id.
        return ((EntityTable<T>)Tables.Single(x => x.GetModelType() == typeof(T))).GetModel(item.Id);
    }

    public List<T> FindItems<T>(IEnumerable<T> items)
        where T : EntityBase
    {
        var table = (EntityTable<T>)Tables.Single(x => x.GetModelType() == typeof(T));
        var source = new List<T>();
        foreach (var item in items)
        {
            // Maps each item to the instance held by this layer, and throws on the first id it
            // cannot find.
            var model = table.GetModel(item.Id) ?? throw new Exception($"Model with id {item.Id} not found");
            source.Add(model);
        }
        return source;
    }

    /// <summary>
    /// This lock is static, so saves and counter changes are serialized across every layer
    /// instance.
    /// </summary>
    private static readonly object _saveLock = new object();
    public void SaveChanges()
    {
        if (ReadOnly) return;
        lock (_saveLock)
        {
            if (_saveStack == 0)
            {
                var context = GetContext();
                context.ChangeTracker.DetectChanges();
                if (context.ChangeTracker.HasChanges())
                    context.SaveChanges();
            }
        }
    }

    public void DisableAutoSave()
    {
        lock (_saveLock)
        {
            _saveStack++;
        }
    }

    public void EnableAutoSave()
    {
        lock (_saveLock)
        {
            // Stops at zero, so an unmatched Enable call has no effect.
            if (_saveStack > 0)
                _saveStack--;
        }
    }

    public CollectionLock LockCollections()
    {
        return new CollectionLock(_collectionLock);
    }
}
