using SelreLin.Localization.Properties;

namespace SelreLin.App.Properties;

// the app's own string tables the dialogs name (their resx designer classes are missing); texts come from R where it has them
internal static class Resources
{
    public static string SpeedMinimum => R.Min.Get();
    public static string SpeedMaximum => R.Max.Get();
    public static string Time_60 => R.EndTime.Get();
    public static string Weathers1 => "Sunny;Partly cloudy;Cloudy;Fog;Rain;Snow";
    public static string SplitByLane_2 => R.GenerateFilePerLane.Get();
    public static string Total => R.Total.Get();
    public static string Lap => R.Lap.Get();
    public static string Class_9 => R.Class.Get();
    public static string Port_78 => R.Port.Get();
    public static string Timer_3 => R.Time.Get();
    public static string StartLights => R.StartLights.Get();
}

internal static class Titles
{
    public static string _Wind => R.Wind.Get();
    public static string _Weather => R.Weather.Get();
    public static string AirTemperature => R.AirTemp.Get();
    public static string SnowTemperature => R.SnowTemp.Get();
    public static string Humidity => R.Humidity.Get();
    public static string Average => R.Average.Get();
}
