/*
 * Checks the parts end to end against the fixture's server. Each test puts files on disk or on the
 * server, selects remote names as the front end does, and runs one command through fixture.Run. It
 * then inspects the server folder, the local files, FtpFileList and the Error text. All tests
 * share one app and one server, so state left by one test is seen by the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using RenriNex.FtpBox.Jobs;
using RenriNex.FtpBox.Logic;
using RenriNex.FtpBox.Objects;
using Xunit;

namespace RenriNex.FtpBox.Tests {
    public class JobTests : IClassFixture<FtpServerFixture> {

        readonly FtpServerFixture fixture;
        readonly FtpBoxApp app;

        /// <summary>
        /// xUnit builds a new instance for each test, so Error is emptied before each test while
        /// the fixture stays.
        /// </summary>
        public JobTests(FtpServerFixture fixture) {
            this.fixture = fixture;
            app = fixture.App;
            app.Error = "";
        }

        string PutOnServer(string name, int size) {
            byte[] bytes = new byte[size];
            // Seeding with the size makes equal sizes give equal bytes; the file is written
            // straight into the served folder, not over FTP.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(fixture.ServerFolder, name), bytes);
            return Path.Combine(fixture.ServerFolder, name);
        }

        void Select(params string[] names) {
            app.SelectedFileList.Clear();
            app.SelectedFileList.AddRange(names.Select(name => new FtpFile { Name = name }));
        }

        static string Text(Type part, string name) {
            // Reads the message text from the part's own resources, so the assertions follow the
            // wording the part logs.
            return new ResourceManager(part.Namespace + ".Properties.Resources", part.Assembly).GetString(name);
        }

        [Fact]
        public void SettingsAreSavedWithARefreshAndLoadedBack() {
            PutOnServer("settings.txt", 10);
            FtpSettingsData data = new FtpSettingsData { Url = fixture.Data.Url, UserName = "tester", Password = "secret" };
            // Setting FtpData is expected both to save the XML file and to refresh the listing,
            // which is why the new server file shows up.
            fixture.Run(() => app.Ftp.FtpData = data);

            Assert.Contains(app.FtpFileList, file => file.Name == "settings.txt");
            using (StreamReader reader = new StreamReader(Path.Combine(Application.UserAppDataPath, "FtpBoxSettings.xml"))) {
                Assert.Equal(data.Url, ((FtpSettingsData)new XmlSerializer(typeof(FtpSettingsData)).Deserialize(reader)).Url);
            }
            // OpenSettings must load a new object from the file, not keep the one just set.
            fixture.Run(() => app.Commands.OpenSettings());
            Assert.NotSame(data, app.Ftp.FtpData);
            Assert.Equal(new[] { data.Url, "tester", "secret" }, new[] { app.Ftp.FtpData.Url, app.Ftp.FtpData.UserName, app.Ftp.FtpData.Password });
        }

        [Fact]
        public void RefreshListsTheServerFilesOrLogsAnError() {
            PutOnServer("listed.bin", 1234);
            // The folder comes back as a "d" line in the LIST reply, which Ftp.List skips.
            Directory.CreateDirectory(Path.Combine(fixture.ServerFolder, "folder"));
            fixture.Run(() => app.Commands.RefreshFtpFileList());
            Assert.Equal(1234, app.FtpFileList.Single(file => file.Name == "listed.bin").Size);
            Assert.DoesNotContain(app.FtpFileList, file => file.Name == "folder");

            try {
                // Port 1 refuses the connection, so the refresh fails, logs Refresher_Error and
                // leaves the list empty; finally restores the working settings for later tests.
                fixture.Run(() => app.Ftp.FtpData = new FtpSettingsData { Url = "ftp://127.0.0.1:1/", UserName = "tester", Password = "secret" });
                Assert.Contains(Text(typeof(Refresher), "Refresher_Error"), app.Error);
                Assert.Empty(app.FtpFileList);
            } finally {
                fixture.Run(() => app.Ftp.FtpData = fixture.Data);
            }
        }

        [Fact]
        public void UploadSendsEachFileToTheServer() {
            string folder = FtpServerFixture.NewFolder();
            // The space in "up 2.bin" goes through Uri.EscapeDataString, and 20000 bytes take
            // three chunks of 8192, 8192 and 3616.
            string[] sources = { Path.Combine(folder, "up1.bin"), Path.Combine(folder, "up 2.bin") };
            File.WriteAllBytes(sources[0], new byte[] { 1, 2, 3 });
            File.WriteAllBytes(sources[1], new byte[20000]);

            fixture.Run(() => { foreach (string source in sources) app.Commands.Upload(source); });

            foreach (string source in sources) {
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(fixture.ServerFolder, Path.GetFileName(source))));
                Assert.Contains(app.FtpFileList, file => file.Name == Path.GetFileName(source));
            }
            Assert.Equal("", app.Error);
        }

        [Fact]
        public void DownloadFetchesTheSelectedFilesIntoTheFolderOnly() {
            string[] names = { "down1.bin", "down 2.bin" };
            foreach (string name in names) PutOnServer(name, 5000);
            string folder = Path.Combine(FtpServerFixture.NewFolder(), "target");
            Directory.CreateDirectory(folder);
            // "../x" must neither land outside the target folder nor be logged as an error.
            Select(names.Concat(new[] { "../x" }).ToArray());

            fixture.Run(() => app.Commands.Download(folder));

            foreach (string name in names) {
                Assert.Equal(File.ReadAllBytes(Path.Combine(fixture.ServerFolder, name)), File.ReadAllBytes(Path.Combine(folder, name)));
            }
            Assert.False(File.Exists(Path.Combine(folder, "../x")));
            Assert.Equal("", app.Error);
        }

        [Fact]
        public void DeleteRemovesTheSelectedFilesFromTheServer() {
            string[] paths = { PutOnServer("del1.bin", 10), PutOnServer("del2.bin", 10) };
            Select("del1.bin", "del2.bin");

            fixture.Run(() => app.Commands.Delete());

            Assert.DoesNotContain(paths, File.Exists);
            Assert.DoesNotContain(app.FtpFileList, file => file.Name.StartsWith("del"));
        }

        [Fact]
        public void AFailingJobIsLoggedAndTheNextJobStillRuns() {
            PutOnServer("after.bin", 100);
            string folder = FtpServerFixture.NewFolder();
            Select("missing.bin", "after.bin");

            fixture.Run(() => app.Commands.Download(folder));

            // The failed job's name is formatted into JobConsumer_DownloadError, and the job after
            // it still runs.
            Assert.Contains(string.Format(Text(typeof(JobConsumer), "JobConsumer_DownloadError"), "missing.bin"), app.Error);
            Assert.True(File.Exists(Path.Combine(folder, "after.bin")));
        }

        [Fact]
        public void AbortRemovesAWaitingJobAndStopsTheRunningOne() {
            PutOnServer("big.bin", 1000000);
            PutOnServer("small.bin", 100);
            string folder = FtpServerFixture.NewFolder();
            Select("big.bin", "small.bin");
            // jobs is filled inside the action before any event is pumped, and the queued event
            // keeps the handler from reading it before then.
            List<JobItem> jobs = null;
            ManualResetEventSlim queued = new ManualResetEventSlim();
            // Aborts the running job from its first progress event, once the test holds the jobs.
            EventHandler<Ftp.ProgressEventArgs> abortRunning = (sender, e) => { queued.Wait(); jobs[0].Abort(); };
            app.Ftp.Progress += abortRunning;
            try {
                fixture.Run(() => {
                    app.Commands.Download(folder);
                    jobs = app.Queue.ToList();
                    // Aborting the waiting small.bin job must remove it, so that file is never
                    // written.
                    jobs[1].Abort();
                    queued.Set();
                });
            } finally {
                app.Ftp.Progress -= abortRunning;
            }

            Assert.False(File.Exists(Path.Combine(folder, "small.bin")));
            // Copy writes a chunk before it raises the first progress event, so the aborted
            // big.bin is partly written but shorter than a million bytes, and no error is logged.
            Assert.InRange(new FileInfo(Path.Combine(folder, "big.bin")).Length, 1, 999999);
            Assert.Equal("", app.Error);
        }

        [Fact]
        public void ProgressOfADownloadEndsAt100() {
            PutOnServer("progress.bin", 100000);
            fixture.Run(() => app.Commands.RefreshFtpFileList());
            app.SelectedFileList.Clear();
            // The file is taken from the listing so it carries its real Size; an FtpFile made from
            // a name alone has Size 0 and would report 100 at once.
            app.SelectedFileList.Add(app.FtpFileList.Single(file => file.Name == "progress.bin"));
            List<int> reported = new List<int>();
            EventHandler<Ftp.ProgressEventArgs> record = (sender, e) => reported.Add(e.Progress);
            app.Ftp.Progress += record;
            JobItem job = null;
            try {
                fixture.Run(() => {
                    app.Commands.Download(FtpServerFixture.NewFolder());
                    job = app.Queue.Peek();
                });
            } finally {
                app.Ftp.Progress -= record;
            }

            // 100000 bytes give 13 chunks; the first reports 8192 * 100 / 100000 = 8, and the
            // job's own Progress ends at 100.
            Assert.True(reported.Count > 1 && reported[0] < 100);
            Assert.Equal(100, job.Progress);
        }
    }
}
