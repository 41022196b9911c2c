// Get() and [LocalizedDescription] for SelreLin.Core's own key enum R (SelreLin.Core.Properties.R), read through Core's RManager.
namespace SelreLin.Core.Properties
{
    public static class EnumResourceExtensions
    {
        public static string Get<TKey>(this TKey key) where TKey : struct, Enum => SelreLin.Localization.CustomResourceManager.Get(key);
    }
}

namespace SelreLin.Core.Localization
{
    /// <summary>
    /// Takes object because System.Enum cannot be an attribute parameter type. A key that is not an
    /// enum throws InvalidCastException when the attribute is created.
    /// </summary>
    public class LocalizedDescriptionAttribute(object key) : SelreLin.Localization.LocalizedDescriptionAttribute((Enum)key);
}
