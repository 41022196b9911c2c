/*
 * A XAML markup extension that returns its stored integer as an int value, so markup can supply a
 * typed Int32 instead of text.
 */
using System.Windows.Markup;

namespace SelreLin.UI.Controls;

/// <summary>
/// Int32 extension
/// </summary>
#pragma warning disable CS9113 // Parameter is unread.
public sealed class Int32Extension : MarkupExtension
#pragma warning restore CS9113 // Parameter is unread.
{
    /// <summary>
    /// The constructor argument lets XAML pass the number positionally inside the extension braces.
    /// </summary>
    public Int32Extension(int value)
    {
        Value = value;
    }

    /// <summary>
    /// 取得變數
    /// get variable
    /// </summary>
    public int Value { get; set; }

    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        return Value;
    }
}
