/*
 * Turns the application's download, upload and delete commands into JobItems on the shared queue.
 * Delete and download create one job per selected remote file. Upload creates one job for a single
 * local file, described by its file name, last write time and size on disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using RenriNex.FtpBox.Objects;

namespace RenriNex.FtpBox.Jobs {
    public partial class JobProducer : Component {

        FtpBoxApp app = FtpBoxApp.Default;

        public JobProducer() {
            InitializeComponent();
            app.Commands.DoDownload += new EventHandler<DoDownloadCommandEventArgs>(Commands_DoDownload);
            app.Commands.DoUpload += new EventHandler<DoUploadCommandEventArgs>(Commands_DoUpload);
            app.Commands.DoDelete += new EventHandler(Commands_DoDelete);
        }

        void Commands_DoDelete(object sender, EventArgs e) {
            foreach (FtpFile ftpFile in app.SelectedFileList) {
                JobItem job = new JobItem();
                job.JobType = JobType.Delete;
                job.FtpFile = ftpFile;
                job.Progress = 0;
                app.Queue.EnqueueJob(job);
            }
        }

        void Commands_DoUpload(object sender, DoUploadCommandEventArgs e) {
            FtpFile ftpFile = new FtpFile();
            ftpFile.Name = Path.GetFileName(e.Source);
            ftpFile.LastModified = System.IO.File.GetLastWriteTime(e.Source);
            ftpFile.Size = new FileInfo(e.Source).Length;

            JobItem job = new JobItem();
            job.JobType = JobType.Upload;
            job.FtpFile = ftpFile;
            job.LocalFile = e.Source;
            job.Progress = 0;

            app.Queue.EnqueueJob(job);
        }

        void Commands_DoDownload(object sender, DoDownloadCommandEventArgs e) {
            foreach (FtpFile ftpFile in app.SelectedFileList) {

                string localFile = Path.Combine(e.Target, ftpFile.Name);
                // Skips any remote name that would resolve outside the target folder. For example,
                // target C:\dl with name ..\x.txt gives C:\x.txt, which fails the check.
                if (!IsInsideFolder(e.Target, localFile)) {
                    continue;
                }

                JobItem job = new JobItem();
                job.JobType = JobType.Download;
                job.FtpFile = ftpFile;
                job.LocalFile = localFile;
                job.Progress = 0;

                app.Queue.EnqueueJob(job);
            }            
        }

        private static bool IsInsideFolder(string folder, string path) {
            string baseDir = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            // The trailing separator stops sibling folders from matching by prefix: without it,
            // C:\dl would accept C:\dl2\a.txt.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // Both paths are made absolute, so .. segments are resolved before comparing. The
            // comparison ignores case, and an empty folder means the current directory.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
