/*
 * Runs the built updater end to end under mono and checks its effect on the files it installs.
 * DownloadServer is a class fixture, created once for all tests in UpdateTests. It writes the two
 * downloadable files under a fresh nginx prefix and starts nginx with the config from the stubs
 * folder, then waits until the port accepts connections. Each UpdateTests instance gets a work
 * folder that serves as the updater's working directory, with a tmp folder inside it used as
 * TMPDIR, and http_proxy points the updater's requests at nginx. Message boxes are answered or
 * detected through xdotool. Dispose kills any started process that is still running and deletes
 * the work folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace DownloaderAndUpdaterApplication.Tests
{
    /// <summary>
    /// Il server di download sostitutivo (nginx con stubs/nginx.conf), avviato una volta per i test
    /// </summary>
    public class DownloadServer : IDisposable
    {
        /// <summary>
        /// Passed to the updater as http_proxy, so its HTTP downloads are served by the local
        /// nginx.
        /// </summary>
        public const String Proxy = "http://127.0.0.1:8642";

        private readonly String _prefix = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DownloadServer_" + Guid.NewGuid())).FullName;
        private readonly Process _nginx;

        public DownloadServer()
        {
            // The files exist before nginx starts, so the first request can already find them.
            Directory.CreateDirectory(Path.GetDirectoryName(NewsExe));
            Directory.CreateDirectory(Path.GetDirectoryName(TerminalExe));
            File.WriteAllText(NewsExe, "News 602");
            File.WriteAllText(TerminalExe, "Terminal AGG");

            String folder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until it reaches a folder containing stubs; with
            // none found, GetDirectoryName eventually returns null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            // -p sets the prefix with a trailing slash, -e sets an error log relative to it, and
            // -c names the config file.
            String arguments = String.Format("-p \"{0}/\" -e error.log -c \"{1}\"", _prefix, Path.Combine(folder, "stubs", "nginx.conf"));
            _nginx = Process.Start(new ProcessStartInfo("nginx", arguments) { UseShellExecute = false });
            // Polls up to 100 times at 100 ms intervals, about ten seconds; if nginx never accepts
            // a connection, the constructor returns anyway and the tests fail later.
            for (Int32 i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", new Uri(Proxy).Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public String NewsExe
        {
            get { return Path.Combine(_prefix, "www", "aves", "terminal", "NEWS", "602", "News.exe"); }
        }

        public String TerminalExe
        {
            get { return Path.Combine(_prefix, "www", "aves", "terminal", "AGG", "Terminal.exe"); }
        }

        public void Dispose()
        {
            _nginx.Kill();
            // Waiting for exit ensures nginx is gone before its prefix folder is deleted.
            _nginx.WaitForExit();
            Directory.Delete(_prefix, true);
        }
    }

    /// <summary>
    /// Il programma avviato come lo avvia l'utente: mono, sotto Xvfb, con il server sostitutivo e lo stand-in di kernel32
    /// </summary>
    public class UpdateTests : IClassFixture<DownloadServer>, IDisposable
    {
        /// <summary>
        /// The updater's error message box carries this caption, and ErrorBoxShown searches for a
        /// window by this name.
        /// </summary>
        private const String ErrorCaption = "Errore aggiornamento";

        private readonly DownloadServer _server;
        private readonly String _work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UpdateTests_" + Guid.NewGuid())).FullName;
        private readonly String _temp;
        /// <summary>
        /// Every process started through Start, so Dispose can kill a hung updater or the sleep
        /// process left over from a test.
        /// </summary>
        private readonly List<Process> _started = new List<Process>();

        public UpdateTests(DownloadServer server)
        {
            _server = server;
            // TMPDIR points here, which lets the first test assert that the updater leaves no
            // temporary files behind.
            _temp = Directory.CreateDirectory(Path.Combine(_work, "tmp")).FullName;
        }

        public void Dispose()
        {
            foreach (Process p in _started)
            {
                if (!p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit();
                }
            }
            Directory.Delete(_work, true);
        }

        private Process Start(ProcessStartInfo psi)
        {
            // Setting EnvironmentVariables only works with UseShellExecute false, so StartUpdater
            // depends on this line.
            psi.UseShellExecute = false;
            Process p = Process.Start(psi);
            _started.Add(p);
            return p;
        }

        private Process StartUpdater()
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DownloaderAndUpdaterApplication.exe") + "\"");
            psi.WorkingDirectory = _work;
            psi.EnvironmentVariables["TMPDIR"] = _temp;
            psi.EnvironmentVariables["http_proxy"] = DownloadServer.Proxy;
            return Start(psi);
        }

        /// <summary>
        /// Runs xdotool to completion and returns its trimmed output; reading before WaitForExit
        /// keeps a full output pipe from blocking the child.
        /// </summary>
        private static String Xdotool(String arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                String output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }

        private static Boolean ErrorBoxShown()
        {
            // Checks every half second for up to 60 seconds; xdotool search prints the ids of
            // matching windows, so any output means the box is open.
            for (DateTime deadline = DateTime.Now.AddSeconds(60); DateTime.Now < deadline; Thread.Sleep(500))
            {
                if (Xdotool("search --name \"" + ErrorCaption + "\"").Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private String CreateProg()
        {
            // On Unix, Path.Combine treats @"C:\Aves" as a single relative name, so the folder
            // lands inside the updater's working directory.
            String prog = Directory.CreateDirectory(Path.Combine(_work, @"C:\Aves", "Prog")).FullName;
            File.WriteAllText(Path.Combine(prog, "News.exe"), "News vecchio");
            File.WriteAllText(Path.Combine(prog, "Terminal.exe"), "Terminal vecchio");
            // A read-only News.exe means the update must succeed despite the attribute.
            File.SetAttributes(Path.Combine(prog, "News.exe"), FileAttributes.ReadOnly);
            return prog;
        }

        [Fact]
        public void UpdateInstallsTheDownloadedFilesAndCopiesNewsToTheServerFolder()
        {
            String prog = CreateProg();
            String server = Directory.CreateDirectory(Path.Combine(_work, "server")).FullName;
            String otherServer = Directory.CreateDirectory(Path.Combine(_work, "altro")).FullName;
            // AvesNet.ini points ATIPSERVER at server and Aves.ini at altro, and the asserts
            // expect only the first folder to receive files.
            File.WriteAllText(Path.Combine(_work, @"C:\Aves", "AvesNet.ini"), "[Abal~Environ]\r\nATIPSERVER=" + server + "\r\n");
            File.WriteAllText(Path.Combine(_work, @"C:\Aves", "Aves.ini"), "[Abal~Environ]\r\nATIPSERVER=" + otherServer + "\r\n");
            String sleep = Path.Combine(_work, "News");
            // A copy of sleep named News keeps a process of that name running for 120 seconds,
            // longer than the 90-second wait, so its exit shows the updater ended it.
            File.Copy("/bin/sleep", sleep);
            Process news = Start(new ProcessStartInfo(sleep, "120"));

            Process updater = StartUpdater();
            // Presses Return once a second to dismiss dialogs while the updater runs, for at most
            // 90 seconds.
            for (DateTime deadline = DateTime.Now.AddSeconds(90); !updater.WaitForExit(1000) && DateTime.Now < deadline; )
            {
                Xdotool("key Return");
            }

            Assert.True(updater.HasExited);
            Assert.Equal(0, updater.ExitCode);
            Assert.Equal("News 602", File.ReadAllText(Path.Combine(prog, "News.exe")));
            Assert.Equal("Terminal AGG", File.ReadAllText(Path.Combine(prog, "Terminal.exe")));
            Assert.Equal("News 602", File.ReadAllText(Path.Combine(server, "News.exe")));
            // The exact marker text in the server folder, ending with the platform newline.
            Assert.Equal("(modificare questo file x forzare l'aggiornamento delle News.exe)" + Environment.NewLine, File.ReadAllText(Path.Combine(server, "_updated_sp.txt")));
            Assert.Empty(Directory.GetFileSystemEntries(otherServer));
            Assert.True(news.HasExited);
            Assert.Empty(Directory.GetFileSystemEntries(_temp));
        }

        [Fact]
        public void MissingProgFolderShowsTheErrorBoxAndCreatesNothing()
        {
            // The folder exists but has no Prog subfolder, and it must still be empty afterward.
            String aves = Directory.CreateDirectory(Path.Combine(_work, @"D:\Aves")).FullName;

            StartUpdater();

            Assert.True(ErrorBoxShown());
            Assert.Empty(Directory.GetFileSystemEntries(aves));
        }

        [Fact]
        public void FailedDownloadShowsTheErrorBoxAndKeepsTheOldFiles()
        {
            String prog = CreateProg();
            // Renaming the served Terminal.exe makes its download fail; because every test shares
            // the fixture, the finally block restores it.
            File.Move(_server.TerminalExe, _server.TerminalExe + ".tolto");
            try
            {
                StartUpdater();
                Assert.True(ErrorBoxShown());
            }
            finally
            {
                File.Move(_server.TerminalExe + ".tolto", _server.TerminalExe);
            }

            // Both old files are unchanged, so a failed download installs nothing.
            Assert.Equal("News vecchio", File.ReadAllText(Path.Combine(prog, "News.exe")));
            Assert.Equal("Terminal vecchio", File.ReadAllText(Path.Combine(prog, "Terminal.exe")));
        }

        [Fact]
        public void TerminalThatCannotBeReplacedShowsTheErrorBox()
        {
            String prog = CreateProg();
            File.Delete(Path.Combine(prog, "Terminal.exe"));
            // Cartelle al posto di Terminal.exe: la copia fallisce
            Directory.CreateDirectory(Path.Combine(prog, "Terminal.exe", "Terminal.exe"));

            StartUpdater();

            // Both files are still served here, so the error comes from replacing Terminal.exe
            // rather than from downloading.
            Assert.True(ErrorBoxShown());
        }
    }
}
