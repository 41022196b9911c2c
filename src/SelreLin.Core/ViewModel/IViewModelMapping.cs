namespace SelreLin.Core.ViewModel
{
    public interface IViewModelMapping
    {
        object GetModel(object model);
        void Initialize(bool addData);
    }
}
