using System.Collections.ObjectModel;
using SelreLin.Core.Data;

namespace SelreLin.Core.ViewModel
{
    public static class EntityVmExtensions
    {
        /// <summary>Creates the view model of an entity and ties it to the repository.</summary>
        public static TVm ToVm<TVm>(this EntityBase model, ViewModelRepositoryBase repo)
            where TVm : IViewModelEntity, new()
        {
            var vm = new TVm();
            vm.InitializeRepo(model, repo);
            return vm;
        }
    }
}

// The page view models call these on the repository's mappings with only SelreLin.MVVM imported.
namespace SelreLin.MVVM
{
    public static class ViewModelMappingExtensions
    {
        public static ViewWrapper<T> WrapView<T>(this ObservableCollection<T> source, Func<T, IComparable?>? sortBy = null, Predicate<T>? filter = null)
            => new(source, sortBy, filter);

        public static SearchableViewWrapper<T> WrapViewSearchable<T>(this ObservableCollection<T> source, Func<T, IComparable?> sortBy, params Func<T, string?>[] searchFields)
            => new(source, sortBy, searchFields);

        extension<T>(ObservableCollection<T> source)
        {
            /// <summary>The items with an empty (null) entry first, following the source; for "none" in a selection list.</summary>
            public ObservableCollection<object?> WithEmpty
            {
                get
                {
                    var items = new ObservableCollection<object?>([null, .. source.Cast<object?>()]);
                    source.CollectionChanged += (_, _) =>
                    {
                        items.Clear();
                        foreach (var item in source.Cast<object?>().Prepend(null)) items.Add(item);
                    };
                    return items;
                }
            }
        }
    }
}
