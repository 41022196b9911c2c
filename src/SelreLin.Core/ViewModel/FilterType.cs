/*
 * Offers two filter choices, All and Current, each with a localized description.
 */
using SelreLin.Core.Localization;
using SelreLin.Core.Properties;

namespace SelreLin.Core.ViewModel
{
    public enum FilterType
    {
        [LocalizedDescription(R.All)]
        All,
        [LocalizedDescription(R.Current)]
        Current
    }
}
