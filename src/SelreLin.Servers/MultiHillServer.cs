/*
 * Base for receivers that serve several hills: SetHills stores a map from the device's channel
 * index to a hill id, and GetHillId looks it up.
 */
using System;
using System.Linq;
using SelreLin.Servers.Types;

namespace SelreLin.Servers;

public abstract class MultiHillServer : ReceiverServer
{
    private int?[] _hillMap = Array.Empty<int?>();

    protected MultiHillServer(IServerHandler handler) : base(handler)
    {
    }

    public void SetHills(int?[] hillMap)
    {
        _hillMap = hillMap;
    }

    /// <summary>
    /// A null index or one outside the map gives null: with a map of [5, null, 7], index 2 gives 7
    /// and index 9 gives null.
    /// </summary>
    protected int? GetHillId(int? index)
    {
        if (!index.HasValue) return null;
        return _hillMap.ElementAtOrDefault(index.Value);
    }
}
