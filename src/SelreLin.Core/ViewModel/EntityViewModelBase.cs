using System.Linq.Expressions;
using System.Reflection;
using SelreLin.Core.Data;
using SelreLin.MVVM;

namespace SelreLin.Core.ViewModel;

/// <summary>
/// View model of one entity: its model, id and selection; sets navigation properties from a model or its view model.
/// </summary>
public abstract class EntityViewModelBase<TModel> : ViewModelBase
    where TModel : EntityBase
{
    private bool _isSelected;

    public TModel Model { get; private set; }

    public int Id => Model.Id;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// The cast throws when model is not a TModel. PreInit runs after Model is set.
    /// </summary>
    protected void InitializeModel(object model)
    {
        Model = (TModel)model;
        PreInit();
    }

    protected virtual void PreInit()
    {
    }

    /// <summary>Sets the property to the given model (or the model of the given view model), or clears it for anything else; true if it changed.</summary>
    protected bool SafeSetOrClear<T>(object value, Expression<Func<TModel, T>> property) where T : class
    {
        // property must be a plain property access such as m => m.Club; any other expression fails
        // the casts.
        var info = (PropertyInfo)((MemberExpression)property.Body).Member;
        return SafeSetOrClear(value, (model, val) => info.SetValue(model, val), property);
    }

    protected bool SafeSetOrClear<T>(object value, Action<TModel, T> set, Expression<Func<TModel, T>> property) where T : class
    {
        // value may be a T, or any object with a Model property holding a T. Null or anything else
        // clears the property.
        var model = value as T ?? value?.GetType().GetProperty(nameof(Model))?.GetValue(value) as T;
        // If it is the same instance, nothing is set and no change is raised.
        if (ReferenceEquals(property.Compile()(Model), model))
            return false;

        set(Model, model);
        // The event uses the model property's name, so the view model needs a property of that
        // name for bindings to update.
        OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        return true;
    }
}

public static class ModelConverterExtensions
{
    /// <summary>
    /// A null model gives null. Uses the first mapping that is a collection of TVm and creates the
    /// view model if it is missing; First throws when no such mapping is registered.
    /// </summary>
    public static TVm FindVm<TVm>(object model, ViewModelRepositoryBase repository)
        where TVm : class, IViewModelEntity, new()
    {
        if (model == null)
            return null;
        var mapping = repository.Mappings.OfType<ICollection<TVm>>().First();
        return (TVm)((IViewModelMapping)mapping).GetViewModel(model);
    }

    public static List<TVm> FindVm<TVm>(IEnumerable<object> models, ViewModelRepositoryBase repository)
        where TVm : class, IViewModelEntity, new()
        => models.Select(x => FindVm<TVm>(x, repository)).ToList();
}
