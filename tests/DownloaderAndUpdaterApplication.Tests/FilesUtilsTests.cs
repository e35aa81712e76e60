/*
 * Exercises FilesUtils.CopyTo and FilesUtils.SetAttributes against real files. xUnit builds a new
 * instance for each test, so the field initializer gives every test its own temporary folder, and
 * Dispose removes that folder afterward. Write is the shared helper that places a text file under
 * that folder and returns its full path.
 */
using System;
using System.IO;
using Xunit;

namespace DownloaderAndUpdaterApplication.Tests
{
    public class FilesUtilsTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix keeps repeated or parallel runs from sharing or deleting each other's
        /// folder.
        /// </summary>
        private readonly String _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FilesUtilsTests_" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private String Write(String name, String text)
        {
            String path = Path.Combine(_folder, name);
            // Needed when name includes a subfolder, as with Path.Combine("Prog", "News.exe"),
            // because File.WriteAllText does not create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CopyToCreatesAMissingDestinationOnlyWhenAsked()
        {
            String source = Write("News.exe", "nuovo");
            String destination = Path.Combine(_folder, "Prog");

            // With the third argument false, CopyTo returns false rather than throwing when the
            // destination folder is missing, and the next assert shows it did not create the
            // folder.
            Assert.False(FilesUtils.CopyTo(source, destination, false, false, false));
            Assert.False(Directory.Exists(destination));

            // The same call with the third argument true creates Prog and copies the file into it
            // under its own name.
            Assert.True(FilesUtils.CopyTo(source, destination, true, false, false));
            Assert.Equal("nuovo", File.ReadAllText(Path.Combine(destination, "News.exe")));
        }

        [Fact]
        public void CopyToOverwritesAnExistingReadOnlyFileOnlyWhenAsked()
        {
            String source = Write("News.exe", "nuovo");
            String existing = Write(Path.Combine("Prog", "News.exe"), "vecchio");
            File.SetAttributes(existing, FileAttributes.ReadOnly);
            String destination = Path.GetDirectoryName(existing);

            // The three-argument form with false leaves the existing read-only file and its
            // content as they were.
            Assert.False(FilesUtils.CopyTo(source, destination, false));
            Assert.Equal("vecchio", File.ReadAllText(existing));

            Assert.True(FilesUtils.CopyTo(source, destination, true));
            Assert.Equal("nuovo", File.ReadAllText(existing));

            // Copying a file onto its own location with overwrite true still returns true and
            // leaves the content intact.
            Assert.True(FilesUtils.CopyTo(existing, destination, true));
            Assert.Equal("nuovo", File.ReadAllText(existing));
        }

        [Fact]
        public void AttributeMaskSetsAndClearsReadOnlyAndRefusesUnknownFlags()
        {
            String source = Write("News.exe", "nuovo");
            String destination = Path.Combine(_folder, "Prog");
            String copy = Path.Combine(destination, "News.exe");

            // The string last argument is an attribute mask applied to the copy, where "+r" sets
            // ReadOnly and "-r" clears it.
            Assert.True(FilesUtils.CopyTo(source, destination, true, false, "+r"));
            Assert.True((File.GetAttributes(copy) & FileAttributes.ReadOnly) != 0);

            Assert.True(FilesUtils.SetAttributes(copy, "-r"));
            Assert.True((File.GetAttributes(copy) & FileAttributes.ReadOnly) == 0);

            // An unrecognised flag throws ArgumentException rather than returning false.
            Assert.Throws<ArgumentException>(() => FilesUtils.SetAttributes(copy, "+x"));
        }
    }
}
