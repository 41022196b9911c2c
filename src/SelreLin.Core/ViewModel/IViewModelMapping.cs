/*
 * Maps a model object to a view model, with an addData-flagged initialization.
 */
namespace SelreLin.Core.ViewModel
{
    public interface IViewModelMapping
    {
        object GetViewModel(object model);
        void Initialize(bool addData);
    }
}
