using AnyAscii;

namespace SelreLin.Lib.Extensions;

public static class AsciiExtensions
{
    /// <summary>The text in plain ASCII letters (Bjørn Müller → Bjorn Muller), as FIS files want it.</summary>
    public static string FoldToASCII(this string value) => value.Transliterate();
}
