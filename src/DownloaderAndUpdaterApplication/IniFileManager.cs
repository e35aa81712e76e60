using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Permissions;

namespace DownloaderAndUpdaterApplication
{
    /// <summary>
    /// Wraps the Win32 private-profile API for one .ini file. The path is fixed at construction.
    /// </summary>
    public class IniFileManager
    {
        #region ClassPrivateFields
        private string _path; 
        #endregion

        #region DllImports
        /// <summary>
        /// scrive in un file.ini una stringa
        /// </summary>
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// legge da un file.ini una stringa
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// CharSet.Auto here must match PtrToStringAuto below, so the buffer is decoded with the
        /// same character width the API wrote.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint GetPrivateProfileSection(
         string lpAppName,
         IntPtr lpReturnedString,
         uint nSize,
         string lpFileName); 
        #endregion

        #region ClassProperties
        public string Path
        {
            get { return this._path; }
        } 
        #endregion

        #region Constructors
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="iniFilePath">Percorso di file .ini</param>
        public IniFileManager([Localizable(false)]string iniFilePath)
        {
            // Null or empty paths are rejected. The file must also exist now, but a later deletion
            // is not rechecked.
            if (String.IsNullOrEmpty(iniFilePath))
            {
                throw new ArgumentException("Parameter cannot be empty", "iniFilePath");
            }
            if (!System.IO.File.Exists(iniFilePath))
            {
                throw new System.IO.FileNotFoundException("File specified don't exist.", iniFilePath);
            }
            this._path = iniFilePath;
        } 
        #endregion

        #region ClassFunctions
        /// <summary>
        /// metodo che scrive nel file .ini associato
        /// </summary> 
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.Path);
        }
        public void IniDeleteEntry(string Section, string Key)
        {
            // A null value makes WritePrivateProfileString remove the key instead of writing it.
            WritePrivateProfileString(Section, Key, null, this.Path);
        }
        /// <summary>
        /// metodo che legge dal file .ini associato
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            // Values longer than 1023 characters come back truncated. A missing key and an empty
            // value both read as "".
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            GetPrivateProfileString(Section, Key, "", temp, 1024, this.Path);
            return temp.ToString();
        }
        /// <summary>
        /// metodo che legge dal file .ini associato
        /// </summary>
        public string IniReadValue(string section, string key, string defaultValue)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            GetPrivateProfileString(section, key, "", temp, 1024, this.Path);
            // An empty stored value is treated like a missing key and replaced by defaultValue.
            if ((temp == null) || (String.IsNullOrEmpty(temp.ToString())))
            {
                temp = new StringBuilder(defaultValue);
            }
            return temp.ToString();
        }

        /// <summary>
        /// Restituisce il valore di un'entry all'interno di un file .ini
        /// </summary>
        public string GetStringValue(string section, string key, string defaultValue)
        {
            // defaultValue must not be null, because ToString is called on it.
            return IniReadValue(section, key, defaultValue.ToString());
        }

        /// <summary>
        /// metodo che legge dal file .ini associato
        /// </summary>
        public string IniReadWriteValue(string section, string key, string DefValue)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(1024);
            GetPrivateProfileString(section, key, "", temp, 1024, this.Path);
            String valore;
            // When the key is missing or empty, the default is written back so the next read finds
            // it in the file.
            if (temp.ToString() == "")
            {
                valore = DefValue;
                WritePrivateProfileString(section, key, DefValue, this.Path);
            }
            else
            {
                valore = temp.ToString();
            }

            return valore;
        }
        /// <summary>
        /// Restituisce la sezione di uno file .ini
        /// </summary>
        /// <param name="appName">Nome della sezione</param>
        /// <param name="fileName">Nome qualificato del file Ini</param>
        /// <param name="section">Contenuto della sezione (IN CASO DI ERRORE RESTITUISCE NULL)</param>
        /// <returns>Ritorna false se il file INI non esiste o se la sezione specificata è vuota</returns>
        public static bool GetPrivateProfileSection(string appName, string fileName, out string[] section)
        {
            // section stays null on every false return.
            section = null;
            if (!System.IO.File.Exists(fileName))
            {
                return false;
            }

            uint MAX_BUFFER = 32767;
            // The buffer holds 32767 characters, which is 65534 bytes. It is freed on both return
            // paths.
            IntPtr pReturnedString = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)MAX_BUFFER * sizeof(char));

            uint cchReturned = GetPrivateProfileSection(appName, pReturnedString, MAX_BUFFER, fileName);
            // The API returns nSize - 2 when the section does not fit, so that result is treated
            // as failure rather than used as a truncated list. A result of 0 means the section is
            // missing or empty.
            if ((cchReturned == (MAX_BUFFER - 2)) ||
                (cchReturned == 0))
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pReturnedString);
                return false;
            }

            // The returned count includes the null that ends the last entry, and dropping it
            // avoids a trailing empty element. For "a=1\0b=2\0" the count is 8, so 7 characters
            // are read and Split gives ["a=1", "b=2"].
            string returnedString = System.Runtime.InteropServices.Marshal.PtrToStringAuto(pReturnedString, (int)(cchReturned - 1));
            section = returnedString.Split('\0');

            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pReturnedString);
            return true;
        }
        #endregion
    }
}
