// Working replacement for the Ookii.Dialogs library: each Vista dialog shows the matching
// System.Windows.Forms dialog.
using System.Windows.Forms;

namespace Ookii.Dialogs
{
    /// <summary>
    /// Shows the classic Windows Forms dialog, where Ookii shows the Vista-style one when Windows
    /// offers it.
    /// </summary>
    public abstract class VistaFileDialog<T> : System.IDisposable where T : FileDialog, new()
    {
        protected readonly T mDialog = new T();

        public string Title { get { return mDialog.Title; } set { mDialog.Title = value; } }
        public string Filter { get { return mDialog.Filter; } set { mDialog.Filter = value; } }
        public int FilterIndex { get { return mDialog.FilterIndex; } set { mDialog.FilterIndex = value; } }
        public string FileName { get { return mDialog.FileName; } set { mDialog.FileName = value; } }

        public DialogResult ShowDialog() { return mDialog.ShowDialog(); }
        public void Dispose() { mDialog.Dispose(); }
    }

    public class VistaOpenFileDialog : VistaFileDialog<OpenFileDialog>
    {
        public bool Multiselect { get { return mDialog.Multiselect; } set { mDialog.Multiselect = value; } }
        public string[] FileNames { get { return mDialog.FileNames; } }
    }

    public class VistaSaveFileDialog : VistaFileDialog<SaveFileDialog>
    {
        public string DefaultExt { get { return mDialog.DefaultExt; } set { mDialog.DefaultExt = value; } }
        public bool AddExtension { get { return mDialog.AddExtension; } set { mDialog.AddExtension = value; } }
    }

    public class VistaFolderBrowserDialog : System.IDisposable
    {
        private readonly FolderBrowserDialog mDialog = new FolderBrowserDialog();

        public string Description { get { return mDialog.Description; } set { mDialog.Description = value; } }
        public string SelectedPath { get { return mDialog.SelectedPath; } set { mDialog.SelectedPath = value; } }

        public DialogResult ShowDialog() { return mDialog.ShowDialog(); }
        public void Dispose() { mDialog.Dispose(); }
    }
}
