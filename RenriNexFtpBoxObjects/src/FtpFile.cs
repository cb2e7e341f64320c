using System;
using System.Collections.Generic;

namespace RenriNex.FtpBox.Objects {
    // A file of the remote folder.
    public class FtpFile {
        public string Name { get; set; }
        public DateTime LastModified { get; set; }
        public long Size { get; set; }
    }

    // The listing of the remote folder.
    public class FtpFileList : List<FtpFile> {
        public void Assign(List<FtpFile> files) {
            Clear();
            AddRange(files);
        }
    }
}
