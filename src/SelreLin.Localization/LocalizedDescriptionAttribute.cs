/*
 * Lets an enum member's description come from a localized resource key, looked up each time
 * Description is read in the current culture, and reads descriptions back by member.
 */
using System.ComponentModel;
using System.Reflection;
using SelreLin.Localization.Properties;

namespace SelreLin.Localization;

public class LocalizedDescriptionAttribute : DescriptionAttribute
{
    private readonly Enum? _key;

    public LocalizedDescriptionAttribute(R key) => _key = key;

    public LocalizedDescriptionAttribute(string description) : base(description) { }

    protected LocalizedDescriptionAttribute(Enum key) => _key = key;

    public override string Description => _key == null ? base.Description : CustomResourceManager.Get(_key);
}

public static class EnumExtensions
{
    /// <summary>
    /// Falls back to the member name when the value has no field of its own, such as combined
    /// flags, or no description attribute.
    /// </summary>
    public static string GetDescription(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}
