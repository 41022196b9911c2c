/*
 * Shows a block of text and offers two commands, one to copy it to the clipboard and one to save
 * it to a file. The RelayCommand attributes generate the commands from the private methods, which
 * requires the class to be partial.
 */
using System;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using SelreLin.MVVM;
using SelreLin.MVVM.Util;
using Serilog;
using Forms = System.Windows.Forms;

namespace SelreLin.App.ViewModel.Dialogs
{
    public partial class TextDialogViewModel : ViewModelBase
    {
        private readonly string _defaultFileName;

        /// <summary>
        /// defaultFileName only pre-fills the save dialog and may be null.
        /// </summary>
        public TextDialogViewModel(string text, string defaultFileName = null)
        {
            _defaultFileName = defaultFileName;
            DialogText = text;
        }

        public string DialogText { get; }

        [RelayCommand]
        private void CopyToClipboard()
        {
            Clipboard.SetText(DialogText);
        }

        [RelayCommand]
        private void Save()
        {
            var dialog = new Forms.SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                FileName = _defaultFileName,
                RestoreDirectory = true
            };

            // A cancelled dialog writes nothing. WriteAllText replaces any existing file, and
            // errors are logged and then shown in an error dialog instead of being thrown.
            if (dialog.ShowDialog() is Forms.DialogResult.OK)
                try
                {
                    File.WriteAllText(dialog.FileName, DialogText);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Saving text file");
                    DialogUtils.ShowErrorDialog(ex);
                }
        }
    }
}
