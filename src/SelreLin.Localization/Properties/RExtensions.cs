namespace SelreLin.Localization.Properties;

public static class RExtensions
{
    public static string Get(this R key) => CustomResourceManager.Get(key);
}

public static class Source { }
