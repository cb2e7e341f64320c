/*
 * Runs queued FTP jobs one at a time on a BackgroundWorker. The head job is peeked, executed, and
 * dequeued only when its worker completes, and that completion starts the next job. The worker
 * field doubles as the busy flag, so queue changes start work only while it is null. FTP progress
 * for the running job is passed on as worker progress, and it is where a pending cancellation
 * reaches the client. Failures become timestamped lines in the application's error text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RenriNex.FtpBox.Objects;
using RenriNex.FtpBox.Jobs.Properties;

namespace RenriNex.FtpBox.Jobs {
    public partial class JobConsumer : Component {

        FtpBoxApp app = FtpBoxApp.Default;
        JobItem currentJob;
        System.ComponentModel.BackgroundWorker worker;

        public JobConsumer() {
            InitializeComponent();
            app.Queue.QueueChanged += new EventHandler(Queue_QueueChanged);
            app.Ftp.Progress += new EventHandler<Ftp.ProgressEventArgs>(Ftp_Progress);
            // Starts any jobs that were already queued before this consumer was created.
            ExecuteNextJob();
        }

        private void Ftp_Progress(object sender, Ftp.ProgressEventArgs e) {
            // Progress events for other files are ignored. Cancellation is cooperative: it reaches
            // the transfer only through e.Cancel on that transfer's next progress event.
            if (currentJob != null && e.FtpFile == currentJob.FtpFile) {
                worker.ReportProgress(e.Progress);
                if (worker.CancellationPending) {
                    e.Cancel = true;
                }
            }
        }

        void Queue_QueueChanged(object sender, EventArgs e) {
            foreach (JobItem job in app.Queue) {
                // Removing before adding keeps each job subscribed to DoAbort at most once, since
                // this runs on every queue change.
                job.DoAbort -= new EventHandler(job_DoAbort);
                job.DoAbort += new EventHandler(job_DoAbort);
            }

            if (app.Queue.Length == 0) {
                app.Commands.RefreshFtpFileList();
            }
            if (worker==null) {
                ExecuteNextJob();
            }
               
        }

        void job_DoAbort(object sender, EventArgs e) {
            JobItem job = sender as JobItem;
            // The running job is not removed from the queue here, because completion dequeues the
            // head. It is cancelled instead and leaves the queue when its worker completes.
            if (job == currentJob) {
                worker.CancelAsync();
            } else {
                app.Queue.Remove(job);
            }
        }

        private void ExecuteNextJob() {
            if (app.Queue.Length > 0) {
                currentJob = app.Queue.Peek();
                currentJob.Progress = 0;

                worker = new System.ComponentModel.BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
                worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
                worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                worker.RunWorkerAsync();
            }
        }

        void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            if (e.Result is string) {
                app.Error += e.Result as String;
            }
            // Dequeues whether the job succeeded, failed or was cancelled, so a failed job is not
            // retried.
            app.Queue.DequeueJob();
            worker = null;
            currentJob = null;
            ExecuteNextJob();
        }

        void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
            currentJob.Progress = e.ProgressPercentage;
        }
        
        void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            try {
                switch (currentJob.JobType) {
                    case JobType.Download:
                        app.Ftp.Download(currentJob.FtpFile, currentJob.LocalFile);
                        break;
                    case JobType.Upload:
                        app.Ftp.Upload(currentJob.FtpFile, currentJob.LocalFile);
                        break;
                    case JobType.Delete:
                        app.Ftp.Delete(currentJob.FtpFile);
                        break;
                }
            } catch (Exception) {
                // Delete and Download each pick their own message, and every other type uses the
                // upload one. The result is set only on failure.
                string msg = currentJob.JobType == JobType.Delete ? Resources.JobConsumer_DeleteError : currentJob.JobType == JobType.Download ? Resources.JobConsumer_DownloadError : Resources.JobConsumer_UploadError;
                e.Result = DateTime.Now.ToString() + ": " + String.Format(msg, currentJob.FtpFile.Name) + "\n";
            }
        }
    }

}
