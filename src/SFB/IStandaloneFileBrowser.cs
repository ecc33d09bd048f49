/*
 * Declares the standalone file browser contract and the extension filter it takes, plus managed
 * layouts for the Windows common dialog structure. Both dialog classes marshal sequentially with
 * the automatic character set, so their field order and types must match the native structure
 * exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);
        string[] OpenFolderPanel(string title, string directory, bool multiselect);
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);
    }

    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}

/// <summary>
/// The OPENFILENAME structure comdlg32 takes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public class OpenFileDlg
{
    /// <summary>
    /// Set to the marshalled size of this layout, which the dialog API expects in the structure's
    /// first member.
    /// </summary>
    public int structSize = Marshal.SizeOf(typeof(OpenFileDlg));
    public IntPtr dlgOwner = IntPtr.Zero;
    public IntPtr instance = IntPtr.Zero;
    public string filter;
    public string customFilter;
    public int maxCustFilter;
    public int filterIndex;
    public string file;
    public int maxFile;
    public string fileTitle;
    public int maxFileTitle;
    public string initialDir;
    public string title;
    public int flags;
    public short fileOffset;
    public short fileExtension;
    public string defExt;
    public IntPtr custData = IntPtr.Zero;
    public IntPtr hook = IntPtr.Zero;
    public string templateName;
    public IntPtr reservedPtr = IntPtr.Zero;
    public int reservedInt;
    public int flagsEx;
}

/// <summary>
/// Adds no fields, so it marshals the same layout as OpenFileDlg under its own type name.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
public class SaveFileDlg : OpenFileDlg
{
}
