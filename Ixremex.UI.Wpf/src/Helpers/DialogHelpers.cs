/*
 * Wraps the standard Win32 open and save file dialogs and a Windows API Code Pack folder picker.
 * Each method returns true only when the user confirms, and then passes the chosen path out.
 * Otherwise the out value is null.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;

namespace Ixremex.UI.Wpf.Helpers
{
    public static class DialogHelpers
    {
        public static bool OpenFileDialog(out string filePath, string filter = "All Files (*.*)|*.*")
        {
            // A filter is a list of "label|pattern" pairs, and FilterIndex 1 preselects the first
            // pair.
            var openFileDialog = new OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                Multiselect = false
            };

            var runResult = openFileDialog.ShowDialog();
            // ShowDialog returns bool?, so comparing with true treats both null and false as a
            // cancel.
            filePath = runResult == true ? openFileDialog.FileName : null;

            return runResult == true;
        }

        public static bool SaveFileDialog(string fileName, out string filePath, string filter = "All Files (*.*)|*.*")
        {
            // Starts on the desktop with the suggested file name already filled in.
            var saveFileDialog = new SaveFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                FileName = fileName,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };

            var runResult = saveFileDialog.ShowDialog();
            filePath = runResult == true ? saveFileDialog.FileName : null;
            return runResult == true;
        }

        public static bool ChooseDirectoryDialog(out string directoryPath) 
        {
            directoryPath = null;
            // The using block disposes the picker on both return paths.
            using (var folderDialog = new CommonOpenFileDialog())
            {
                folderDialog.IsFolderPicker = true;
                folderDialog.Title = "Wybierz folder";
                folderDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                if (folderDialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    directoryPath = folderDialog.FileName;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Offers .bin files as the first choice and all files as the second, and can be passed as
        /// the filter argument above.
        /// </summary>
        public static string BinExtensionFilter = "Binary Files (*.bin)|*.bin|All Files (*.*)|*.*";
    }
}
