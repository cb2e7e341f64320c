using System;

namespace RenriNex.FtpBox.Objects {
    public enum JobType { Download, Upload, Delete }

    public class JobItem {

        public JobType JobType { get; set; }
        public FtpFile FtpFile { get; set; }
        public string LocalFile { get; set; }

        // Percent done.
        public int Progress { get; set; }

        public event EventHandler DoAbort;

        // Called by the front end to abort the job.
        public void Abort() {
            DoAbort?.Invoke(this, EventArgs.Empty);
        }
    }
}
