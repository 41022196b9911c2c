/*
 * Lets an entity be initialized with a model object and a repository.
 */
namespace SelreLin.Core.ViewModel
{
    public interface IViewModelEntity
    {
        void InitializeRepo(object model, ViewModelRepositoryBase repo);
    }
}
