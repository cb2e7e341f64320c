/*
 * Drives the app from the command line. It creates the parts against FtpBoxApp.Default, loads the
 * saved settings and turns one verb into a command. It then pumps posted events until the job
 * queue is empty and a refresh is allowed again. Only after that wait are the listing and the
 * appended error lines printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RenriNex.FtpBox.Jobs;
using RenriNex.FtpBox.Logic;
using RenriNex.FtpBox.Objects;

namespace RenriNex.FtpBox.Example {
    // Plays the front end: joins the queued parts, runs one verb, then prints the list and the errors.
    static class Program {

        static FtpBoxApp app = FtpBoxApp.Default;

        static int Main(string[] args) {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The parts are created and not kept; they work through the shared FtpBoxApp.Default.
            new FtpSettings();
            new Refresher();
            new JobProducer();
            new JobConsumer();
            // Loads the saved settings, so list, upload, download and delete use the last stored
            // connection.
            app.Commands.OpenSettings();

            switch (args.FirstOrDefault()) {
                case "settings" when args.Length == 4:
                    app.Ftp.FtpData = new FtpSettingsData { Url = args[1], UserName = args[2], Password = args[3] };
                    break;
                case "list":
                    app.Commands.RefreshFtpFileList();
                    break;
                case "upload":
                    foreach (string file in args.Skip(1)) {
                        app.Commands.Upload(file);
                    }
                    break;
                // "download C:\in a.txt b.txt" selects a.txt and b.txt and downloads them into
                // C:\in; with no folder argument it falls through to the usage text.
                case "download" when args.Length > 1:
                    Select(args.Skip(2));
                    app.Commands.Download(args[1]);
                    break;
                case "delete":
                    Select(args.Skip(1));
                    app.Commands.Delete();
                    break;
                default:
                    Console.Error.WriteLine("usage: settings URL USER PASSWORD | list | upload FILE... | download FOLDER NAME... | delete NAME...");
                    return 2;
            }

            // Deliver the BackgroundWorker events, as a form's message loop would.
            while (app.Queue.Length > 0 || !app.Commands.RefreshAllowed) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            foreach (FtpFile file in app.FtpFileList) {
                Console.WriteLine("{0}\t{1}\t{2}", file.Name, file.Size, file.LastModified);
            }
            // Errors are printed after the listing and leave the exit code at 0; the code is 2
            // only for bad usage.
            Console.Write(app.Error);
            return 0;
        }

        static void Select(IEnumerable<string> names) {
            // Only Name is set, so Size stays 0 and every progress report of these downloads is
            // 100.
            app.SelectedFileList.AddRange(names.Select(name => new FtpFile { Name = name }));
        }
    }
}
