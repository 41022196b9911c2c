/*
 * Selection modes for a list; Multi is an alias of Multiple.
 */
namespace SelreLin.MVVM
{
    public enum ListSelectionMode
    {
        None,
        Single,
        Multiple,
        Multi = Multiple,
        Extended
    }
}
