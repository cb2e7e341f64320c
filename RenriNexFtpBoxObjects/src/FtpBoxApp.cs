using System;
using System.Collections.Generic;

namespace RenriNex.FtpBox.Objects {
    // The object model that every part shares: the parts talk to each other only through it.
    public class FtpBoxApp {

        public static FtpBoxApp Default { get; } = new FtpBoxApp();

        public JobQueue Queue { get; } = new JobQueue();
        public Ftp Ftp { get; } = new Ftp();
        public Commands Commands { get; } = new Commands();

        // The error lines that the parts append, one per failure.
        public string Error { get; set; }

        // The remote files that the front end has selected.
        public List<FtpFile> SelectedFileList { get; } = new List<FtpFile>();
        public FtpFileList FtpFileList { get; } = new FtpFileList();
    }
}
