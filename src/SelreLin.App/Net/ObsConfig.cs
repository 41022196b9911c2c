/*
 * Serializable OBS settings that hold the connection URL and password, a scene name for each of
 * the start, jump, flight, outrun and replay phases, switches for each phase, and decimal delays
 * and durations.
 */
using System;

namespace SelreLin.App.Net;

[Serializable]
public class ObsConfig
{
    public string URL { get; set; }
    public string Password { get; set; }
    public string StartScene { get; set; }
    public string JumpScene { get; set; }
    /// <summary>
    /// Jump, flight, outrun and replay switches default to on, and only JumpDelay and OutrunDelay
    /// default to zero.
    /// </summary>
    public bool EnableJumpTrigger { get; set; } = true;
    public string FlightScene { get; set; }
    public bool EnableFlight { get; set; } = true;
    public bool EnableAutoOutrun { get; set; } = true;
    public string OutrunScene { get; set; }
    public bool EnableReplay { get; set; } = true;
    public string ReplayScene { get; set; }
    public bool EnableAutoReplay { get; set; } = true;

    public decimal JumpDelay { get; set; }
    public decimal FlightDelay { get; set; } = 3m;
    public decimal FlightTime { get; set; } = 5m;
    public decimal OutrunDelay { get; set; }
    public decimal ReplayDelay { get; set; } = 1m;
    public decimal ReplayTime { get; set; } = 5m;
}
