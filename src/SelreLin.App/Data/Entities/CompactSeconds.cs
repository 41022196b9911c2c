/*
 * Holds one seconds value per finishing rank and stores it as a comma-separated string of
 * integers. TryLoad replaces the list from such a string, and Serialize writes it back. Lookup
 * maps a 1-based rank to its value.
 */
using Serilog;

namespace SelreLin.App.Data.Entities;

public class CompactSeconds
{
    public static readonly int[] DefaultList = [
        0, 6, 12, 17, 22, 26, 30, 33, 36, 38,
        40, 42, 44, 46, 48, 50, 52, 54, 56, 60,
        65, 65, 65, 70, 70, 70, 75, 75, 75, 80,
        80, 80, 85, 85, 85, 90,
    ];

    public int[] List { get; set; } = [.. DefaultList];

    public string Serialize() => string.Join(',', List);

    /// <summary>
    /// A blank string or any entry that fails to parse leaves List unchanged. A parse failure is
    /// logged as a warning.
    /// </summary>
    public void TryLoad(string serialized)
    {
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return;
        }

        try
        {
            List = serialized.Split(',').Select(int.Parse).ToArray();
        }
        catch (Exception e)
        {
            Log.Warning(e, "Could not load compact seconds");
        }
    }

    public int? Lookup(int? rank)
    {
        return Lookup(List, rank);
    }

    /// <summary>
    /// Rank 1 reads index 0, which is 0 in the default list. Rank 40 is past the 36 default
    /// entries, so it returns the last value, 90. A null or non-positive rank gives null, and an
    /// empty list gives 0.
    /// </summary>
    public static int? Lookup(int[] list, int? rank)
    {
        if (rank is null or <= 0)
        {
            return null;
        }

        if (list.Length == 0)
        {
            return 0;
        }

        var index = rank.Value - 1;
        if (index >= list.Length)
        {
            return list.LastOrDefault();
        }

        return list.ElementAtOrDefault(index);
    }
}
