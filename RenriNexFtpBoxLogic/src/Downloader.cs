/*
 * Downloads every selected remote file into a target folder when the shared command object raises
 * its download command, and then asks for the remote list to be refreshed. The handler is attached
 * in the constructor.
 */
using System;
using System.ComponentModel;
using RenriNex.FtpBox.Objects;
using System.IO;

namespace RenriNex.FtpBox.Logic
{
    public partial class Downloader : Component
    {
        #region Object Model

        FtpBoxApp app = FtpBoxApp.Default;

        #endregion

        #region Constructor / Events
        public Downloader()
        {
            InitializeComponent();

            app.Commands.DoDownload += new EventHandler<DoDownloadCommandEventArgs>(Commands_DoDownload);
        }

        void Commands_DoDownload(object sender, DoDownloadCommandEventArgs e)
        {
            foreach (FtpFile file in app.SelectedFileList)
            {
                string localPath = Path.Combine(e.Target, file.Name);
                // A file is skipped when its combined path resolves outside the target. For
                // example, target C:\Out and name ..\a.txt give C:\a.txt.
                if (!IsInsideFolder(e.Target, localPath))
                    continue;

                app.Ftp.Download(file, localPath);
            }

            app.Commands.RefreshFtpFileList();
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops a sibling folder such as C:\Outside from matching the
            // root C:\Out by prefix.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
