/*
 * Loads the remote file list on a background thread and assigns it to the shared list, running at
 * most one load at a time. The worker field also serves as the busy flag: it is non-null from
 * start until completion, and RefreshAllowed is false for that span. Requests that arrive while
 * busy only set refreshPending, so several of them collapse into one follow-up load started from
 * the completion handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RenriNex.FtpBox.Objects;
using RenriNex.FtpBox.Logic.Properties;

namespace RenriNex.FtpBox.Logic
{
    public partial class Refresher : Component
    {
        #region Fields

        FtpBoxApp app = FtpBoxApp.Default;
        BackgroundWorker worker = null;
        Boolean refreshPending = false;

        #endregion

        #region Constructor / Events
        public Refresher()
        {
            InitializeComponent();

            app.Commands.RefreshAllowed = true;
            app.Commands.DoRefreshFtpFileList += new EventHandler(Commands_DoRefreshFtpFileList);
        }

        void Commands_DoRefreshFtpFileList(object sender, EventArgs e)
        {
            // For example, three requests during one load set refreshPending once, which gives a
            // single extra load after it finishes.
            if (worker == null)
            {
                app.Commands.RefreshAllowed = false;
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            else
                refreshPending = true;
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork hands failures back as the Result instead of throwing. On failure the error
            // is logged and the list is emptied. Either way a request made during the run is replayed.
            if (e.Result is Exception)
            {
                // The message is appended to app.Error, so earlier entries are kept.
                app.Error += DateTime.Now.ToString() + ": " + Resources.Refresher_Error + "\n";
                app.Commands.RefreshAllowed = true;
                app.FtpFileList.Assign(new List<FtpFile>());
                worker = null;
            }
            else
            {
                // On success, the Result is the list returned by app.Ftp.List.
                app.FtpFileList.Assign((List<FtpFile>)e.Result);
                worker = null;
                app.Commands.RefreshAllowed = true;
            }

            if (refreshPending)
            {
                refreshPending = false;
                app.Commands.RefreshFtpFileList();
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try { e.Result = app.Ftp.List(); }
            catch (Exception ex) { e.Result = ex; }
        }
        #endregion
    }
}
