/*
 * Base listener that subscribes to every item of an observable collection and to its computed
 * companion, and turns property-change notifications into PropertyName edits. Model changes go
 * with the model lookup to HandleEdit. Computed changes are mapped through the computed lookup and
 * reported against the computed entity's Model, so either way the edit is tied to the model item.
 * If a lookup is empty, that side is not subscribed at all.
 */
using SelreLin.App.Computation;
using SelreLin.App.Computation.Entities;
using SelreLin.Core.Data;
using SelreLin.MVVM;
using System.Collections.ObjectModel;

namespace SelreLin.App.Business.Edits;

public abstract class ComputedEditListener<TModel, TComputed>(ObservableCollection<TModel> collection,
                                   ComputeContext compute,
                                   Dictionary<string, PropertyName> lookup,
                                   Dictionary<string, PropertyName> computedLookup)
    : TypedEditListener<TModel>(collection)
    where TModel : EntityBase
    where TComputed : ComputedEntity<TModel>, new() {
    // set before the base constructor attaches the items of the collection
    private readonly Dictionary<string, PropertyName> _lookup = lookup;
    private readonly Dictionary<string, PropertyName> _computedLookup = computedLookup;

    protected ComputeContext Compute {
        get;
    } = compute;

    protected abstract TComputed GetComputed(TModel item);

    /// <summary>
    /// Handlers are added only for non-empty lookups. Detach repeats the same checks so it removes
    /// exactly what was added, and it must reach the same computed instance that was subscribed
    /// here.
    /// </summary>
    protected override void Attach(TModel item) {
        if (_lookup.Any()) {
            item.PropertyChanged += PropertyChanged;
        }

        if (_computedLookup.Any()) {
            GetComputed(item).PropertyChanged += ComputedPropertyChanged;
        }
    }

    protected override void Detach(TModel item) {
        if (_lookup.Any()) {
            item.PropertyChanged -= PropertyChanged;
        }

        if (_computedLookup.Any()) {
            GetComputed(item).PropertyChanged -= ComputedPropertyChanged;
        }
    }

    private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        HandleEdit(sender, e, _lookup);
    }

    private void ComputedPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // Notifications from anything that is not a TComputed are ignored. So are null property
        // names, which by convention mean all properties changed, and names missing from the
        // computed lookup.
        if (sender is not TComputed computed) {
            return;
        }

        if (e.PropertyName is not null && _computedLookup.TryGetValue(e.PropertyName, out var name)) {
            HandleEdit(computed.Model, name);
        }
    }
}
