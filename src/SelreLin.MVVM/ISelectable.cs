/*
 * Lets an item expose a read-write selection flag.
 */
namespace SelreLin.MVVM
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
