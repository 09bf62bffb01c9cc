/*
 * Builds a SQLite connection string once, in the static constructor, and hands out SqlSugar
 * clients bound to it. The database is db\QUANONEX.db under the current directory if that file
 * exists; otherwise the folder of the program registered under scannerClient in the registry is
 * used, with the current directory as the fallback.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Win32;
using SqlSugar;

namespace QUANONEX.Scanner.Database
{
    public class SqlSugarHelper
    {
        /// <summary>
        /// Set only by the static constructor, but public and writable, so later assignments change
        /// what GetClient() connects to.
        /// </summary>
        public static string ConnectionString;
        static SqlSugarHelper()
        {
            ConnectionString = $"Data Source={Environment.CurrentDirectory}\\db\\QUANONEX.db;";
            string dbPath = Environment.CurrentDirectory + "\\db\\QUANONEX.db";
            if (File.Exists(dbPath))
            {
                ConnectionString = $"Data Source={Environment.CurrentDirectory}\\db\\QUANONEX.db;";
            }
            else
            {
                string scannerClientPath = string.Empty;

                // Any failure, such as OpenSubKey returning null for a missing key, is swallowed
                // and leaves scannerClientPath empty.
                try
                {
                    using (RegistryKey DefaultIcon = Registry.ClassesRoot.OpenSubKey("scannerClient\\DefaultIcon"))
                    {
                        // The icon value is an executable path plus an icon index, so
                        // C:\App\client.exe,1 becomes C:\App\client.exe and C:\App is kept.
                        var scannerClientExePath = DefaultIcon.GetValue("").ToString().Replace(",1", "");
                        scannerClientPath = Path.GetDirectoryName(scannerClientExePath);
                    }
                }
                catch (Exception)
                {
                }
                if (!string.IsNullOrEmpty(scannerClientPath))
                {
                    ConnectionString = $"Data Source={scannerClientPath}\\db\\QUANONEX.db;";
                }
                else
                {
                    ConnectionString = $"Data Source={Environment.CurrentDirectory}\\db\\QUANONEX.db;";
                }
            }
        }
        /// <summary>
        /// Each call returns a new client, and IsAutoCloseConnection closes the connection after
        /// each operation.
        /// </summary>
        public static SqlSugarClient GetClient()
        {
            var db = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = ConnectionString,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
            });
            db.Aop.OnLogExecuting = (sql, pars) =>
            {
                // Prints the SQL text and only the parameter names, not their values.
                Console.WriteLine(sql + "\r\n" + db.Utilities.SerializeObject(pars.Select(it => it.ParameterName).ToList()));
                Console.WriteLine();
            };
            return db;
        }

        /// <summary>
        /// Works like GetClient(), but with a connection string from the caller.
        /// </summary>
        public static SqlSugarClient GetClient(string conStr)
        {
            var db = new SqlSugarClient(new ConnectionConfig()
            {
                ConnectionString = conStr,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
            });
            db.Aop.OnLogExecuting = (sql, pars) =>
            {
                Console.WriteLine(sql + "\r\n" + db.Utilities.SerializeObject(pars.Select(it => it.ParameterName).ToList()));
                Console.WriteLine();
            };
            return db;
        }

    }

}
