/*
 * Checks the instance jobs of BusinessSQLEXPRInstaller (exists, path, uninstall and install) for
 * the default instance on "PC". Each test builds keys and values in the registry that JobTest
 * redirects, using string table ids and plain sub key names. It runs one job and then checks which
 * keys, values, folders and files remain. JobTest removes the key branches and folders after each
 * test, so no test depends on another.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace autoSQLEXPRInstall.Tests
{
    public class InstanceJobTests : JobTest
    {
        private readonly BusinessSQLEXPRInstaller _installer = new BusinessSQLEXPRInstaller("PC", "", "Biz");

        /// <summary>
        /// Creates a product sub key under the same ClassesRoot branch each time and writes the
        /// product name into it. The tests tell the instance's product apart by sub key name and
        /// product name.
        /// </summary>
        private void MakeProduct(string subKey, string productName)
        {
            Key(Registry.ClassesRoot, -1271581087, -1271581071, subKey).SetValue(StringTable.j(-1271581120), productName);
        }

        [Fact]
        public void ExistsFindsTheProductKeyOfTheInstance()
        {
            MakeProduct("other", "another product");
            // Only the "express" key with an empty product name is expected to count as the
            // instance, and the other product key is expected not to.
            Assert.False(_installer.IsSQLEXPRInstanceExist());
            MakeProduct("express", "");
            Assert.True(_installer.IsSQLEXPRInstanceExist());
        }

        [Fact]
        public void PathIsTheFolderAboveTheMarkerOfTheSetupValue()
        {
            string folder = MakeInstance();
            // MakeInstance writes the folder plus a marker sub folder and "Binn". The expected
            // path is the folder two levels above that value.
            Assert.Equal(folder, _installer.GetCurrentSQLInstallationPath());
        }

        [Fact]
        public void UninstallRemovesKeysValueAndFolderOfTheInstanceOnly()
        {
            string folder = MakeInstance();
            MakeProduct("express", "");
            MakeProduct("other", "another product");
            // A second "express" key, under a different branch from the product key, which
            // uninstall is also expected to remove.
            Key(Registry.ClassesRoot, -1271581087, -1271580712, "express");
            Key(Registry.LocalMachine, -1271581138, -1271581151, -1271580744, -1271580790, -1271580777, "component")
                .SetValue(StringTable.j(-1271580825), "");
            // A startup value that links "express" to the component key created just above.
            RegistryKey startup = Key(Registry.LocalMachine, -1271581138, -1271581151, -1271580689, -1271580811);
            startup.SetValue("express", "component");
            // The key set here and the next one are the only sub keys of their branch, which
            // uninstall is expected to leave empty.
            Key(Registry.LocalMachine, -1271580863, -1271580846, -1271580870, -1271581135);
            Key(Registry.LocalMachine, -1271580863, -1271580846, -1271580870, -1271580898);

            _installer.Uninstall();

            Assert.Null(Key(Registry.ClassesRoot, -1271581087, -1271581071).OpenSubKey("express"));
            // The other product's key must survive, so removal is limited to the instance's own
            // key.
            Assert.NotNull(Key(Registry.ClassesRoot, -1271581087, -1271581071).OpenSubKey("other"));
            Assert.Null(Key(Registry.ClassesRoot, -1271581087, -1271580712).OpenSubKey("express"));
            // This is the setup key that MakeInstance wrote.
            Assert.Null(Key(Registry.LocalMachine, -1271581138, -1271581151).OpenSubKey(StringTable.j(-1271581135)));
            Assert.Null(Key(Registry.LocalMachine, -1271581138, -1271581151, -1271580744, -1271580790, -1271580777).OpenSubKey("component"));
            // The startup key itself stays, but its value for the instance is gone.
            Assert.Empty(startup.GetValueNames());
            Assert.Empty(Key(Registry.LocalMachine, -1271580863, -1271580846, -1271580870).GetSubKeyNames());
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void InstallRunsSetupWithInstanceAndPasswordAfterWritingTheConfiguration()
        {
            Key(Registry.ClassesRoot, -1271581087, -1271581071);
            // With no product key for the instance and no setup files in SourceFolder, install is
            // expected to throw.
            Exception missing = Assert.Throws<Exception>(() => _installer.Install("secret", ""));
            Assert.StartsWith(StringTable.j(-1271581519), missing.Message);

            string setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup");
            // The test setup program is copied under two names taken from the string table, and
            // the second name is the one whose log is read below.
            File.Copy(setup, Path.Combine(SourceFolder, StringTable.j(-1271581531)));
            File.Copy(setup, Path.Combine(SourceFolder, StringTable.j(-1271581218)));
            string installPath = Path.Combine(WorkFolder, "installed");

            Assert.Equal(0, _installer.Install("secret", installPath));
            // Expects the log beside the second copy to hold two fixed strings, then the password,
            // then a third string. This shows the password reaches that program's arguments.
            Assert.Equal(StringTable.j(-1271581266) + StringTable.j(-1271581339) + "secret" + StringTable.j(-1271581372),
                File.ReadAllText(Path.Combine(SourceFolder, StringTable.j(-1271581218) + ".log")).Trim());
            // The configuration file written before setup runs must contain the installation path.
            Assert.Contains(installPath, File.ReadAllText(Path.Combine(SourceFolder, StringTable.j(-1271581600))));

            MakeProduct("express", "");
            Exception exists = Assert.Throws<Exception>(() => _installer.Install("secret", installPath));
            // Once the instance's product key exists, install refuses with a different message.
            Assert.StartsWith(StringTable.j(-1271581445), exists.Message);
        }
    }
}
