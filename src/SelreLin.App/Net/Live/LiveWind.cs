/*
 * Wind speed, direction and per-value readings with an optional side.
 */
namespace SelreLin.App.Net.Live;

public record LiveWindValue(decimal Tws, int? Side);

public record LiveWind(decimal Tws, string Direction, LiveWindValue[] Values);
