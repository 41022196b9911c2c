/*
 * Offers FindVm overloads that look up the view model for one model object or for a sequence of
 * them, passing the call to the core implementation and falling back to EntityRepository.Instance
 * when no repository is given.
 */
using System.Collections.Generic;
using SelreLin.Core.ViewModel;

namespace SelreLin.App.ViewModel;

internal static class ModelConverterExtensions
{
    public static TVm FindVm<TVm>(this object model, EntityRepository repository = null)
        where TVm : class, IViewModelEntity, new()
    {
        return global::SelreLin.Core.ViewModel.ModelConverterExtensions.FindVm<TVm>(model,
            repository ?? EntityRepository.Instance);
    }

    public static List<TVm> FindVm<TVm>(this IEnumerable<object> models, EntityRepository repository = null)
        where TVm : class, IViewModelEntity, new()
    {
        return global::SelreLin.Core.ViewModel.ModelConverterExtensions.FindVm<TVm>(models,
            repository ?? EntityRepository.Instance);
    }
}
