/*
 * Checks that keys of R resolve to English text, including numeric casts and keys that differ only
 * in case. It also checks that every key has an entry, that enum descriptions resolve, and what
 * CustomResourceManager returns for a missing culture or key.
 */
using System.Globalization;
using System.Resources;
using SelreLin.Localization;
using SelreLin.Localization.Properties;

namespace SelreLin.Tests.Localization;

public class LocalizationTests
{
    /// <summary>
    /// The three members cover the three GetDescription cases: a resource key, a plain text, and no
    /// attribute at all.
    /// </summary>
    private enum ConnectionMode
    {
        [LocalizedDescription(R.TcpClient)] Tcp,
        [LocalizedDescription("1/3")] Third,
        Plain
    }

    [Fact]
    public void Get_ResolvesKeyAndNumericCastToEnglishText()
    {
        Assert.Equal("Add class", R.AddClass.Get());
        // A number cast to R has to resolve like the member with that value.
        Assert.Equal("Automatic messages", ((R)711).Get()); // LiveSettingsDialogVm
        Assert.Equal("Delete all results of class A in round 2?", string.Format(R.DeleteAllResultsForClassInRound.Get(), "A", 2));
    }

    [Fact]
    public void Get_KeysDifferingOnlyInCaseShareOneText()
    {
        // Address and address are separate members but read one text.
        Assert.Equal(R.Address.Get(), R.address.Get());
        Assert.Equal("View", R.view.Get());
    }

    [Fact]
    public void EveryKeyHasAText()
    {
        var set = CustomResourceManager.For(typeof(R)).GetResourceSet(CultureInfo.InvariantCulture, true, true)!;
        // The set ignores case, because keys that differ only in case share one entry.
        var names = set.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        Assert.Empty(Enum.GetNames<R>().Where(n => !names.Contains(n)));
    }

    [Fact]
    public void GetDescription_ReadsLocalizedPlainOrName()
    {
        Assert.Equal("TCP client", ConnectionMode.Tcp.GetDescription());
        Assert.Equal("1/3", ConnectionMode.Third.GetDescription());
        Assert.Equal("Plain", ConnectionMode.Plain.GetDescription());
    }

    [Fact]
    public void MissingTranslation_FallsBackToEnglishThenToKeyName()
    {
        // German has no text for AddClass, so the English text is returned; an unknown key returns
        // its own name.
        var manager = new CustomResourceManager("SelreLin.Localization.Properties.Resources", typeof(R).Assembly);
        Assert.Equal("Add class", manager.GetString("AddClass", new CultureInfo("de-DE")));
        Assert.Equal("NoSuchKey", manager.GetString("NoSuchKey"));
    }
}
