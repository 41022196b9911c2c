/*
 * Keeps the heat orderings of rank numbers for the final, semi and two quarter layouts, and
 * GetMatrix picks one by lap count. Each setter replaces an ordering only when it has the expected
 * length and holds each number from 1 to its length. Serialize and TryLoad persist the semi,
 * 25-entry quarter and 20-entry quarter orderings as 55 comma-separated numbers, in that order.
 * The final ordering always stays 1 to 4.
 */
using SelreLin.Core.Data;
using Serilog;

namespace SelreLin.App.Data.Entities;

public class KombiFinalMatrix
{
    private static readonly int[] DefaultFinalMatrix = [1, 2, 3, 4];
    public static readonly int[] SemiMatrix = [1, 4, 5, 7, 10, 2, 3, 6, 8, 9];

    public static readonly int[] QuarterMatrix25 =
    [
        1, 10, 11, 20, 21,
        4, 7, 14, 17, 24,
        5, 6, 15, 16, 25,
        2, 9, 12, 19, 22,
        3, 8, 13, 18, 23
    ];

    public static readonly int[] QuarterMatrix20 =
    [
        1, 8, 9, 16, 17,
        4, 5, 12, 13, 20,
        2, 7, 10, 15, 18,
        3, 6, 11, 14, 19
    ];

    private readonly int[] _finalMatrix = [.. DefaultFinalMatrix];

    private int[] _semiMatrix = [.. SemiMatrix];

    private int[] _quarterMatrix25 = [.. QuarterMatrix25];
    private int[] _quarterMatrix20 = [.. QuarterMatrix20];

    public int[] GetFinalMatrix() => [.. _finalMatrix];

    public int[] GetSemiMatrix() => [.. _semiMatrix];

    public int[] GetQuarter25Matrix() => [.. _quarterMatrix25];

    public int[] GetQuarter20Matrix() => [.. _quarterMatrix20];

    /// <summary>
    /// Stride is always 5. With more than two laps, a semi heat size other than 5 selects the
    /// 20-entry quarter ordering, and otherwise the 25-entry one. With two laps it selects the semi
    /// ordering, and with fewer laps the 4-entry final ordering with count 4. Semi and quarter
    /// arrays are returned as the stored instances, while the final ordering is returned as a copy.
    /// </summary>
    public int[] GetMatrix(KombiMode mode, int lapCount, out int stride, out int count)
    {
        stride = 5;
        if (lapCount > 2)
        {
            count = mode.GetQuarterCount();

            if (mode.GetSemiHeatSize() != 5)
            {
                return _quarterMatrix20;
            }

            return _quarterMatrix25;
        }

        if (lapCount == 2)
        {
            count = mode.GetSemiCount();
            return _semiMatrix;
        }

        count = _finalMatrix.Length;
        return GetFinalMatrix();
    }

    public bool SetSemi(int[] matrix)
    {
        if (Validate(matrix) == false)
        {
            return false;
        }

        if (matrix.Length != 10)
        {
            return false;
        }

        _semiMatrix = [.. matrix];
        return true;
    }

    public bool SetQuarter25(int[] matrix)
    {
        if (matrix.Length != 25)
        {
            return false;
        }

        if (Validate(matrix) == false)
        {
            return false;
        }

        _quarterMatrix25 = [.. matrix];
        return true;
    }

    public bool SetQuarter20(int[] matrix)
    {
        if (matrix.Length != 20)
        {
            return false;
        }

        if (Validate(matrix) == false)
        {
            return false;
        }

        _quarterMatrix20 = [.. matrix];
        return true;
    }

    public string Serialize()
    {
        // The output must keep this order and these lengths, because TryLoad splits the string by
        // offsets 0, 10 and 35.
        return string.Join(',', _semiMatrix.Concat(_quarterMatrix25).Concat(_quarterMatrix20));
    }

    public void TryLoad(string serialized)
    {
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return;
        }

        // A parse error aborts before any setter runs. Otherwise each segment is checked on its
        // own, so a short or invalid segment leaves only its matrix unchanged.
        try
        {
            var matrix = serialized.Split(',').Select(int.Parse).ToArray();
            SetSemi(matrix.Take(10).ToArray());
            SetQuarter25(matrix.Skip(10).Take(25).ToArray());
            SetQuarter20(matrix.Skip(35).Take(20).ToArray());
        }
        catch (Exception e)
        {
            Log.Warning(e, "Could not load kombi matrix");
        }
    }

    /// <summary>
    /// An array of length n passes only when it is a permutation of 1 to n. For example, [2,1,3]
    /// passes, while [1,1,3] fails because 2 is missing.
    /// </summary>
    private static bool Validate(int[] matrix)
    {
        for (var i = 1; i <= matrix.Length; i++)
        {
            if (matrix.Contains(i) == false)
            {
                return false;
            }
        }

        return true;
    }
}
