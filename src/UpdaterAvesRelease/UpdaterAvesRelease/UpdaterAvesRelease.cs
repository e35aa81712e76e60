using System;
using System.Collections.Generic;

namespace DownloaderAndUpdaterApplication
{
    /// <summary>
    /// File helpers for copying with overwrite and for applying attribute masks.
    /// </summary>
    public static class FilesUtils
    {
        /// <summary>
        /// Never throws: returns false when the file is missing or the attributes cannot be set.
        /// </summary>
        public static bool TryToSetAttributes(String filePath, System.IO.FileAttributes attributes)
        {
            if (!System.IO.File.Exists(filePath))
            {
                return false;
            }
            try
            {
                System.IO.File.SetAttributes(filePath, attributes);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copia il file specificato nella directory di destinazione (se esiste)
        /// <para>N.B. Se è specificato il parametro 'overwrite', il vecchio file viene prima eliminato e poi viene effettuata la copia.<br />
        /// Questo per ovviare le restrizioni di CopyTo riguardando i files in sola visualizzazione</para>
        /// </summary>
        /// <param name="sourceFile">Percorso del file da copiare</param>
        /// <param name="destinationDir">Directory di destinazione</param>
        /// <param name="overwrite">Indica se il file copiato deve sovrascrivere files esistenti di uguale nome</param>
        /// <returns>Ritorna TRUE se la copia è avvenuta con successo, mentre False nel caso di COPY FAIL</returns>
        public static bool CopyTo(String sourceFile, String destinationDir, Boolean overwrite)
        {
            // Shorthand in which the destination directory must already exist and no attributes
            // are changed.
            return CopyTo(sourceFile, destinationDir, false, overwrite, false, null);
        }

        /// <summary>
        /// Copia il file specificato nella directory di destinazione (e la directory, mediante il parametro 'createDestination', se non esiste)
        /// <para>N.B. Se è specificato il parametro 'overwrite', il vecchio file viene prima eliminato e poi viene effettuata la copia.<br />
        /// Questo per ovviare le restrizioni di CopyTo riguardando i files in sola visualizzazione</para>
        /// </summary>
        /// <param name="sourceFile">Percorso del file da copiare</param>
        /// <param name="destinationDir">Directory di destinazione</param>
        /// <param name="createDestination">Indica se la directory di destinzione deve esser creata se non esiste già</param>
        /// <param name="overwrite">Indica se il file copiato deve sovrascrivere files esistenti di uguale nome</param>
        /// <param name="resetAttribs">Indica se resettare o meno gli attributi del file in destinazione prima di impostare quelli specificati tramite il parametro 'attribMask'</param>
        /// <exception cref="System.ArgumentException"></exception>
        /// <returns>Ritorna TRUE se la copia è avvenuta con successo, mentre False nel caso di COPY FAIL</returns>
        public static bool CopyTo(String sourceFile, String destinationDir, Boolean createDestination, Boolean overwrite, Boolean resetAttribs)
        {
            return CopyTo(sourceFile, destinationDir, createDestination, overwrite, resetAttribs, null);
        }

        /// <summary>
        /// Copia il file specificato nella directory di destinazione (se esiste)
        /// <para>N.B. Se è specificato il parametro 'overwrite', il vecchio file viene prima eliminato e poi viene effettuata la copia.<br />
        /// Questo per ovviare le restrizioni di CopyTo riguardando i files in sola visualizzazione</para>
        /// </summary>
        /// <param name="sourceFile">Percorso del file da copiare</param>
        /// <param name="destinationDir">Directory di destinazione</param>
        /// <param name="createDestination">Indica se la directory di destinzione deve esser creata se non esiste già</param>
        /// <param name="overwrite">Indica se il file copiato deve sovrascrivere files esistenti di uguale nome</param>
        /// <param name="attribMask">Maschera di attributi che si desidera applicare sul file copiato. 
        /// Vedi la funzione 'SetAttributes' per maggiori informazioni</param>
        /// <returns>Ritorna TRUE se la copia è avvenuta con successo, mentre False nel caso di COPY FAIL</returns>
        /// <exception cref="System.ArgumentException"></exception>
        public static bool CopyTo(String sourceFile, String destinationDir, Boolean createDestination, Boolean overwrite, String attribMask)
        {
            return CopyTo(sourceFile, destinationDir, createDestination, overwrite, false, attribMask);
        }

        /// <summary>
        /// Copia il file specificato nella directory di destinazione (se esiste)
        /// <para>N.B. Se è specificato il parametro 'overwrite', il vecchio file viene prima eliminato e poi viene effettuata la copia.<br />
        /// Questo per ovviare le restrizioni di CopyTo riguardando i files in sola visualizzazione</para>
        /// </summary>
        /// <param name="sourceFile">Percorso del file da copiare</param>
        /// <param name="destinationDir">Directory di destinazione</param>
        /// <param name="createDestination">Indica se la directory di destinzione deve esser creata se non esiste già</param>
        /// <param name="overwrite">Indica se il file copiato deve sovrascrivere files esistenti di uguale nome</param>
        /// <param name="resetAttribs">Indica se resettare o meno gli attributi del file in destinazione prima di impostare quelli specificati tramite il parametro 'attribMask'</param>
        /// <param name="attribMask">Maschera di attributi che si desidera applicare sul file copiato. 
        /// Vedi la funzione 'SetAttributes' per maggiori informazioni</param>
        /// <returns>Ritorna TRUE se la copia è avvenuta con successo, mentre False nel caso di COPY FAIL</returns>
        /// <exception cref="System.ArgumentException"></exception>
        public static bool CopyTo(String sourceFile, String destinationDir, Boolean createDestination, Boolean overwrite, Boolean resetAttribs, String attribMask)
        {
            // The destination keeps the source file name, so "C:\t\News.exe" copied into
            // "D:\Aves\Prog" becomes "D:\Aves\Prog\News.exe".
            System.IO.FileInfo fi = new System.IO.FileInfo(sourceFile);
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(destinationDir);
            System.IO.FileInfo destinationFi = new System.IO.FileInfo(System.IO.Path.Combine(destinationDir, fi.Name));
            // A missing source or a missing destination directory returns false rather than
            // throwing. IO errors later in the method do propagate.
            if (!fi.Exists)
            {
                return false;
            }
            if (!di.Exists && !createDestination)
            {
                return false;
            }
            if (!di.Exists && createDestination)
            {
                di.Create();
                // Refresh updates the cached Exists state after creation.
                di.Refresh();
            }
            // An existing destination without overwrite is a failure, not a no-op.
            if (destinationFi.Exists && !overwrite)
            {
                return false;
            }
            // Compared case-insensitively, as Windows paths are. When source and destination are
            // the same file, deleting would destroy the source.
            Boolean sameFile = String.Equals(fi.FullName, destinationFi.FullName, StringComparison.OrdinalIgnoreCase);
            if (destinationFi.Exists && overwrite && !sameFile)
            {
                // A read-only file cannot be deleted, so attributes are cleared first. Deleting
                // before copying avoids CopyTo's restriction on read-only targets.
                destinationFi.Attributes = System.IO.FileAttributes.Normal;
                destinationFi.Delete();
                destinationFi.Refresh();
            }

            if (!sameFile)
            {
                // For the same file no copy happens, but the mask is still applied and true is
                // returned.
                fi.CopyTo(destinationFi.FullName, overwrite);
            }
            // With no mask, resetAttribs has no effect.
            if (!String.IsNullOrEmpty(attribMask))
            {
                SetAttributes(destinationFi.FullName, attribMask, resetAttribs);
            }
            return true;
        }

        /// <summary>
        /// Imposta gli attributi di un file a seguito della maschera passata all'interno del parametro 'attribMask'
        /// </summary>
        /// <param name="filePath">Nome qualificato del file</param>
        /// <param name="attribMask">Maschera degli attributi:<br />
        /// +r applica l'attributo FileAttributes.ReadOnly<br />
        /// +a applica l'attributo FileAttributes.Archive<br />
        /// +s applica l'attributo FileAttributes.System<br />
        /// +h applica l'attributo FileAttributes.Hidden<br />
        /// +i applica l'attributo FileAttributes.NotContentIndexed<br />
        /// -r applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.ReadOnly<br />
        /// -a applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.Archive<br />
        /// -s applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.System<br />
        /// -h applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.Hidden<br />
        /// -i applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.NotContentIndexed<br />
        /// </param>
        /// <returns>Ritorna TRUE se il file esiste, mentre False altrimenti</returns>
        /// <remarks>La maschera può essere scritta nella forma di un elenco separato da virgole di parametri,<br />
        /// ad es.<br />+r, +a, +h</remarks>
        /// <exception cref="System.ArgumentException"></exception>
        public static Boolean SetAttributes(String filePath, String attribMask)
        {
            return SetAttributes(filePath, attribMask, false);
        }

        /// <summary>
        /// Imposta gli attributi di un file a seguito della maschera passata all'interno del parametro 'attribMask'
        /// </summary>
        /// <param name="filePath">Nome qualificato del file</param>
        /// <param name="attribMask">Maschera degli attributi:<br />
        /// +r applica l'attributo FileAttributes.ReadOnly<br />
        /// +a applica l'attributo FileAttributes.Archive<br />
        /// +s applica l'attributo FileAttributes.System<br />
        /// +h applica l'attributo FileAttributes.Hidden<br />
        /// +i applica l'attributo FileAttributes.NotContentIndexed<br />
        /// -r applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.ReadOnly<br />
        /// -a applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.Archive<br />
        /// -s applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.System<br />
        /// -h applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.Hidden<br />
        /// -i applica l'attributo FileAttributes.Normal operando una sottrazione del flag FileAttributes.NotContentIndexed<br />
        /// </param>
        /// <param name="resetBeforeApply">Indica se resettare o meno tutti gli attributi del file prima di procedere
        /// con l'impostazione di quelli specificati a mezzo della maschera</param>
        /// <returns>Ritorna TRUE se il file esiste, mentre False altrimenti</returns>
        /// <remarks>La maschera può essere scritta nella forma di un elenco separato da virgole di parametri,<br />
        /// ad es.<br />+r, +a, +h</remarks>
        /// <exception cref="System.ArgumentException"></exception>
        public static Boolean SetAttributes(String filePath, String attribMask, Boolean resetBeforeApply)
        {
            // Returns false only when the file is missing. Mask errors throw ArgumentException
            // instead.
            System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
            if (!fi.Exists)
            {
                return false;
            }

            // The reset happens before the mask is parsed, so an invalid mask throws after the
            // attributes are already Normal.
            if (resetBeforeApply)
            {
                fi.Attributes = System.IO.FileAttributes.Normal;
            }

            // An empty mask applies only the optional reset.
            if (String.IsNullOrEmpty(attribMask))
            {
                return true;
            }


            System.Collections.Generic.List<System.IO.FileAttributes> composedFlags = new System.Collections.Generic.List<System.IO.FileAttributes>();
            System.Collections.Generic.List<System.IO.FileAttributes> composedNotFlags = new System.Collections.Generic.List<System.IO.FileAttributes>();

            // Inserting a comma before every sign lets items be written with or without
            // separators. For example, "+r -h,+a" becomes "+r-h,+a", then ",+r,-h,,+a", then
            // ["+r", "-h", "+a"].
            String[] maskItems = attribMask.Replace(" ", "").Replace("-", ",-").Replace("+", ",+").Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            System.IO.FileAttributes newAttribs;

            foreach (String maskItem in maskItems)
            {
                // Every item must be exactly a sign followed by one letter, so "+rh" or "r" is
                // rejected.
                if (maskItem.Length != 2)
                {
                    throw new System.ArgumentException("Maschera degli attributi non valida");
                }
                System.IO.FileAttributes flag = System.IO.FileAttributes.Normal;
                // Letter case is ignored, so "+R" equals "+r".
                switch (maskItem.Substring(1, 1).ToLower())
                {
                    case "r":
                        flag = System.IO.FileAttributes.ReadOnly;
                        break;
                    case "a":
                        flag = System.IO.FileAttributes.Archive;
                        break;
                    case "s":
                        flag = System.IO.FileAttributes.System;
                        break;
                    case "h":
                        flag = System.IO.FileAttributes.Hidden;
                        break;
                    case "i":
                        flag = System.IO.FileAttributes.NotContentIndexed;
                        break;
                    default:
                        throw new System.ArgumentException("Maschera degli attributi non valida");
                }
                if (maskItem.Substring(0, 1) == "+")
                {
                    composedFlags.Add(flag);
                }
                else if (maskItem.Substring(0, 1) == "-")
                {
                    composedNotFlags.Add(flag);
                }
                else
                {
                    throw new System.ArgumentException("Maschera degli attributi non valida");
                }
            }

            // All items are validated before any flag changes, so apart from the reset an invalid
            // mask leaves attributes as they were. Removals run before additions, so a flag both
            // removed and added ends up set: "-r,+r" leaves ReadOnly on.
            newAttribs = fi.Attributes;
            foreach (System.IO.FileAttributes composedNotFlag in composedNotFlags)
            {
                newAttribs &= ~composedNotFlag;
            }
            foreach (System.IO.FileAttributes composedFlag in composedFlags)
            {
                newAttribs |= composedFlag;
            }
            fi.Attributes = newAttribs;
            return true;
        }
    }
}
