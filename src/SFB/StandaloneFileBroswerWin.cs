/*
 * Gives a static facade for open-file, open-folder and save-file dialogs. The first call creates
 * the Windows implementation and later calls reuse it. The overloads that take one extension wrap
 * it in a single unnamed ExtensionFilter, or pass null when the extension is empty. The file also
 * declares Comdlg32 imports of GetOpenFileName and GetSaveFileName.
 */
using System.Runtime.InteropServices;



namespace SFB
{
    public class StandaloneFileBrowser
    {
        static IStandaloneFileBrowser _platformWrapper;

        static IStandaloneFileBrowser GetPlatformWrapper()
        {
            if (_platformWrapper == null)
            {
                // Always the Windows implementation, whatever platform the code runs on.
                _platformWrapper = new StandaloneFileBrowserWindows();
            }
            return _platformWrapper;
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            // For example, "png" becomes one filter with an empty name, which the Windows wrapper
            // turns into the filter string "(*.png) |*.png; ". With a null filter array, the
            // dialog is shown with no filter at all.
            var singleFilter = !string.IsNullOrEmpty(extension) ? new[] { new ExtensionFilter("", new[] { extension }) } : null;
            return OpenFilePanel(title, directory, singleFilter, multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return GetPlatformWrapper().OpenFilePanel(title, directory, extensions, multiselect);
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return GetPlatformWrapper().OpenFolderPanel(title, directory, multiselect);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            var singleFilter = !string.IsNullOrEmpty(extension) ? new[] { new ExtensionFilter("", new[] { extension }) } : null;
            return SaveFilePanel(title, directory, defaultName, singleFilter);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return GetPlatformWrapper().SaveFilePanel(title, directory, defaultName, extensions);
        }
    }
}



public class OpenFileDialog
{
    /// <summary>
    /// CharSet.Auto selects the Unicode entry point on modern Windows. SetLastError lets the caller
    /// read the failure code through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet =
    CharSet.Auto)]
    public static extern bool GetOpenFileName([In, Out] OpenFileDlg ofd);
}

public class SaveFileDialog
{
    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet =
        CharSet.Auto)]
    public static extern bool GetSaveFileName([In, Out] SaveFileDlg ofd);

}
