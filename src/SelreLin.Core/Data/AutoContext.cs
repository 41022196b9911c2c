/*
 * Scope for a batch of entity edits: construction takes the layer's collection lock and suspends
 * auto-save, and disposal resumes auto-save, saves if asked, and releases the lock even when
 * saving throws. The lock is a Monitor, so dispose the scope on the thread that created it.
 */
using Microsoft.EntityFrameworkCore;

namespace SelreLin.Core.Data;

public class AutoContext : IDisposable
{
    private readonly EntityLayerBase _entityLayer;
    private readonly EntityLayerBase.CollectionLock _collectionLock;
    private readonly bool _autoSave;
    public AutoContext(EntityLayerBase entityLayer, bool autoSave = true, bool bulk = false)
    {
        // Passing bulk forces a save on dispose even when autoSave is false.
        _autoSave = autoSave || bulk;
        _collectionLock = entityLayer.LockCollections();
        _entityLayer = entityLayer;
        _entityLayer.DisableAutoSave();
    }
    public void Dispose()
    {
        // This must come before SaveChanges, which does nothing while the layer's auto-save
        // counter is above zero; with nested scopes, only the outermost one actually writes.
        _entityLayer.EnableAutoSave();
        try
        {
            if (_autoSave)
            {
                _entityLayer.SaveChanges();
            }
        }
        finally
        {
            _collectionLock.Dispose();
        }
    }
}
