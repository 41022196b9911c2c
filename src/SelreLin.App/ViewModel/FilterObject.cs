namespace SelreLin.App.ViewModel;

/// <summary>A value and its text in a filter list; equal when both are.</summary>
public record FilterObject(object? Value, string DisplayText)
{
    public override string ToString() => DisplayText;
}
