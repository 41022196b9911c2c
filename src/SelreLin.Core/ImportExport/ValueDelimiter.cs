namespace SelreLin.Core.ImportExport;

public enum ValueDelimiter
{
    Tab,
    Comma,
    Semicolon,
}
