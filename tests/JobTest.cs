using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace autoSQLEXPRInstall.Tests
{
    /// <summary>
    /// Points Mono's registry and the SQL-DMO stand-in at folders beside the tests, and removes
    /// the keys, the source folder and the work folder after each test.
    /// </summary>
    public abstract class JobTest : IDisposable
    {
        protected readonly string WorkFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "work");
        protected readonly string SourceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.j(-1271580950));

        protected JobTest()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
            Environment.SetEnvironmentVariable("SQLDMO_DATA", Path.Combine(WorkFolder, "sql"));
            Directory.CreateDirectory(WorkFolder);
        }

        /// <summary>Creates the key named by these string table ids and sub key names.</summary>
        protected static RegistryKey Key(RegistryKey hive, params object[] names)
        {
            return hive.CreateSubKey(string.Join("\\", names.Select(name => name is int ? StringTable.j((int)name) : (string)name)));
        }

        /// <summary>The installation folder that the default instance's setup key names.</summary>
        protected string MakeInstance()
        {
            string folder = Path.Combine(WorkFolder, "instance");
            Directory.CreateDirectory(folder);
            Key(Registry.LocalMachine, -1271581138, -1271581151, -1271581135)
                .SetValue(StringTable.j(-1271581153), Path.Combine(folder, StringTable.j(-1271581078), "Binn"));
            return folder;
        }

        public void Dispose()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(StringTable.j(-1271581087), false);
            Registry.LocalMachine.DeleteSubKeyTree(StringTable.j(-1271581138), false);
            Registry.LocalMachine.DeleteSubKeyTree(StringTable.j(-1271580863), false);
            foreach (string folder in new[] { WorkFolder, SourceFolder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
