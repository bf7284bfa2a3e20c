/*
 * Installs, detects and removes a database server instance by running a setup program and editing
 * the registry, and backs up, restores and attaches one database through SQLDMO. The constructor
 * builds the computer-instance string that drives every later step: product-name lookups, registry
 * branches and server connections. Credentials and the install path live in fields that the public
 * methods overwrite from non-empty optional arguments, and these values stay in place for later
 * calls on the same object. Setup files, the generated config file and backup files all sit in one
 * source folder under the application's base directory, which is created when first needed.
 * Uninstall runs its registry steps in a fixed order, because later steps reuse keys found by
 * earlier ones.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace autoSQLEXPRInstall
{
    public class BusinessSQLEXPRInstaller
    {
        /// <summary>
        /// Left empty for a default instance. Several methods split this value on backslash and
        /// take the named-instance branches only when that gives exactly two parts, so a computer
        /// name that itself contains a backslash falls into neither branch.
        /// </summary>
        protected string _ComputerInstanceName = string.Empty;
        public string _ComputerName = string.Empty;
        public string _InstanceName = string.Empty;

        /// <summary>
        /// Relative to the application's base directory; GetSQLEXPRSourceFullPath combines the two,
        /// and an absolute value would replace the base directory entirely.
        /// </summary>
        public string _SQLEXPRSourcePath =@StringTable.j(-1271580950);
        /// <summary>
        /// The default sits under the Program Files folder; Install replaces it when given a
        /// non-empty path, and the property setter can also replace it before Install runs.
        /// </summary>
        public string _SQLEXPRInstallPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Trim()+@StringTable.j(-1271580933);

        /// <summary>
        /// User name and password start from the same table entry. BackupDatabase, RestoreDatabase
        /// and AttachDatabase overwrite them from non-empty optional arguments, and the new values
        /// are kept for every later call.
        /// </summary>
        public string _UserName = @StringTable.j(-1271580986);
        public string _SAPassword = @StringTable.j(-1271580986);
        public string _DatabaseName=@StringTable.j(-1271580961);
        /// <summary>
        /// When the instance name is empty, the computer name is ignored and _InstanceName keeps
        /// its empty default. A null instance name does not equal string.Empty, so it takes the
        /// else branch.
        /// </summary>
        public BusinessSQLEXPRInstaller(string _computerName,string _instanceName,string _databaseName)
        {
            if (_instanceName == string.Empty)
            {
                _ComputerInstanceName = string.Empty;
            }
            else
            {
                _ComputerInstanceName = _computerName + @StringTable.j(-1271581012) + _instanceName;
                _InstanceName = _instanceName;
            }
            // Always replaces the default database name, even when the argument is empty.
            _DatabaseName = _databaseName;
        }

        public string SQLEXPRInstallPath
        {
            set
            {
                _SQLEXPRInstallPath = value;
            }
            get
            {
                return _SQLEXPRInstallPath;
            }
        }

        /// <summary>
        /// The folder is created on demand, so callers test for the specific files inside it rather
        /// than for the folder itself.
        /// </summary>
        protected string GetSQLEXPRSourceFullPath()
        {
            string fullDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _SQLEXPRSourcePath);
            if (Directory.Exists(fullDirectory) == false)
            {
                Directory.CreateDirectory(fullDirectory);
            }
            return fullDirectory;
        }

        /// <summary>
        /// Gives an empty string unless the computer-instance value splits into exactly two parts.
        /// For "PC\INST", strParts[1] is "INST", which is placed between two table entries. A
        /// default instance therefore yields an empty product name.
        /// </summary>
        protected string GetInstalltionProductName()
        {
            string[] strParts = _ComputerInstanceName.Split(new char[] { '\\' });
            if (strParts.Length != 2)
            {
                return string.Empty;
            }
            return @StringTable.j(-1271581020) + strParts[1] + @StringTable.j(-1271581038);
        }

        /// <summary>
        /// Returns the first subkey whose _keyName value matches _keyvalue, ignoring case. Subkeys
        /// without that value throw on ToString and are skipped by the empty catch. The matched key
        /// is opened writable, so the caller needs write access to the parent; the others are closed.
        /// It returns null when nothing matches or the parent has no subkeys.
        /// </summary>
        protected RegistryKey GetRegistryBySubFolderKeyName(RegistryKey _registryKey,string _keyName,string _keyvalue)
        {
            // A key with no subkeys returns null at once, before any subkey is opened.
            string [] subKeyNames=_registryKey.GetSubKeyNames();
            if(subKeyNames.Length<=0)
            {
                return null;
            }
            foreach(string subName in subKeyNames)
            {
                // This call sits outside the try, so an access failure while opening a subkey for
                // writing propagates to the caller. A null from a missing subkey fails inside the
                // try and is skipped.
                RegistryKey subKey = _registryKey.OpenSubKey(subName, true);
                try
                {
                    if (subKey.GetValue(_keyName).ToString().ToLower() == _keyvalue.ToLower())
                    {
                        return subKey;
                    }
                }
                catch
                {
                }
                if (subKey != null)
                {
                    subKey.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first value name whose data, as a lower-cased string, equals the target. It
        /// gives an empty string when none matches. Nothing is caught here; Uninstall wraps the
        /// call in its own try.
        /// </summary>
        protected string GetRegistryValueNameByValue(RegistryKey _registryKey,string _value)
        {
            string[] valuenames = _registryKey.GetValueNames();
            foreach(string valueName in valuenames)
            {
                if (_registryKey.GetValue(valueName).ToString().ToLower() == _value.ToLower())
                {
                    return valueName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// RegistryKey.Name is the full path, but DeleteSubKeyTree needs a name relative to the
        /// parent, so only the last segment is kept. For "A\B\C" this gives "C"; with no backslash,
        /// LastIndexOf gives -1 and the whole name is returned.
        /// </summary>
        protected string GetRegistryShortName(string _name)
        {
            int index = _name.LastIndexOf('\\');
            return _name.Substring(index + 1);
        }

        /// <summary>
        /// Cuts the path three characters past the start of the last occurrence of a table marker,
        /// then returns that folder's parent. If the marker starts at index 10, characters 0 to 12
        /// are kept. When there is no marker, the parent of the whole path is returned.
        /// </summary>
        protected string GetInstallationPath(string _path)
        {
            int index = _path.LastIndexOf(@StringTable.j(-1271581078));
            string newPath = _path;
            if (index >= 0)
            {
                newPath = _path.Substring(0, index + 3);
            }
            return Directory.GetParent(newPath).FullName;
        }

        /// <summary>
        /// Connects with the current user name and password and compares database names after
        /// trimming and lower-casing both sides. It disconnects before returning true and before
        /// returning false.
        /// </summary>
        public bool IsDatabaseExist()
        {
            new SQLDMO.Application();
            SQLDMO.SQLServer sqlServer = new SQLDMO.SQLServer();
            sqlServer.Connect(_ComputerInstanceName, _UserName, _SAPassword);
            foreach (SQLDMO.Database dbTemp in sqlServer.Databases)
            {
                if (dbTemp.Name!=null
                    && dbTemp.Name.Trim().ToLower()==_DatabaseName.Trim().ToLower())
                {
                    sqlServer.DisConnect();
                    return true;
                }
            }
            sqlServer.DisConnect();
            return false;
        }

        /// <summary>
        /// Looks under a class-root key for a subkey whose named value equals the product name. The
        /// matched key is returned by the helper and only tested for null here.
        /// </summary>
        public bool IsSQLEXPRInstanceExist()
        {
            string productName = GetInstalltionProductName();
            RegistryKey rkHKCR = Registry.ClassesRoot.OpenSubKey(@StringTable.j(-1271581087)).OpenSubKey(@StringTable.j(-1271581071));

            RegistryKey reKey = GetRegistryBySubFolderKeyName(rkHKCR, @StringTable.j(-1271581120), productName);
            if (reKey != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads an installation path from the machine registry and returns it without catching
        /// anything, so a missing key or value reaches the caller as an exception. RestoreDatabase
        /// turns that exception into its returned message.
        /// </summary>
        public string GetCurrentSQLInstallationPath()
        {
            string productName = GetInstalltionProductName();
            string[] strParts=null;
            if (_ComputerInstanceName != string.Empty)
            {
                strParts = _ComputerInstanceName.Split(new char[] { '\\' });
            }
            string path = string.Empty;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@StringTable.j(-1271581138)).OpenSubKey(@StringTable.j(-1271581151), true);
            

            RegistryKey reKey = null;
            // Default instance: a fixed subkey is opened directly and one of its values is read.
            if (_ComputerInstanceName == string.Empty)
            {
                reKey = rk.OpenSubKey(@StringTable.j(-1271581135), true);
                
                path = GetInstallationPath(reKey.GetValue(@StringTable.j(-1271581153)).ToString());
            }
            else if (strParts.Length == 2)
            {
                rk = rk.OpenSubKey(@StringTable.j(-1271580689), true);
                reKey = rk.OpenSubKey(strParts[1], true);
                RegistryKey reKey2 = reKey.OpenSubKey(@StringTable.j(-1271580686), true);
                path = GetInstallationPath(reKey2.GetValue(@StringTable.j(-1271580730)).ToString());
            }
            return path;
        }

        /// <summary>
        /// Runs independent try blocks that each delete one registry tree or value, so a failure in
        /// one step does not stop the later ones. Order matters: the first block finds reKey for
        /// the second, the third sets the folder path used at the end, and the fourth finds cRKey
        /// for the fifth.
        /// </summary>
        public void Uninstall()
        {
            string productName = GetInstalltionProductName();
            string[] strParts = null;
            if (this._ComputerInstanceName != string.Empty)
            {
                strParts =this._ComputerInstanceName.Split(new char[] { '\\' });
            }
            string path = string.Empty;
            RegistryKey reKey = null;
            try
            {
                RegistryKey rkHKCR = Registry.ClassesRoot.OpenSubKey(@StringTable.j(-1271581087)).OpenSubKey(@StringTable.j(-1271581071),true);
                // The matched key's last name segment is deleted from the same parent it was found
                // under.
                reKey = GetRegistryBySubFolderKeyName(rkHKCR, @StringTable.j(-1271581120), productName);
                if (reKey != null)
                {
                    rkHKCR.DeleteSubKeyTree(GetRegistryShortName(reKey.Name));
                }
            }
            catch
            {
            }
            try
            {
                RegistryKey rkHKCR = Registry.ClassesRoot.OpenSubKey(@StringTable.j(-1271581087)).OpenSubKey(@StringTable.j(-1271580712),true);
                // Reuses the key found in the first block and deletes a subkey of the same short
                // name under a different parent. If the first block found nothing, reKey is null,
                // and this step ends in the empty catch.
                rkHKCR.DeleteSubKeyTree(GetRegistryShortName(reKey.Name));
            }
            catch
            {
            }
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@StringTable.j(-1271581138)).OpenSubKey(@StringTable.j(-1271581151), true);


                // Reset so that the deletion below only uses a key found in this block, never the
                // class-root key left over from the first block.
                reKey = null;
                if (_ComputerInstanceName == string.Empty)
                {
                    reKey = rk.OpenSubKey(@StringTable.j(-1271581135), true);
                    path = GetInstallationPath(reKey.GetValue(@StringTable.j(-1271581153)).ToString());
                }
                else if (strParts.Length == 2)
                {
                    rk = rk.OpenSubKey(@StringTable.j(-1271580689), true);
                    reKey = rk.OpenSubKey(strParts[1], true);
                    RegistryKey reKey2 = reKey.OpenSubKey(@StringTable.j(-1271580686), true);
                    path = GetInstallationPath(reKey2.GetValue(@StringTable.j(-1271580758)).ToString());
                }
                // In the named branch rk was moved one level down, so the instance key is deleted
                // from that lower parent. The path value was already read above, before its key is
                // removed.
                rk.DeleteSubKeyTree(GetRegistryShortName(reKey.Name));
            }
            catch
            {
            }
            RegistryKey cRKey = null;
            try
            {
                RegistryKey sqlserverKey = Registry.LocalMachine.OpenSubKey(@StringTable.j(-1271581138))
                    .OpenSubKey(@StringTable.j(-1271581151))
                    .OpenSubKey(@StringTable.j(-1271580744))
                    .OpenSubKey(@StringTable.j(-1271580790))
                    .OpenSubKey(@StringTable.j(-1271580777),true);
                // If no subkey matches the product name, cRKey stays null, the Name access throws,
                // and this step and the next both end in their catches.
                cRKey = GetRegistryBySubFolderKeyName(sqlserverKey, @StringTable.j(-1271580825), productName);
                sqlserverKey.DeleteSubKeyTree(GetRegistryShortName(cRKey.Name));
            }
            catch
            {
            }
            try
            {
                RegistryKey startupReKey = Registry.LocalMachine.OpenSubKey(@StringTable.j(-1271581138))
                    .OpenSubKey(@StringTable.j(-1271581151))
                    .OpenSubKey(@StringTable.j(-1271580689))
                    .OpenSubKey(@StringTable.j(-1271580811),true);
                // Removes the value whose data equals the short name of the key deleted in the
                // previous block, so this step depends on cRKey from that block.
                string tempValueName = GetRegistryValueNameByValue(startupReKey,GetRegistryShortName(cRKey.Name));
                if (tempValueName != string.Empty)
                {
                    startupReKey.DeleteValue(tempValueName);
                }
            }
            catch
            {
            }
            try
            {
                RegistryKey instReKey = Registry.LocalMachine.OpenSubKey(@StringTable.j(-1271580863))
                    .OpenSubKey(@StringTable.j(-1271580846))
                    .OpenSubKey(@StringTable.j(-1271580870),true);
                RegistryKey reKey3 = null;
                // The default instance uses a fixed subkey name; a named instance uses a table
                // prefix followed by the instance part.
                if (_ComputerInstanceName == string.Empty)
                {
                    reKey3 = instReKey.OpenSubKey(@StringTable.j(-1271581135), true);
                }
                else if (strParts.Length == 2)
                {
                    reKey3 = instReKey.OpenSubKey(@StringTable.j(-1271580915) + strParts[1], true);
                }
                instReKey.DeleteSubKeyTree(GetRegistryShortName(reKey3.Name));
            }
            catch
            {
            }
            try
            {
                RegistryKey instReKey = Registry.LocalMachine.OpenSubKey(@StringTable.j(-1271580863))
                    .OpenSubKey(@StringTable.j(-1271580846))
                    .OpenSubKey(@StringTable.j(-1271580870), true);

                // Same choice as the block above, but with a different fixed name and a different
                // prefix under the same parent.
                RegistryKey reKey4 = null;
                if (_ComputerInstanceName == string.Empty)
                {
                    reKey4 = instReKey.OpenSubKey(@StringTable.j(-1271580898), true);
                }
                else if (strParts.Length == 2)
                {
                    reKey4 = instReKey.OpenSubKey(@StringTable.j(-1271581461) + strParts[1], true);
                }
                instReKey.DeleteSubKeyTree(GetRegistryShortName(reKey4.Name));
            }
            catch
            {
            }
            // This step is outside any try. If path is still empty because the block that reads
            // the installation folder failed, Directory.Delete throws ArgumentException after all
            // the registry cleanup has already run.
            Directory.Delete(path, true);
            
        }

        /// <summary>
        /// Throws if the instance is already registered, applies the optional password and install
        /// path, and requires the setup program to be in the source folder. It then rewrites the
        /// config file, runs setup and returns setup's exit code. A null argument is not
        /// string.Empty, so it would replace the stored value.
        /// </summary>
        public int Install(string _optionalSAPassword, string _optionalInstallPath)
        {
            if (IsSQLEXPRInstanceExist() == true)
            {
                throw new System.Exception(@StringTable.j(-1271581445) + _InstanceName + @StringTable.j(-1271581479));
            }

            if (_optionalSAPassword != string.Empty)
            {
                _SAPassword = _optionalSAPassword;
            }
            if(_optionalInstallPath!=string.Empty)
            {
                _SQLEXPRInstallPath = _optionalInstallPath;
            }
            string fullPath = GetSQLEXPRSourceFullPath();
            if (File.Exists(Path.Combine(fullPath, @StringTable.j(-1271581531))) == false)
            {
                throw new Exception(@StringTable.j(-1271581519) + Path.Combine(fullPath, @StringTable.j(-1271581531)));
            }

            string configFileName = Path.Combine(fullPath, @StringTable.j(-1271581600)); 
            // Both paths are built from the install path as it stands after the optional override,
            // so the override must be applied first.
            string ENUINSTALLPATH = @StringTable.j(-1271581584)+this._SQLEXPRInstallPath+@StringTable.j(-1271581624);
            string INSTALLPASSWORDPATH = @StringTable.j(-1271581584) + this._SQLEXPRInstallPath + @StringTable.j(-1271581603);
            // The old config file is deleted first, so the file holds only the single line written
            // below.
            if (File.Exists(configFileName))
            {
                File.Delete(configFileName);
            }
            FileStream file = new FileStream(configFileName, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(file);

            // The two paths are joined with a table separator and written as one line.
            sw.WriteLine(@StringTable.j(-1271581650) + ENUINSTALLPATH + @StringTable.j(-1271581234) + INSTALLPASSWORDPATH);
            sw.Close();
            file.Close();

            ProcessStartInfo startInfo = new ProcessStartInfo();
            // Setup runs from the source folder. Its arguments include the instance name and the
            // current SA password.
            startInfo.FileName = Path.Combine(fullPath, @StringTable.j(-1271581218));
            startInfo.Arguments = @StringTable.j(-1271581266) + _InstanceName + @StringTable.j(-1271581339)+_SAPassword+@StringTable.j(-1271581372);
            Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            // Blocks with no timeout until setup exits, then returns its exit code. Install does
            // not interpret that code.
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// Writes a full backup of _dbname to a file in the source folder and deletes any earlier
        /// file with the same name. Failures are re-thrown as a new exception that carries only the
        /// original message. The server is disconnected in finally once a server object exists.
        /// </summary>
        public void BackupDatabase(string _dbname, string _backupName, string _optionalSAUsername, string _optionalSAPassword)
        {
            SQLDMO._SQLServer sqlServer = null;
            try
            {
                if (_optionalSAUsername != string.Empty)
                {
                    _UserName = _optionalSAUsername;
                }
                if (_optionalSAPassword != string.Empty)
                {
                    _SAPassword = _optionalSAPassword;
                }
                string fullPath = GetSQLEXPRSourceFullPath();
                string fullFileName = Path.Combine(fullPath, _backupName);

                if (File.Exists(fullFileName) == true)
                {
                    File.Delete(fullFileName);
                }
                SQLDMO.Backup backupTemp = new SQLDMO.Backup();
                sqlServer = new SQLDMO.SQLServer();
                sqlServer.Connect(_ComputerInstanceName, _UserName, _SAPassword);
                backupTemp.Action = SQLDMO.SQLDMO_BACKUP_TYPE.SQLDMOBackup_Database;
                backupTemp.Database = _dbname;
                // SQLDMO takes the file list as a single delimited string, so the full path is
                // wrapped in table delimiters.
                backupTemp.Files = @StringTable.j(-1271581431) + fullFileName + @StringTable.j(-1271581439);
                backupTemp.BackupSetName = _dbname;
                backupTemp.BackupSetDescription = @StringTable.j(-1271581415);
                // Initialize makes the backup overwrite the media, so the file holds one backup
                // set, which matches FileNumber 1 in RestoreDatabase.
                backupTemp.Initialize = true;
                backupTemp.SQLBackup(sqlServer);
            }
            catch(Exception exTemp)
            {
                throw new Exception(@StringTable.j(-1271581981) + exTemp.Message);
            }
            finally
            {
                if (sqlServer != null)
                {
                    sqlServer.DisConnect();
                }
            }
        }

        
        /// <summary>
        /// Restores from a backup file in the source folder into _DatabaseName, moving its data and
        /// log files into a folder under the current installation path. It returns an empty string
        /// on success and a message otherwise; a missing file is reported, not thrown.
        /// </summary>
        public string RestoreDatabase(string _optionalMDFFileName, string _optionalSAUsername, string _optionalSAPassword)
        {
            SQLDMO.SQLServer sqlServer = null;
            try
            {
                if (_optionalSAUsername != string.Empty)
                {
                    _UserName = _optionalSAUsername;
                }
                if (_optionalSAPassword != string.Empty)
                {
                    _SAPassword = _optionalSAPassword;
                }
                string fullPath = GetSQLEXPRSourceFullPath();
                // If no file name is passed, a default name from the table is used.
                string fullFileName = Path.Combine(fullPath, @StringTable.j(-1271581985));
                if (_optionalMDFFileName != string.Empty)
                {
                    fullFileName = Path.Combine(fullPath, _optionalMDFFileName);
                }
                if (File.Exists(fullFileName) == false)
                {
                    return @StringTable.j(-1271582046) + fullFileName + @StringTable.j(-1271582050);
                }

                sqlServer = new SQLDMO.SQLServer();
                sqlServer.Connect( _ComputerInstanceName, _UserName, _SAPassword);
                SQLDMO.Registry2 sqlRegistry = (SQLDMO.Registry2)sqlServer.Registry;
                string directory = Path.GetDirectoryName(fullFileName);
                // The Files property below names only the bare file name, so the server's backup
                // directory is first set to that file's folder.
                sqlRegistry.BackupDirectory = directory;

                // The installation path comes from the registry. If that read fails, the exception
                // is caught below and returned as a message.
                string currentSQLEXPRPath = GetCurrentSQLInstallationPath();
                currentSQLEXPRPath=Path.Combine(currentSQLEXPRPath, @StringTable.j(-1271582088));
                if(System.IO.Directory.Exists(currentSQLEXPRPath)==false)
                {
                   System.IO.Directory.CreateDirectory(currentSQLEXPRPath);
                }
                string newMDFFileFullPath=Path.Combine(currentSQLEXPRPath,this._DatabaseName+@StringTable.j(-1271582135));
                // The log path is made from the data path by replacing the data suffix with the
                // log suffix, so both files share the same folder and base name.
                string newLDFFileFullPath=newMDFFileFullPath.Replace(@StringTable.j(-1271582135),@StringTable.j(-1271582119));

                SQLDMO.Restore restoreDB = new SQLDMO.Restore();
                restoreDB.Action = SQLDMO.SQLDMO_RESTORE_TYPE.SQLDMORestore_Database;
                restoreDB.Database = this._DatabaseName;
                restoreDB.Files = @StringTable.j(-1271581431) + Path.GetFileName(fullFileName) + @StringTable.j(-1271581439);                
                // Row 1 of the file list is taken as the data file and row 2 as the log file.
                // Column 1 holds the logical name and column 2 the original physical name; any
                // further rows are ignored.
                SQLDMO.QueryResults query = restoreDB.ReadFileList(sqlServer);
                string MdfLogicalFileName=query.GetColumnString(1, 1);
                string MdfOriginFileName=query.GetColumnString(1, 2);
                string LdfLogicalFileName=query.GetColumnString(2, 1);
                string LdfOriginFileName=query.GetColumnString(2, 2);
                // Each relocation entry is a delimited group of four fields: logical name,
                // original file, logical name again and the new path. The two groups are joined by
                // another table separator.
                string mdfrelocated = @StringTable.j(-1271581431)+ MdfLogicalFileName 
                        + @StringTable.j(-1271582168)+ MdfOriginFileName 
                        + @StringTable.j(-1271582168)+ MdfLogicalFileName
                        + @StringTable.j(-1271582168)+ newMDFFileFullPath + @StringTable.j(-1271581439);
                string relocated = mdfrelocated
                        + @StringTable.j(-1271582146) + LdfLogicalFileName 
                        + @StringTable.j(-1271582168)+ LdfOriginFileName 
                        + @StringTable.j(-1271582168)+ LdfLogicalFileName 
                        + @StringTable.j(-1271582168) + newLDFFileFullPath + @StringTable.j(-1271581439);
                restoreDB.RelocateFiles = relocated;
                restoreDB.FileNumber = 1;
                // An existing database with the same name is overwritten.
                restoreDB.ReplaceDatabase = true;
                restoreDB.SQLRestore(sqlServer);
            }
            catch (Exception exTemp)
            {
                // Errors come back as a prefixed message rather than being thrown, unlike
                // BackupDatabase.
                return @StringTable.j(-1271582153) + exTemp.Message;
            }
            finally
            {
                if (sqlServer != null)
                {
                    sqlServer.DisConnect();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike restore, fullPath is empty here, so the MDF file is resolved against the process
        /// working directory and not the source folder, and the server is given its full path.
        /// Connection failures are returned as messages, not thrown.
        /// </summary>
        public string AttachDatabase(string _optionalMDFFileName, string _optionalSAUsername, string _optionalSAPassword)
        {
            if (_optionalSAUsername != string.Empty)
            {
                this._UserName = _optionalSAUsername;
            }
            if (_optionalSAPassword != string.Empty)
            {
                this._SAPassword = _optionalSAPassword;
            }
            string fullPath = string.Empty;
            string fullFileName = Path.Combine(fullPath, @StringTable.j(-1271581985));
            if (_optionalMDFFileName != string.Empty)
            {
                fullFileName = Path.Combine(fullPath, _optionalMDFFileName);
            }
            if (File.Exists(fullFileName) == false)
            {
                return @StringTable.j(-1271582046) + fullFileName + @StringTable.j(-1271582050);
            }
            // The server needs a full path, so the relative name is expanded against the working
            // directory and then wrapped in the same delimiters used for backup files.
            fullFileName = @StringTable.j(-1271581431) + Path.GetFullPath(fullFileName) + @StringTable.j(-1271581439);

            new SQLDMO.Application();
            SQLDMO.SQLServer sqlServer = new SQLDMO.SQLServer();
            try
            {
                sqlServer.Connect(_ComputerInstanceName, _UserName, _SAPassword);
                sqlServer.AttachDB(_DatabaseName, fullFileName);
            }
            catch(Exception exTemp)
            {
                return @StringTable.j(-1271582153) + exTemp.Message;
            }
            finally
            {
                // Runs even when Connect failed, because the server object always exists here.
                sqlServer.DisConnect();
            }
            return string.Empty;
        }
    }
}
