namespace SelreLin.Localization.Properties;

public static class RExtensions
{
    public static string Get(this R key) => CustomResourceManager.Get(key);

    public static string Value(this R key) => key.Get();
}

public static class Source { }
