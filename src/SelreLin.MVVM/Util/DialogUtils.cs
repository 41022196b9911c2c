/*
 * Shows modal message boxes with localized captions: error messages and yes/no confirmations for
 * deleting or overwriting.
 */
using System.Windows;
using SelreLin.Localization;
using SelreLin.Localization.Properties;

namespace SelreLin.MVVM.Util;

/// <summary>
/// Message boxes for errors and confirmations.
/// </summary>
public static class DialogUtils
{
    /// <summary>
    /// When a message is given it comes first, then a blank line, then the exception's message;
    /// "Save failed" with "Disk full" gives two paragraphs.
    /// </summary>
    public static void ShowErrorDialog(this Exception ex, string? message = null) =>
        ShowErrorDialog(message == null ? ex.Message : $"{message}{Environment.NewLine}{Environment.NewLine}{ex.Message}");

    public static void ShowErrorDialog(string message) =>
        MessageBox.Show(message, R.Error.Get(), MessageBoxButton.OK, MessageBoxImage.Error);

    /// <summary>Asks "Delete {what} '{name}'?"; true on yes.</summary>
    public static bool ShowDeleteConfirmation(string what, string? name = null) =>
        MessageBox.Show(string.Format(R.MsgDeleteConfirmationItem.Get(), what, name), R.MsgDeleteConfirmation.Get(),
            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

    /// <summary>
    /// The enum is turned into its localized text first, or its name if no text exists.
    /// </summary>
    public static bool ShowDeleteConfirmation(Enum what, string? name = null) => ShowDeleteConfirmation(CustomResourceManager.Get(what), name);

    /// <summary>Asks "{what} '{name}' already exists. Overwrite?"; true on yes.</summary>
    public static bool ShowOverwriteConfirmation(string what, string name) =>
        MessageBox.Show(string.Format(R.MsgOverwriteConfirmationItem.Get(), what, name), R.MsgOverwriteData.Get(),
            MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
}
