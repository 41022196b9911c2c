using System.Windows;
using System.Windows.Input;

namespace SelreLin.MVVM.Services;

/// <summary>
/// Dialog window that opens next to the mouse cursor.
/// </summary>
public class DialogWindow : Window
{
    public DialogWindow()
    {
        WindowStartupLocation = WindowStartupLocation.Manual;
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Loaded += (_, _) => OnPosition();
    }

    /// <summary>Places the window once its size is known; by default centred on the cursor.</summary>
    protected virtual void OnPosition()
    {
        SetCursorOffset(-ActualWidth / 2, -ActualHeight / 2);
    }

    /// <summary>Puts the window's top left corner at the cursor plus the offset, kept on the screen.</summary>
    public void SetCursorOffset(double x, double y)
    {
        var cursor = PointToScreen(Mouse.GetPosition(this));
        if (PresentationSource.FromVisual(this)?.CompositionTarget is { } target)
            cursor = target.TransformFromDevice.Transform(cursor);

        var area = SystemParameters.WorkArea;
        Left = Math.Max(area.Left, Math.Min(cursor.X + x, area.Right - ActualWidth));
        Top = Math.Max(area.Top, Math.Min(cursor.Y + y, area.Bottom - ActualHeight));
    }
}
