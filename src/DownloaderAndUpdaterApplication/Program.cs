/*
 * Entry point that fills the shared static paths before the update form runs: a unique temp
 * working directory, the install directory on drive C or D, its Prog subfolder, the ini file if
 * one is found, and the server path read from it. When a required folder is missing, or the temp
 * directory cannot be created, it shows the error box, opens a mail draft and returns -1 without
 * showing the form. After the form closes it deletes the temp directory and returns 0. MailTo is
 * also used by the form to report failures.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace DownloaderAndUpdaterApplication
{
    /// <summary>
	/// Summary description for Program
	/// </summary>
    static class Program
    {
        /// <summary>
        /// Ini section that GetServerAddressAvesProg reads the server key from.
        /// </summary>
        public const String ABAL_ENVIRONMENT = "Abal~Environ";

        #region Internal Constants

        internal const String MESSAGEBOX_TEXT = "Non è possibile eseguire l'aggiornamento,\r\nContattare Braranex s.r.l.";
        internal const String MESSAGEBOX_CAPTION = "Errore aggiornamento";

        #endregion

        #region ClassLocalVariables

        /// <summary>
        /// These are set once in Main before the form is created and exposed only through read-only
        /// properties.
        /// </summary>
        private static String _tempDirectory;
        private static String _avesDirectoryPath;
        private static String _iniFilePath;
        private static String _serverAddressAvesProg;
        private static String _avesProgDirectoryPath;

        #endregion

        #region ClassProperties

        public static String TempDirectory
        {
            get
            {
                return _tempDirectory;
            }
        }
        public static String AvesDirectoryPath
        {
            get
            {
                return _avesDirectoryPath;
            }
        }
        public static String AvesProgDirectoryPath
        {
            get
            {
                return _avesProgDirectoryPath;
            }
        }
        public static String IniFilePath
        {
            get
            {
                return _iniFilePath;
            }
        }
        public static String ServerAddressAvesProg
        {
            get
            {
                return _serverAddressAvesProg;
            }
        }

        #endregion

        #region ClassFunctions
        /// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static Int32 Main()
		{
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A new GUID gives each run its own folder, so leftover or concurrent runs do not
            // share downloaded files.
            _tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), String.Format("DownloaderAndUpdaterApplication_{0}", Guid.NewGuid().ToString()));

            try
            {
                System.IO.Directory.CreateDirectory(_tempDirectory);
            }
            catch (Exception ex)
            {
                MessageBox.Show(MESSAGEBOX_TEXT, MESSAGEBOX_CAPTION);
                MailTo("Impossibile eseguire la creazione della directory di lavoro, " + ex.Message);
                return -1;
            }

            // Drive C is checked before drive D, and the first existing folder wins.
            if (System.IO.Directory.Exists(@"C:\Aves"))
            {
                _avesDirectoryPath = @"C:\Aves";
            }
            else if (System.IO.Directory.Exists(@"D:\Aves"))
            {
                _avesDirectoryPath = @"D:\Aves";
            }
            else
            {
                MessageBox.Show(MESSAGEBOX_TEXT, MESSAGEBOX_CAPTION);
                MailTo("Directory Aves mancante");
                return -1;
            }

            _avesProgDirectoryPath = System.IO.Path.Combine(_avesDirectoryPath, "Prog");
            if (!System.IO.Directory.Exists(_avesProgDirectoryPath))
            {
                MessageBox.Show(MESSAGEBOX_TEXT, MESSAGEBOX_CAPTION);
                MailTo("Directory Prog mancante");
                return -1;
            }

            // Determinazione del file ini
            if (System.IO.File.Exists(System.IO.Path.Combine(AvesDirectoryPath, "AvesNet.ini")))
            {
                _iniFilePath = System.IO.Path.Combine(AvesDirectoryPath, "AvesNet.ini");
            }
            else if (System.IO.File.Exists(System.IO.Path.Combine(AvesDirectoryPath, "Aves.ini")))
            {
                _iniFilePath = System.IO.Path.Combine(AvesDirectoryPath, "Aves.ini");
            }

            // If neither ini file exists, IniFilePath stays null, this returns null, and the form
            // skips both server steps.
            _serverAddressAvesProg = GetServerAddressAvesProg();

			// Blocks until MainForm closes, whether the update succeeded or failed.
			Application.Run(new MainForm());

            try
            {
                // Deletes recursively. Any failure is ignored so the exit code stays 0.
                System.IO.Directory.Delete(TempDirectory, true);
            }
            catch
            {
            }
            return 0;
		}

        /// <summary>
        /// Returns null when no ini file was found. Otherwise it returns the ATIPSERVER value from
        /// the environment section, or an empty string when that value is missing or empty. The
        /// IniFileManager constructor would throw for a missing file, but Main only sets the path
        /// after checking that the file exists.
        /// </summary>
        private static String GetServerAddressAvesProg()
        {
            if (String.IsNullOrEmpty(IniFilePath))
            {
                return null;
            }
            IniFileManager ifileMgr = new IniFileManager(IniFilePath);
            return ifileMgr.GetStringValue(ABAL_ENVIRONMENT, "ATIPSERVER", string.Empty);
        }

        /// <summary>
        /// Joins the parts into a mailto URI: the address comes first, the second part is prefixed
        /// with '?', and later parts with '&amp;', as in address?subject=...&amp;body=.... Only the
        /// body is escaped, so its line breaks become %0D%0A. The URI is passed to Process.Start so
        /// the default mail handler opens a draft.
        /// </summary>
        internal static void MailTo(String message)
        {
            List<String> parameters = new List<String>();
            parameters.Add("mailto:hd@braranex.example");
            parameters.Add("subject=Richiesta assistenza aggiornamento HDA");
            parameters.Add("body=" + Uri.EscapeDataString(String.Format("In merito alla problematica in oggetto, si è verificato un problema in fase di aggiornamento.\r\n\r\nMessaggio del problema: {0}", message)));
            StringBuilder sb = new StringBuilder();
            for (Int32 i = 0 ; i < parameters.Count ; i++)
            {
                if (i == 1)
                {
                    sb.Append("?");
                }
                else if (i > 1)
                {
                    sb.Append("&");
                }
                sb.Append(parameters[i]);
            }
            Process.Start(new ProcessStartInfo(sb.ToString()));
        } 

        #endregion
    }
}
