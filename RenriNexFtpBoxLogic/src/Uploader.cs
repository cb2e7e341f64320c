/*
 * Uploads one local file when the upload command is raised, describing it by its file name, last
 * write time and byte length. It then requests a refresh of the remote list.
 */
using System;
using System.ComponentModel;
using RenriNex.FtpBox.Objects;
using System.IO;

namespace RenriNex.FtpBox.Logic
{
    public partial class Uploader : Component
    {
        #region Object Model

        FtpBoxApp app = FtpBoxApp.Default;

        #endregion
        #region Constructor / Events
        public Uploader()
        {
            InitializeComponent();

            app.Commands.DoUpload += new EventHandler<DoUploadCommandEventArgs>(Commands_DoUpload);
        }

        void Commands_DoUpload(object sender, DoUploadCommandEventArgs e)
        {
            FtpFile file = new FtpFile();

            file.Name = Path.GetFileName(e.Source);
            file.LastModified = File.GetLastWriteTime(e.Source);
            // FileInfo.Length throws when the file does not exist, so a missing source stops the
            // handler before Upload is called.
            file.Size = new FileInfo(e.Source).Length;

            app.Ftp.Upload(file, e.Source);
            app.Commands.RefreshFtpFileList();
        }
        #endregion
    }
}
