/*
 * Packages a batch of edits: one per changed item, holding the set of PropertyName values that
 * changed and whether the batch is from the server. The batch is exposed both as a list and as a
 * map keyed by item.
 */
using System.Collections.Concurrent;

namespace SelreLin.App.Business.Edits;

public class TypedEditEventArgs<T> : EventArgs {
    /// <summary>
    /// Each item appears once because the source dictionary's keys are unique. Each name set is
    /// stored by reference in its TypedEdit.
    /// </summary>
    public TypedEditEventArgs(bool isServer, Dictionary<T, HashSet<PropertyName>> properties) {
        foreach (var (item, names) in properties) {
            var edit = new TypedEdit<T>(isServer, item, names);

            Edits.Add(edit);

            EditsMap[item] = edit;
        }
    }

    public List<TypedEdit<T>> Edits {
        get;
    } = [];

    public Dictionary<T, TypedEdit<T>> EditsMap {
        get;
    } = [];
}

public class TypedEdit<T> {
    public TypedEdit(bool isServer, T item, HashSet<PropertyName> names) {
        IsServer = isServer;
        Item = item;
        Names = names;
    }

    public bool IsServer {
        get;
    }

    public T Item {
        get;
    }

    public HashSet<PropertyName> Names {
        get;
    }

    public bool HasStyle() {
        return Has(PropertyName.StyleA,
                   PropertyName.StyleB,
                   PropertyName.StyleC,
                   PropertyName.StyleD,
                   PropertyName.StyleE);
    }

    /// <summary>
    /// Returns true as soon as any listed name is in Names. With no arguments it returns false.
    /// </summary>
    public bool Has(params PropertyName[] names) {
        foreach (var name in names) {
            if (Names.Contains(name)) {
                return true;
            }
        }

        return false;
    }
}
