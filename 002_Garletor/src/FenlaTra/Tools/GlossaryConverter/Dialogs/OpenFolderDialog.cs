using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// The shell's folder picker (the file dialog in folder mode), through NativeMethods.
    /// </summary>
    public class OpenFolderDialog
    {
        /// <summary>
        /// The folder the dialog opens in.
        /// </summary>
        public string InitialFolder { get; set; }

        /// <summary>
        /// The folder the dialog opens in when InitialFolder is empty or gone; for a file path, its
        /// folder.
        /// </summary>
        public string DefaultFolder { get; set; }

        /// <summary>
        /// The chosen folder after OK.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The file open dialog coclass of the shell.
        /// </summary>
        [ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7")]
        private class FileOpenDialog
        {
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            var dialog = (NativeMethods.IFileDialog)new FileOpenDialog();
            try
            {
                uint options;
                dialog.GetOptions(out options);
                dialog.SetOptions(options | NativeMethods.FOS_PICKFOLDERS | NativeMethods.FOS_FORCEFILESYSTEM |
                                  NativeMethods.FOS_NOVALIDATE | NativeMethods.FOS_NOTESTFILECREATE | NativeMethods.FOS_DONTADDTORECENT);

                NativeMethods.IShellItem item = ShellItem(DefaultFolder);
                if (item != null)
                {
                    dialog.SetDefaultFolder(item);
                }
                item = ShellItem(InitialFolder);
                if (item != null)
                {
                    dialog.SetFolder(item);
                }

                if (dialog.Show(owner == null ? IntPtr.Zero : owner.Handle) != NativeMethods.S_OK)
                {
                    return DialogResult.Cancel;
                }
                NativeMethods.IShellItem result;
                IntPtr path;
                if (dialog.GetResult(out result) != NativeMethods.S_OK ||
                    result.GetDisplayName(NativeMethods.SIGDN_FILESYSPATH, out path) != NativeMethods.S_OK)
                {
                    return DialogResult.Cancel;
                }
                Folder = Marshal.PtrToStringUni(path);
                Marshal.FreeCoTaskMem(path);
                return DialogResult.OK;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        /// <summary>
        /// The shell item of an existing folder, or of the folder of a file path; null for none.
        /// </summary>
        private static NativeMethods.IShellItem ShellItem(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                path = Path.GetDirectoryName(path);
            }
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return null;
            }
            Guid shellItemId = typeof(NativeMethods.IShellItem).GUID;
            NativeMethods.IShellItem item;
            return NativeMethods.SHCreateItemFromParsingName(path, IntPtr.Zero, ref shellItemId, out item) == NativeMethods.S_OK ? item : null;
        }
    }
}
