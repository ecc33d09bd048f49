/*
 * Implements the file-browser operations with Ookii.Dialogs Vista-style dialogs. Each method
 * creates a dialog, applies the title, start location and filters, shows it modally, reads the
 * result and disposes the dialog. A cancelled dialog returns an empty array or an empty string,
 * never null. GetFilterFromFileExtensionList builds the Windows filter string from ExtensionFilter
 * entries. GetDirectoryPath turns a directory into an absolute path ending in a separator, so that
 * it can be used as a start location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Ookii.Dialogs;

namespace SFB
{
    public class StandaloneFileBrowserWindows : IStandaloneFileBrowser
    {
        #region IStandaloneFileBrowser implementation

        public string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            VistaOpenFileDialog openFileDialog = new VistaOpenFileDialog();
            openFileDialog.Title = title;
            if (extensions != null)
            {
                openFileDialog.Filter = GetFilterFromFileExtensionList(extensions);
                // FilterIndex is 1-based, so the first filter is preselected.
                openFileDialog.FilterIndex = 1;
            }
            else
            {
                openFileDialog.Filter = string.Empty;
            }
            openFileDialog.Multiselect = multiselect;
            if (!string.IsNullOrEmpty(directory))
            {
                // A FileName that ends in a separator opens the dialog in that folder without
                // prefilling a file name.
                openFileDialog.FileName = GetDirectoryPath(directory);
            }
            var result = openFileDialog.ShowDialog();
            var res = result == DialogResult.OK ? openFileDialog.FileNames : new string[0];
            openFileDialog.Dispose();

            return res;
        }

        public string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            VistaFolderBrowserDialog openFolderDialog = new VistaFolderBrowserDialog();
            openFolderDialog.Description = title;
            if (!string.IsNullOrEmpty(directory))
            {
                openFolderDialog.SelectedPath = GetDirectoryPath(directory);
            }
            var result = openFolderDialog.ShowDialog();
            // The result is a single-element array; the folder dialog returns at most one path.
            var res = result == DialogResult.OK ? new string[] { openFolderDialog.SelectedPath } : new string[0];
            openFolderDialog.Dispose();
            return res;
        }

        public string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            VistaSaveFileDialog saveFileDialog = new VistaSaveFileDialog();
            saveFileDialog.Title = title;
            var dName = string.Empty;

            // The start name is the directory joined to the default name, so "C:\docs" and
            // "out.txt" give "C:\docs\out.txt". Without a directory, it is the default name alone.
            if (!string.IsNullOrEmpty(directory))
                dName = GetDirectoryPath(directory);

            if (!string.IsNullOrEmpty(defaultName))
                dName += defaultName;

            saveFileDialog.FileName = dName;

            if (extensions != null)
            {
                saveFileDialog.Filter = GetFilterFromFileExtensionList(extensions);
                saveFileDialog.FilterIndex = 1;
                // Takes the first extension of the first filter, so extensions must hold at least
                // one filter with at least one extension.
                saveFileDialog.DefaultExt = extensions[0].Extensions[0];
                saveFileDialog.AddExtension = true;
            }
            else
            {
                saveFileDialog.DefaultExt = string.Empty;
                saveFileDialog.Filter = string.Empty;
                saveFileDialog.AddExtension = false;
            }

            var result = saveFileDialog.ShowDialog();
            var res = result == DialogResult.OK ? saveFileDialog.FileName : string.Empty;
            saveFileDialog.Dispose();
            return res;
        }

        #endregion

        /// <summary>
        /// For the filter "Images" with png and jpg, this yields "Images(*.png,*.jpg) |*.png;
        /// *.jpg; ". Several filters are joined with "|". An empty array throws, because the final
        /// Remove gets the index -1.
        /// </summary>
        private static string GetFilterFromFileExtensionList(ExtensionFilter[] extensions)
        {
            var filter = string.Empty;
            foreach (var extFilter in extensions)
            {
                filter += extFilter.Name + "(";
                foreach (var ext in extFilter.Extensions)
                {
                    filter += "*." + ext + ",";
                }
                // Drops the comma left after the last extension in the display text.
                filter = filter.Remove(filter.Length - 1);
                filter += ") |";
                foreach (var ext in extFilter.Extensions)
                {
                    filter += "*." + ext + "; ";
                }
                filter += "|";
            }
            //Trim off the last "|"
            filter = filter.Remove(filter.Length - 1);
            return filter;
        }

        private static string GetDirectoryPath(string directory)
        {
            // Relative paths are resolved against the current working directory.
            var dirs = Path.GetFullPath(directory);
            // The trailing backslash makes GetDirectoryName return the folder itself and not its
            // parent. For example, "C:\docs" becomes "C:\docs\", then "C:\docs", and then
            // "C:\docs\" again after the separator is appended.
            if (!dirs.EndsWith("\\"))
                dirs += "\\";

            return Path.GetDirectoryName(dirs) + Path.DirectorySeparatorChar;
        }
    }
}
