using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace SelreLin.Localization;

public class CustomResourceManager : ResourceManager
{
    private static readonly ConcurrentDictionary<Type, ResourceManager> KeyManagers = new();

    // keys differing only in case (Address/address) share one text
    public CustomResourceManager(string baseName, Assembly assembly) : base(baseName, assembly) => IgnoreCase = true;

    // a key without text shows as its name
    public override string GetString(string name, CultureInfo? culture) => base.GetString(name, culture) ?? name;

    // the manager of a key enum: its assembly's RManager.Instance, else "<enum namespace>.Resources"
    public static ResourceManager For(Type keyType) => KeyManagers.GetOrAdd(keyType, t =>
        t.Assembly.GetType($"{t.Namespace}.RManager")?.GetProperty("Instance")?.GetValue(null) as ResourceManager
        ?? new CustomResourceManager($"{t.Namespace}.Resources", t.Assembly));

    public static string Get(Enum key) => For(key.GetType()).GetString(key.ToString()) ?? key.ToString();
}
