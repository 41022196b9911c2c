/*
 * Wraps one lap position of a class together with the competitors' laps at that position, each
 * turned into a LiveLap in the order given.
 */
using SelreLin.App.Data.Entities;
using System;
using System.Collections.Generic;

namespace SelreLin.App.Net.Live;

[Serializable]
class LiveLapInfo
{
    readonly LapInfo _lapInfo;
    public List<LiveLap> Times { get; } = [];

    public LiveLapInfo(LapInfo lapInfo, IEnumerable<Lap> laps)
    {
        _lapInfo = lapInfo;

        foreach (var item in laps)
            Times.Add(new LiveLap(item));
    }

    /// <summary>
    /// OrderIndex is zero-based, so the first lap reports Order 1.
    /// </summary>
    public int Order => _lapInfo.OrderIndex + 1;
    public string Name => _lapInfo.ActualName;
}
