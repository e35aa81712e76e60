/*
 * Checks IniFileManager reads and writes against a small INI file that the constructor writes
 * afresh for each test. The file holds a comment line, a section whose first key has spaces around
 * its value, a blank line and a second section. This lets the tests show that lookups ignore case
 * and trim values, that missing keys or sections fall back to defaults, and that writes leave
 * every unrelated line in place. Dispose deletes the file after each test.
 */
using System;
using System.IO;
using Xunit;

namespace DownloaderAndUpdaterApplication.Tests
{
    public class IniFileManagerTests : IDisposable
    {
        private readonly String _path = Path.Combine(Path.GetTempPath(), "IniFileManagerTests_" + Guid.NewGuid() + ".ini");
        private const String Section = "Abal~Environ";
        private readonly IniFileManager _ini;

        public IniFileManagerTests()
        {
            // The ATIPSERVER line has a space on each side of the separator and a trailing space,
            // so reads must trim the value.
            File.WriteAllText(_path, "; configurazione\r\n[Abal~Environ]\r\nATIPSERVER = \\\\server\\aves \r\nUTENTE=mario\r\n\r\n[Altro]\r\nCHIAVE=valore\r\n");
            _ini = new IniFileManager(_path);
        }

        public void Dispose()
        {
            File.Delete(_path);
        }

        [Fact]
        public void ReadsValuesAndDefaults()
        {
            // Section and key names match regardless of case, and the value comes back without its
            // surrounding spaces.
            Assert.Equal(@"\\server\aves", _ini.GetStringValue("abal~environ", "atipserver", "nessuno"));
            Assert.Equal("nessuno", _ini.GetStringValue(Section, "MANCANTE", "nessuno"));
            Assert.Equal("nessuno", _ini.GetStringValue("Mancante", "ATIPSERVER", "nessuno"));
            Assert.Equal("valore", _ini.IniReadValue("Altro", "CHIAVE"));
            // A key that exists only in another section reads as an empty string, not as null.
            Assert.Equal("", _ini.IniReadValue("Altro", "UTENTE"));
        }

        [Fact]
        public void WritesAndDeletesEntriesKeepingTheOtherLines()
        {
            _ini.IniWriteValue(Section, "UTENTE", "luigi");
            _ini.IniWriteValue(Section, "PORTA", "8080");
            _ini.IniWriteValue("Nuova", "VOCE", "1");
            _ini.IniDeleteEntry("Altro", "CHIAVE");

            // UTENTE is replaced in place, PORTA is inserted after the section's last key and
            // before the blank line, the new section goes at the end, and deleting CHIAVE keeps
            // the [Altro] header.
            Assert.Equal("; configurazione\r\n[Abal~Environ]\r\nATIPSERVER = \\\\server\\aves \r\nUTENTE=luigi\r\nPORTA=8080\r\n\r\n[Altro]\r\n[Nuova]\r\nVOCE=1\r\n", File.ReadAllText(_path));
        }

        [Fact]
        public void ReadWriteValueStoresTheDefaultOnlyWhenTheKeyIsMissing()
        {
            // An existing value wins over the default, while a missing key returns the default and
            // stores it, as the following read confirms.
            Assert.Equal("mario", _ini.IniReadWriteValue(Section, "UTENTE", "luigi"));
            Assert.Equal("10", _ini.IniReadWriteValue(Section, "TIMEOUT", "10"));
            Assert.Equal("10", _ini.IniReadValue(Section, "TIMEOUT"));
        }

        [Fact]
        public void GetPrivateProfileSectionListsTheEntries()
        {
            String[] section;
            // The static form returns key=value strings with the spaces around the separator
            // removed and no blank entries; for a missing section it returns false and sets the
            // out array to null.
            Assert.True(IniFileManager.GetPrivateProfileSection(Section, _path, out section));
            Assert.Equal(new String[] { @"ATIPSERVER=\\server\aves", "UTENTE=mario" }, section);

            Assert.False(IniFileManager.GetPrivateProfileSection("Mancante", _path, out section));
            Assert.Null(section);
        }
    }
}
