/*
 * Covers time and string helpers: short time text, truncated time differences, age from a birth
 * date, title casing of names, and rounding of nullable decimals.
 */
using System.Globalization;
using SelreLin.Lib.Extensions;

namespace SelreLin.Tests.Lib;

public class TimeAndStringExtensionsTests
{
    [Theory]
    [InlineData(0, 0, 42, 300, true, "42.3")]
    [InlineData(0, 3, 5, 900, true, "3:05.9")]
    [InlineData(1, 2, 3, 0, false, "1:02:03")]
    public void ToShortString_DropsLeadingZeroUnits(int h, int m, int s, int ms, bool deci, string expected)
    {
        // The cases show that units which are zero at the front are dropped. 42.3 has no hours or
        // minutes, 3:05.9 pads seconds to two digits, and 1:02:03 leaves out tenths because deci
        // is false.
        var time = new TimeSpan(0, h, m, s, ms);
        Assert.Equal(expected, time.ToShortString(deci, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void SubtractNormalized_TruncatesToPrecision()
    {
        TimeOnly? start = new TimeOnly(10, 0, 0, 0);
        TimeOnly? finish = new TimeOnly(10, 25, 13, 987);

        // 25:13.987 is cut to 25:13.900, not rounded up to 25:14.0. Precision 0 drops the
        // milliseconds, a null start gives null, and precision 4 is rejected.
        Assert.Equal(new TimeSpan(0, 0, 25, 13, 900), finish.SubtractNormalized(start));
        Assert.Equal(new TimeSpan(0, 0, 25, 13, 0), finish.SubtractNormalized(start, 0));
        Assert.Null(finish.SubtractNormalized(null));
        Assert.Throws<ArgumentException>(() => finish.SubtractNormalized(start, 4));
    }

    [Fact]
    public void GetAge_CountsOnlyPassedBirthdays()
    {
        DateTime? birth = new DateTime(2000, 6, 15);
        // The birthday is 15 June, so on 14 June 2026 the age is still 25.
        Assert.Equal(25, birth.GetAge(new DateTime(2026, 6, 14)));
        Assert.Equal(26, birth.GetAge(new DateTime(2026, 6, 15)));
    }

    [Fact]
    public void ToTitleCase_NormalisesUpperCaseNames()
    {
        Assert.Equal("Kraft", "KRAFT".ToTitleCase());
        Assert.Equal("Van Der Berg", "van der BERG".ToTitleCase());
    }

    [Fact]
    public void Round_RoundsHalfAwayFromZero()
    {
        // 2.45 rounds to 2.5 when halves go away from zero; banker's rounding would give 2.4.
        Assert.Equal(2.5m, ((decimal?)2.45m).Round(1));
        Assert.Null(((decimal?)null).Round(1));
    }
}
