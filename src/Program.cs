/*
 * Runs one job named by the first argument. The next three arguments are the computer, instance
 * and database, which go to a single BusinessSQLEXPRInstaller. Up to four further arguments become
 * the job arguments. Jobs that return a value print it to standard output. The exit code is 0 on
 * success, 1 when a job throws, and 2 for a usage error.
 */
using System;

namespace autoSQLEXPRInstall
{
    /// <summary>
    /// Runs one job of BusinessSQLEXPRInstaller:
    /// job computer instance database [job arguments].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than four arguments means there is no database name to pass, so the program
            // prints usage and exits with 2.
            if (args.Length < 4)
            {
                return Usage();
            }
            string[] jobArgs = new string[4];
            for (int i = 0; i < jobArgs.Length; i++)
            {
                // Pads the job arguments to exactly four, using empty strings for any that are
                // missing, and drops anything past the eighth argument. For example, "backup PC
                // SQL Biz Biz biz.bak" gives {"Biz", "biz.bak", "", ""}.
                jobArgs[i] = i + 4 < args.Length ? args[i + 4] : string.Empty;
            }
            // The installer is built before the try, so only exceptions thrown by the job calls
            // below become exit code 1.
            BusinessSQLEXPRInstaller installer = new BusinessSQLEXPRInstaller(args[1], args[2], args[3]);
            try
            {
                switch (args[0])
                {
                    case "install":
                        Console.WriteLine(installer.Install(jobArgs[0], jobArgs[1]));
                        break;
                    case "uninstall":
                        installer.Uninstall();
                        break;
                    case "exists":
                        Console.WriteLine(installer.IsSQLEXPRInstanceExist());
                        break;
                    case "path":
                        Console.WriteLine(installer.GetCurrentSQLInstallationPath());
                        break;
                    case "dbexists":
                        Console.WriteLine(installer.IsDatabaseExist());
                        break;
                    case "backup":
                        installer.BackupDatabase(jobArgs[0], jobArgs[1], jobArgs[2], jobArgs[3]);
                        break;
                    case "restore":
                        Console.WriteLine(installer.RestoreDatabase(jobArgs[0], jobArgs[1], jobArgs[2]));
                        break;
                    case "attach":
                        Console.WriteLine(installer.AttachDatabase(jobArgs[0], jobArgs[1], jobArgs[2]));
                        break;
                    default:
                        // An unknown job name runs nothing and exits with 2, as a short argument
                        // list does.
                        return Usage();
                }
            }
            catch (Exception exTemp)
            {
                // Only the exception's message is written, to standard error.
                Console.Error.WriteLine(exTemp.Message);
                return 1;
            }
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: autoSQLEXPRInstall.exe install|uninstall|exists|path|dbexists|backup|restore|attach"
                + " <computer> <instance> <database> [job arguments]");
            return 2;
        }
    }
}
