/*
 * Checks the database jobs of BusinessSQLEXPRInstaller against the default instance (instance "")
 * on computer "PC". Each test uses the folders and environment that JobTest prepares and removes.
 * The tests attach a data file written into the work folder, then check that the database exists,
 * back it up, and restore it under another name. Failures are reported in two ways: attach and
 * restore return a message string, while backup throws.
 */
using System;
using System.IO;
using Xunit;

namespace autoSQLEXPRInstall.Tests
{
    public class DatabaseJobTests : JobTest
    {
        private readonly BusinessSQLEXPRInstaller _installer = new BusinessSQLEXPRInstaller("PC", "", "Biz");

        /// <summary>
        /// Writes a small data file and attaches it with empty second and third arguments, where an
        /// empty string returned means success. It returns the path so callers can refer to the
        /// file.
        /// </summary>
        private string AttachBiz()
        {
            string dataFile = Path.Combine(WorkFolder, "biz.mdf");
            File.WriteAllText(dataFile, "biz data");
            Assert.Equal("", _installer.AttachDatabase(dataFile, "", ""));
            return dataFile;
        }

        [Fact]
        public void DatabaseExistsIgnoresCaseAndSpaces()
        {
            AttachBiz();
            // Expects the database name to match regardless of case and surrounding spaces, so "
            // bIZ " finds "Biz", while an unrelated name does not match.
            Assert.True(new BusinessSQLEXPRInstaller("PC", "", " bIZ ").IsDatabaseExist());
            Assert.False(new BusinessSQLEXPRInstaller("PC", "", "Other").IsDatabaseExist());
        }

        [Fact]
        public void AttachHoldsTheDatabaseOrReportsAMissingDataFile()
        {
            string missing = Path.Combine(WorkFolder, "missing.mdf");
            // A missing data file is not thrown as an exception. The failure comes back as the
            // path wrapped in two string table entries, and the database is not held afterward.
            Assert.Equal(StringTable.j(-1271582046) + missing + StringTable.j(-1271582050), _installer.AttachDatabase(missing, "", ""));
            Assert.False(_installer.IsDatabaseExist());
            AttachBiz();
            Assert.True(_installer.IsDatabaseExist());

            // A relative data file is found in the working folder, and the server is told where.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // WorkFolder lies directly under the base folder, so its name plus "rel.mdf" is a path
            // relative to the working folder that was just set.
            string relativeFile = Path.Combine(Path.GetFileName(WorkFolder), "rel.mdf");
            File.WriteAllText(relativeFile, "rel data");
            BusinessSQLEXPRInstaller relative = new BusinessSQLEXPRInstaller("PC", "", "Rel");
            Assert.Equal("", relative.AttachDatabase(relativeFile, "", ""));
            Assert.True(relative.IsDatabaseExist());
        }

        [Fact]
        public void BackupWritesIntoTheSourceFolderOrThrowsForAnUnknownDatabase()
        {
            AttachBiz();
            // Expects the backup file name to be placed in SourceFolder rather than in the work
            // folder.
            _installer.BackupDatabase("Biz", "biz.bak", "", "");
            Assert.True(File.Exists(Path.Combine(SourceFolder, "biz.bak")));

            // Only the start of the message is checked, because it goes on to name the database.
            Exception unknown = Assert.Throws<Exception>(() => _installer.BackupDatabase("Other", "other.bak", "", ""));
            Assert.StartsWith(StringTable.j(-1271581981), unknown.Message);
        }

        [Fact]
        public void RestoreMovesTheBackedUpFilesUnderTheInstanceFolder()
        {
            // Registers an installation folder so that restore has a place to put the restored
            // files.
            string instance = MakeInstance();
            AttachBiz();
            _installer.BackupDatabase("Biz", "biz.bak", "", "");
            BusinessSQLEXPRInstaller restored = new BusinessSQLEXPRInstaller("PC", "", "Restored");

            Assert.Equal("", restored.RestoreDatabase("biz.bak", "", ""));
            Assert.True(restored.IsDatabaseExist());
            // The restored files are expected under the instance folder, in a sub folder from the
            // string table, named after the target database and followed by the data and log
            // suffixes. The data file keeps the text that AttachBiz wrote.
            string data = Path.Combine(instance, StringTable.j(-1271582088), "Restored");
            Assert.Equal("biz data", File.ReadAllText(data + StringTable.j(-1271582135)));
            Assert.Equal("", File.ReadAllText(data + StringTable.j(-1271582119)));

            string missing = Path.Combine(SourceFolder, "none.bak");
            // A relative backup name is looked for in SourceFolder, and if it is missing the
            // failure is reported like a missing data file.
            Assert.Equal(StringTable.j(-1271582046) + missing + StringTable.j(-1271582050), restored.RestoreDatabase("none.bak", "", ""));
        }
    }
}
