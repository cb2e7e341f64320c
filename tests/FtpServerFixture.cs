/*
 * Runs a real FTP server for the tests. It reserves a loopback port, starts pyftpdlib there with
 * one writable user and a temporary root, and waits until the port accepts connections. It then
 * applies the connection settings with the same event pumping a form would do. Tests share its
 * FtpBoxApp.Default and server folder, and Dispose stops the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using RenriNex.FtpBox.Jobs;
using RenriNex.FtpBox.Logic;
using RenriNex.FtpBox.Objects;

namespace RenriNex.FtpBox.Tests {
    // Starts pyftpdlib on a free loopback port and joins the queued parts once, as a front end does.
    public class FtpServerFixture : IDisposable {

        public readonly FtpBoxApp App = FtpBoxApp.Default;
        public readonly string ServerFolder = NewFolder();
        public readonly FtpSettingsData Data = new FtpSettingsData();
        readonly Process server;

        public FtpServerFixture() {
            // Port 0 lets the system pick a free port; the listener is stopped right away so the
            // server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {port} -w -d {ServerFolder} -u tester -P secret") { UseShellExecute = false, RedirectStandardError = true });
            server.BeginErrorReadLine();
            // Tries up to 101 connects 100 ms apart; the exception filter stops catching once i
            // reaches 100, so a server that never starts fails the fixture after about ten
            // seconds.
            for (int i = 0; ; i++) {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
            Data.Url = $"ftp://127.0.0.1:{port}/";
            Data.UserName = "tester";
            Data.Password = "secret";

            new FtpSettings();
            new Refresher();
            new JobProducer();
            new JobConsumer();
            Run(() => App.Ftp.FtpData = Data);
        }

        public static string NewFolder() {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        // Runs a front end's action on this thread as on a form, pumping events until the queue
        // is empty and no listing runs.
        public void Run(Action action) {
            // SynchronizationContext is per thread, so it is set on whichever thread calls Run.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            action();
            DateTime end = DateTime.Now.AddSeconds(30);
            // After 30 seconds it returns anyway and leaves it to the test's assertions to report
            // what did not finish.
            while ((App.Queue.Length > 0 || !App.Commands.RefreshAllowed) && DateTime.Now < end) {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void Dispose() {
            server.Kill();
        }
    }
}
