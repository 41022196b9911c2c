/*
 * Observable collection kept in step with an EF Core DbSet: add and remove calls change both the
 * collection and the set, and Reload refills the collection from the set. SetSource must be called
 * first, because Source throws InvalidOperationException until then.
 */
using SelreLin.Lib.Extensions;
using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;

namespace SelreLin.Core.Data;

public class EntityTable<T> : ObservableCollection<T>, IEntityTable where T : EntityBase
{
    private DbSet<T>? _source;
    public DbSet<T> Source => _source ?? throw new InvalidOperationException();

    public void SetSource(DbSet<T> source)
    {
        _source = source;
    }

    public T AddItem(T item)
    {
        var entry = Source.Add(item);
        this.Add(item);
        return entry.Entity;
    }

    public void RemoveItem(T item)
    {
        Remove(item);
        Source.Remove(item);
    }

    public void RemoveItems(IEnumerable<T> items)
    {
        // Pass a separate sequence, not this table itself, because removing from the same
        // collection while enumerating it throws.
        foreach (var item in items)
        {
            Remove(item);
            Source.Remove(item);
        }
    }

    public void Reload()
    {
        Clear();
        this.AddRange(Source);
    }

    public Type GetModelType()
    {
        return typeof(T);
    }
    public T? GetModel(int id)
    {
        return Source.Find(id);
    }
}
