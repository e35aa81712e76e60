/*
 * Runs the whole update once the form is first displayed: it downloads two executables into the
 * per-run temp directory, ends any running process with each name and copies each file into the
 * program directory, starts the second one, and then copies the first to the server share. Each
 * step that fails shows the error box, opens a support mail draft with the reason and closes the
 * form. Closing the form ends Application.Run in Main, which then deletes the temp directory.
 * Program's static paths must be set before this form is created, because every step reads them.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace DownloaderAndUpdaterApplication
{
	/// <summary>
	/// Description of MainForm.
	/// </summary>
	public partial class MainForm : Form
	{
		/// <summary>
		/// The label and the Shown handler are wired up by InitializeComponent in the designer part
		/// of this class.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Returns true only when the download finished without an exception. Any exception is
		/// reported to the user and through MailTo, then turned into false, so callers only need to
		/// check the result.
		/// </summary>
		private Boolean DownloadFile(Uri downloadFileUri, String downloadFilePath)
		{
			try
			{
				WebClient wc = new WebClient();
				// Uses the system default proxy so downloads also work on networks that need one.
				// When it is null, the client keeps its own proxy setting.
				IWebProxy proxy = WebRequest.DefaultWebProxy;
				if ( proxy != null )
				{
				  wc.Proxy = proxy;
				}
				// This call blocks the UI thread until the whole file has been saved.
				wc.DownloadFile(downloadFileUri, downloadFilePath);
				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(Program.MESSAGEBOX_TEXT, Program.MESSAGEBOX_CAPTION);
				Program.MailTo("Impossibile eseguire il download a causa di un errore imprevisto, " + ex.Message);
				return false;
			}
		}
        /// <summary>
        /// Rewrites a fixed one-line marker file in the server share, which updates its timestamp.
        /// It clears the attributes first so a read-only copy can be overwritten. Every error,
        /// including an unreachable share, is swallowed so it cannot stop the success message.
        /// </summary>
        private void UpdateSemaphoreFile()
        {
            try
            {
                if (!String.IsNullOrEmpty(Program.ServerAddressAvesProg) && System.IO.Directory.Exists(Program.ServerAddressAvesProg))
                {
                    String refreshSp = System.IO.Path.Combine(Program.ServerAddressAvesProg, "_updated_sp.txt");
                    FileInfo refreshSpFi = new FileInfo(refreshSp);
                    System.Text.StringBuilder contents = new System.Text.StringBuilder();
                    contents.AppendLine("(modificare questo file x forzare l'aggiornamento delle News.exe)");
                    if (refreshSpFi.Exists)
                    {
                        refreshSpFi.Attributes = System.IO.FileAttributes.Normal;
                    }
                    System.IO.File.WriteAllText(refreshSp, contents.ToString());
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Shown fires after the form is first painted, so the waiting message is visible before
        /// the blocking work starts.
        /// </summary>
        void MainForm_Shown(object sender, EventArgs e)
        {
            // Lets pending paint messages run so the label is drawn before the downloads block the
            // thread.
            Application.DoEvents();
            String newsExe = System.IO.Path.Combine(Program.TempDirectory, "News.exe");
            if (!DownloadFile(new Uri("http://web001.braranex.example/aves/terminal/NEWS/602/News.exe"), newsExe))
            {
                MessageBox.Show(Program.MESSAGEBOX_TEXT, Program.MESSAGEBOX_CAPTION);
                Program.MailTo("Impossibile eseguire il download dell'eseguibile");
                Close();
                return;
            }

            String terminalExe = System.IO.Path.Combine(Program.TempDirectory, "Terminal.exe");
            if (!DownloadFile(new Uri("http://web001.braranex.example/aves/terminal/AGG/Terminal.exe"), terminalExe))
            {
                MessageBox.Show(Program.MESSAGEBOX_TEXT, Program.MESSAGEBOX_CAPTION);
                Program.MailTo("Impossibile eseguire il download dell'eseguibile");
                Close();
                return;
            }

            try
            {
                // Matches process names without extension and ignoring case, and waits for each
                // exit so the target file is no longer locked when it is replaced. Per-process
                // errors, such as access denied or a process that already exited, are skipped.
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    try
                    {
                        if (p.ProcessName.Equals("News", StringComparison.OrdinalIgnoreCase))
                        {
                            p.Kill();
                            p.WaitForExit();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // createDestination is false, so the Prog folder must already exist. overwrite and
                // resetAttribs are true and no attribute mask is given, so an existing copy is
                // made writable, deleted and replaced.
                FilesUtils.CopyTo(newsExe, Program.AvesProgDirectoryPath, false, true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Program.MESSAGEBOX_TEXT, Program.MESSAGEBOX_CAPTION);
                Program.MailTo("Impossibile copiare il nuovo eseguibile sul client a causa di un errore imprevisto " + ex.Message);
                Close();
                return;
            }

            try
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    try
                    {
                        if (p.ProcessName.Equals("Terminal", StringComparison.OrdinalIgnoreCase))
                        {
                            p.Kill();
                            p.WaitForExit();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                FilesUtils.CopyTo(terminalExe, Program.AvesProgDirectoryPath, false, true, true);
                try
                {
                    // A failed launch is ignored, and the update still counts as done.
                    Process.Start(System.IO.Path.Combine(Program.AvesProgDirectoryPath, "Terminal.exe"));
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Program.MESSAGEBOX_TEXT, Program.MESSAGEBOX_CAPTION);
                Program.MailTo("Impossibile copiare il nuovo eseguibile sul client a causa di un errore imprevisto " + ex.Message);
                Close();
                return;
            }

            try
            {
                // The server copy happens only when the ini file gave a share path that exists;
                // otherwise this step is skipped without any message.
                if (!String.IsNullOrEmpty(Program.ServerAddressAvesProg) && System.IO.Directory.Exists(Program.ServerAddressAvesProg))
                {
                    FilesUtils.CopyTo(newsExe, Program.ServerAddressAvesProg, false, true, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Program.MESSAGEBOX_TEXT, Program.MESSAGEBOX_CAPTION);
                Program.MailTo("Impossibile copiare il nuovo eseguibile sul server a causa di un errore imprevisto " + ex.Message);
                Close();
                return;
            }
            // This point is reached only after both client copies succeeded and the server step
            // either succeeded or was skipped.
            UpdateSemaphoreFile();
            MessageBox.Show("Aggiornamento avvenuto con successo.");
            Close();
        }
	}
}
