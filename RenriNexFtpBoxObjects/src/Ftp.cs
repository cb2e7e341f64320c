using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace RenriNex.FtpBox.Objects {
    // The FTP connection. Every call opens its own request; failures throw.
    public class Ftp {

        public class ProgressEventArgs : EventArgs {
            public FtpFile FtpFile { get; set; }
            public int Progress { get; set; }
            // Set by a handler to stop the transfer.
            public bool Cancel { get; set; }
        }

        const int ChunkSize = 8192;

        // A Unix-style LIST line: type and rights, links, owner, group, size, date, name.
        static readonly Regex ListLine = new Regex(@"^(.)\S*\s+\d+\s+\S+\s+\S+\s+(\d+)\s+(\w{3}\s+\d+\s+[\d:]+) (.+)$");

        FtpSettingsData ftpData = new FtpSettingsData();

        public event EventHandler SettingsChanged;
        public event EventHandler<ProgressEventArgs> Progress;

        public FtpSettingsData FtpData {
            get { return ftpData; }
            set {
                ftpData = value;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // The files of the remote folder; folders are left out.
        public List<FtpFile> List() {
            List<FtpFile> files = new List<FtpFile>();
            using (WebResponse response = CreateRequest("", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    Match match = ListLine.Match(line);
                    if (!match.Success || match.Groups[1].Value == "d") {
                        continue;
                    }
                    FtpFile file = new FtpFile();
                    file.Name = match.Groups[4].Value;
                    file.Size = long.Parse(match.Groups[2].Value);
                    file.LastModified = ParseDate(match.Groups[3].Value);
                    files.Add(file);
                }
            }
            return files;
        }

        public void Download(FtpFile file, string localPath) {
            FtpWebRequest request = CreateRequest(file.Name, WebRequestMethods.Ftp.DownloadFile);
            using (WebResponse response = request.GetResponse())
            using (Stream target = File.Create(localPath)) {
                Copy(request, file, response.GetResponseStream(), target, file.Size);
            }
        }

        // Stores the local file under file.Name.
        public void Upload(FtpFile file, string localPath) {
            FtpWebRequest request = CreateRequest(file.Name, WebRequestMethods.Ftp.UploadFile);
            using (Stream source = File.OpenRead(localPath)) {
                if (Copy(request, file, source, request.GetRequestStream(), source.Length)) {
                    request.GetResponse().Close();
                }
            }
        }

        public void Delete(FtpFile file) {
            CreateRequest(file.Name, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
        }

        // Copies chunk by chunk and raises Progress after each one. Returns false when a handler
        // cancelled; the request is then aborted. Otherwise the target is closed, which ends an
        // upload's data before its response is read.
        bool Copy(FtpWebRequest request, FtpFile file, Stream source, Stream target, long size) {
            byte[] buffer = new byte[ChunkSize];
            long done = 0;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
                target.Write(buffer, 0, read);
                done += read;
                ProgressEventArgs e = new ProgressEventArgs();
                e.FtpFile = file;
                e.Progress = size > 0 ? (int)Math.Min(100, done * 100 / size) : 100;
                Progress?.Invoke(this, e);
                if (e.Cancel) {
                    request.Abort();
                    return false;
                }
            }
            target.Close();
            return true;
        }

        FtpWebRequest CreateRequest(string name, string method) {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpData.Url + Uri.EscapeDataString(name));
            request.Method = method;
            request.Credentials = new NetworkCredential(ftpData.UserName, ftpData.Password);
            request.KeepAlive = false;
            return request;
        }

        // "Dec 13 15:31" is within the last half year, "Dec 13  2025" is older.
        static DateTime ParseDate(string text) {
            DateTime date = DateTime.ParseExact(Regex.Replace(text, @"\s+", " "), new string[] { "MMM d HH:mm", "MMM d yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            return date > DateTime.Now.AddDays(1) ? date.AddYears(-1) : date;
        }
    }
}
