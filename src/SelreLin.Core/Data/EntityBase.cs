/*
 * Entity ids are assigned by the application: one static counter, shared by every entity type,
 * gives each new instance the next number, and any larger id set later or passed to SetMaxId
 * raises it. Example: with the counter at 10 a new entity gets 11; after Id 50 is assigned, the
 * next new entity gets 51.
 */
using SelreLin.MVVM;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelreLin.Core.Data;

public abstract class EntityBase : PropertyChangedBase
{
    private static readonly object _idLock = new object();
    private static int _highestId;
    private int _id;

    public static void SetMaxId(int id)
    {
        _highestId = Math.Max(id, _highestId);
    }

    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public int Id
    {
        get => _id;
        set
        {
            if (_id == value) { return; }
            _id = value;
            OnPropertyChanged(nameof(Id));
            _highestId = Math.Max(_highestId, value);
        }
    }

    public EntityBase()
    {
        lock (_idLock)
        {
            if (Id == 0) { Id = ++_highestId; }
        }
    }
}
