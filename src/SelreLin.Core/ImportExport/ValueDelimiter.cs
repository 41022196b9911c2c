/*
 * Delimiter choices for CSV files, each with a localized display text.
 */
using SelreLin.Core.Localization;
using SelreLin.Core.Properties;

namespace SelreLin.Core.ImportExport;

public enum ValueDelimiter
{
    [LocalizedDescription(R.Tab)] Tab,
    [LocalizedDescription(R.Comma)] Comma,
    [LocalizedDescription(R.Semicolon)] Semicolon,
}
