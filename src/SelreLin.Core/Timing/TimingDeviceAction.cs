/*
 * Wraps one user-invokable action for a timing device with its label, optional icon and colour,
 * and runs it through a generated command that catches any exception, logs it and shows an error
 * dialog instead of letting it escape.
 */
using CommunityToolkit.Mvvm.Input;
using FontAwesome5;
using System.Windows.Media;
using System;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace SelreLin.Core.Timing;

public partial class TimingDeviceAction
{
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    [RelayCommand]
    private void Execute()
    {
        try
        {
            Action();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Timing action");
            ViewModel.Common.ShowErrorDialog(ex);
        }
    }

    /// <summary>
    /// A disabled action ignores the given colour and always shows LightGray, so the colour
    /// reflects the enabled state.
    /// </summary>
    public TimingDeviceAction(bool enabled, Action action, string text, EFontAwesomeIcon icon, Color color)
    {
        Enabled = enabled;
        Action = action;
        Text = text;
        Icon = icon;
        Color = Enabled ? color : Colors.LightGray;
    }

    /// <summary>
    /// Defaults the colour to DimGray, which only applies when the action is enabled.
    /// </summary>
    public TimingDeviceAction(bool enabled, Action action, string text, EFontAwesomeIcon icon)
        : this(enabled, action, text, icon, Colors.DimGray)
    {
    }

    /// <summary>
    /// Uses the enum's default value as the icon.
    /// </summary>
    public TimingDeviceAction(bool enabled, Action action, string text)
        : this(enabled, action, text, default)
    {
    }

    public bool Enabled { get; }

    public Action Action { get; }

    public string Text { get; }

    public EFontAwesomeIcon Icon { get; }

    public Color Color { get; }
}
