/*
 * Maps the property names that views and reports ask for to their text. Most return the text of a
 * localization key through Get. A few return fixed literals that are not looked up.
 */
using SelreLin.Localization.Properties;

namespace SelreLin.App.Properties;

// The app's resx strings (Resources/Titles designer classes): the translated text where a key has it.
internal static class Resources
{
    public static string SpeedMinimum => "min";
    public static string SpeedMaximum => "max";
    public static string Time_60 => R.EndTime.Get();
    /// <summary>
    /// One string, with entries separated by semicolons. Callers that need the separate entries
    /// must split it.
    /// </summary>
    public static string Weathers1 => "Sunny;Cloudy;Overcast;Fog;Snow;Rain";
    public static string SplitByLane_2 => R.GenerateFilePerLane.Get();
    public static string Total => R.Total.Get();
    public static string Lap => R.Lap.Get();
    public static string Class_9 => R.Class.Get();
    public static string Port_78 => R.Port.Get();
    public static string Timer_3 => "Timer";
    public static string StartLights => R.StartLights.Get();
}

/// <summary>
/// These titles follow the same pattern. Each property calls Get on every access and does not store
/// the text.
/// </summary>
internal static class Titles
{
    public static string _Wind => R.Wind.Get();
    public static string _Weather => R.Weather.Get();
    public static string AirTemperature => R.Air.Get();
    public static string SnowTemperature => R.Snow.Get();
    public static string Humidity => R.Humidity.Get();
    public static string Average => R.Average.Get();
}
