using System;

namespace RenriNex.FtpBox.Objects {
    public class DoDownloadCommandEventArgs : EventArgs {
        public DoDownloadCommandEventArgs(string target) { Target = target; }

        // The local folder that the selected files are downloaded into.
        public string Target { get; private set; }
    }

    public class DoUploadCommandEventArgs : EventArgs {
        public DoUploadCommandEventArgs(string source) { Source = source; }

        // The local file to upload.
        public string Source { get; private set; }
    }

    // The front end's commands: each method raises its "Do..." event, which the parts answer.
    public class Commands {

        public event EventHandler<DoDownloadCommandEventArgs> DoDownload;
        public event EventHandler<DoUploadCommandEventArgs> DoUpload;
        public event EventHandler DoDelete;
        public event EventHandler DoOpenSettings;
        public event EventHandler DoRefreshFtpFileList;

        // False while the remote list is being loaded.
        public bool RefreshAllowed { get; set; }

        public void Download(string target) {
            DoDownload?.Invoke(this, new DoDownloadCommandEventArgs(target));
        }

        public void Upload(string source) {
            DoUpload?.Invoke(this, new DoUploadCommandEventArgs(source));
        }

        public void Delete() {
            DoDelete?.Invoke(this, EventArgs.Empty);
        }

        public void OpenSettings() {
            DoOpenSettings?.Invoke(this, EventArgs.Empty);
        }

        public void RefreshFtpFileList() {
            DoRefreshFtpFileList?.Invoke(this, EventArgs.Empty);
        }
    }
}
