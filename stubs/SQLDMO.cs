// Stand-in for SQL-DMO and the SQL Server it manages: a small file-based server with only the
// members that the program calls. Servers live in the folder named by the environment variable
// SQLDMO_DATA (default: SQLDMO under the system temp folder, made when first used). The default
// instance (server name "") is that folder, a named server a subfolder of its name. Each server
// keeps its databases in the file "catalog", a line per database file: name, logical name and
// physical path, tab-separated. Like a server process, it takes a relative path as relative to
// its own folder, not to the program's working folder. Logins and passwords are not checked:
// SQL Server's sign-in is not rebuilt. File lists are split on the marks the program writes them
// with, read from its own string table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SQLDMO
{
    public enum SQLDMO_BACKUP_TYPE { SQLDMOBackup_Database }

    public enum SQLDMO_RESTORE_TYPE { SQLDMORestore_Database }

    public class Application
    {
    }

    public interface _SQLServer
    {
        void Connect(string serverName, string login, string password);
        void DisConnect();
    }

    public class Database
    {
        public string Name { get; set; }
    }

    public class Registry2
    {
        public string BackupDirectory { get; set; }
    }

    public class QueryResults
    {
        private readonly List<string[]> _rows;

        internal QueryResults(List<string[]> rows)
        {
            _rows = rows;
        }

        public string GetColumnString(int row, int column)
        {
            return _rows[row - 1][column - 1];
        }
    }

    public class SQLServer : _SQLServer
    {
        private string _folder;
        private readonly Registry2 _registry = new Registry2();

        public Registry2 Registry
        {
            get { return _registry; }
        }

        public void Connect(string serverName, string login, string password)
        {
            string data = Environment.GetEnvironmentVariable("SQLDMO_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Path.GetTempPath(), "SQLDMO");
            }
            Directory.CreateDirectory(data);
            string folder = serverName == string.Empty ? data : Path.Combine(data, serverName);
            if (Directory.Exists(folder) == false)
            {
                throw new Exception("SQL Server does not exist: " + serverName);
            }
            _folder = folder;
            if (_registry.BackupDirectory == null)
            {
                _registry.BackupDirectory = folder;
            }
        }

        public void DisConnect()
        {
            _folder = null;
        }

        public IEnumerable<Database> Databases
        {
            get
            {
                return ReadCatalog().Select(row => row[0]).Distinct(StringComparer.OrdinalIgnoreCase)
                    .Select(name => new Database { Name = name }).ToList();
            }
        }

        public void AttachDB(string name, string files)
        {
            if (FilesOf(name).Count > 0)
            {
                throw new Exception("Database '" + name + "' already exists.");
            }
            List<string> paths = FileList.Split(files).Select(path => Path.Combine(_folder, path)).ToList();
            if (File.Exists(paths[0]) == false)
            {
                throw new Exception("Data file not found: " + paths[0]);
            }
            if (paths.Count < 2)
            {
                paths.Add(Path.ChangeExtension(paths[0], ".ldf"));
                File.WriteAllBytes(paths[1], new byte[0]);
            }
            Hold(name, new List<string[]> {
                new[] { name, Path.GetFullPath(paths[0]) },
                new[] { name + "_log", Path.GetFullPath(paths[1]) } });
        }

        /// <summary>The logical name and physical path of each file of the database.</summary>
        internal List<string[]> FilesOf(string name)
        {
            return ReadCatalog().Where(row => string.Equals(row[0], name, StringComparison.OrdinalIgnoreCase))
                .Select(row => new[] { row[1], row[2] }).ToList();
        }

        /// <summary>Holds the database with these files, replacing what it held under that name.</summary>
        internal void Hold(string name, List<string[]> files)
        {
            List<string> lines = ReadCatalog().Where(row => string.Equals(row[0], name, StringComparison.OrdinalIgnoreCase) == false)
                .Select(row => string.Join("\t", row)).ToList();
            lines.AddRange(files.Select(file => name + "\t" + file[0] + "\t" + file[1]));
            File.WriteAllLines(CatalogFile, lines);
        }

        internal string BackupFile(string files)
        {
            return Path.Combine(_registry.BackupDirectory, FileList.Split(files)[0]);
        }

        private string CatalogFile
        {
            get { return Path.Combine(_folder, "catalog"); }
        }

        private List<string[]> ReadCatalog()
        {
            if (File.Exists(CatalogFile) == false)
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(CatalogFile).Select(line => line.Split('\t')).ToList();
        }
    }

    public class Backup
    {
        public SQLDMO_BACKUP_TYPE Action { get; set; }
        public string Database { get; set; }
        public string Files { get; set; }
        public string BackupSetName { get; set; }
        public string BackupSetDescription { get; set; }
        public bool Initialize { get; set; }

        /// <summary>
        /// Writes the database's file list and the contents of its files into the backup file,
        /// replacing it.
        /// </summary>
        public void SQLBackup(_SQLServer server)
        {
            SQLServer sqlServer = (SQLServer)server;
            List<string[]> files = sqlServer.FilesOf(Database);
            if (files.Count == 0)
            {
                throw new Exception("Database '" + Database + "' does not exist.");
            }
            using (BinaryWriter writer = new BinaryWriter(File.Create(sqlServer.BackupFile(Files))))
            {
                writer.Write(files.Count);
                foreach (string[] file in files)
                {
                    byte[] contents = File.ReadAllBytes(file[1]);
                    writer.Write(file[0]);
                    writer.Write(file[1]);
                    writer.Write(contents.Length);
                    writer.Write(contents);
                }
            }
        }
    }

    public class Restore
    {
        public SQLDMO_RESTORE_TYPE Action { get; set; }
        public string Database { get; set; }
        public string Files { get; set; }
        public string RelocateFiles { get; set; }
        public int FileNumber { get; set; }
        public bool ReplaceDatabase { get; set; }

        /// <summary>Rows of logical name and physical path, one a file of the backup.</summary>
        public QueryResults ReadFileList(SQLServer server)
        {
            return new QueryResults(ReadBackup(server).Select(file => new[] { file.Item1, file.Item2 }).ToList());
        }

        /// <summary>
        /// Writes each backed-up file to the path that RelocateFiles gives its logical name and
        /// holds the database under Database with those paths.
        /// </summary>
        public void SQLRestore(SQLServer server)
        {
            List<Tuple<string, string, byte[]>> backup = ReadBackup(server);
            if (ReplaceDatabase == false && server.FilesOf(Database).Count > 0)
            {
                throw new Exception("Database '" + Database + "' already exists.");
            }
            Dictionary<string, string> relocated = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> pairs = RelocateFiles == null ? new List<string>() : FileList.Split(RelocateFiles);
            for (int i = 0; i + 1 < pairs.Count; i += 2)
            {
                relocated[pairs[i]] = pairs[i + 1];
            }
            List<string[]> files = new List<string[]>();
            foreach (Tuple<string, string, byte[]> file in backup)
            {
                string path;
                if (relocated.TryGetValue(file.Item1, out path) == false)
                {
                    path = file.Item2;
                }
                File.WriteAllBytes(path, file.Item3);
                files.Add(new[] { file.Item1, path });
            }
            server.Hold(Database, files);
        }

        /// <summary>Logical name, physical path and contents of each file of the backup.</summary>
        private List<Tuple<string, string, byte[]>> ReadBackup(SQLServer server)
        {
            List<Tuple<string, string, byte[]>> files = new List<Tuple<string, string, byte[]>>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(server.BackupFile(Files))))
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    string logical = reader.ReadString();
                    string physical = reader.ReadString();
                    files.Add(Tuple.Create(logical, physical, reader.ReadBytes(reader.ReadInt32())));
                }
            }
            return files;
        }
    }

    /// <summary>
    /// Splits a file list that the program writes as an opening mark, items joined by a separator
    /// (or a closing mark and a second opening one) and a closing mark.
    /// </summary>
    internal static class FileList
    {
        public static List<string> Split(string list)
        {
            string open = StringTable.j(-1271581431);
            string close = StringTable.j(-1271581439);
            string separator = StringTable.j(-1271582168);
            if (list.StartsWith(open))
            {
                list = list.Substring(open.Length);
            }
            if (list.EndsWith(close))
            {
                list = list.Substring(0, list.Length - close.Length);
            }
            list = list.Replace(close + StringTable.j(-1271582146), separator);
            return list.Split(new[] { separator }, StringSplitOptions.None).ToList();
        }
    }
}
