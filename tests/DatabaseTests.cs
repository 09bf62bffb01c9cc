/*
 * These tests check where the scanner database lives and how file records are stored in it.
 * Because the helper picks its database once per process, each location scenario runs
 * DatabaseExample.exe as a separate process in a chosen working folder and reads its standard
 * output. The first output line is the connection string, and further lines hold record rows
 * separated by tabs and the SQL log. The last test calls SqlSugarHelper.GetClient directly with an
 * explicit connection string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using QUANONEX.Scanner.Database;
using Xunit;

public class DatabaseTests
{
    /// <summary>
    /// Makes a fresh temp folder with the given subfolders; the final CreateDirectory covers the
    /// case with no subfolders.
    /// </summary>
    static string NewFolder(params string[] sub)
    {
        string dir = Path.Combine(Path.GetTempPath(), "db-" + Guid.NewGuid().ToString("N"));
        foreach (string s in sub) Directory.CreateDirectory(Path.Combine(dir, s));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // SqlSugarHelper picks its database once per process, so each choice runs the example apart.
    static string[] RunExample(string workingFolder, params string[] files)
    {
        // Each file argument is quoted so that paths with spaces reach the example intact.
        var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DatabaseExample.exe"), string.Join(" ", files.Select(f => "\"" + f + "\"")))
        { WorkingDirectory = workingFolder, UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (var p = Process.Start(info))
        {
            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }
    }

    [Fact]
    public void TheDatabaseIsTheLocalOneThenTheInstalledClientsThenTheWorkingFolders()
    {
        // Only local gets a QUANONEX.db file; bare has just an empty db folder and no client is
        // registered yet, so the working folder wins.
        string client = NewFolder("db"), local = NewFolder("db"), bare = NewFolder("db");
        File.WriteAllBytes(Path.Combine(local, "db", "QUANONEX.db"), new byte[0]);
        Assert.Equal($"Data Source={bare}\\db\\QUANONEX.db;", RunExample(bare)[0]);
        // The DefaultIcon value holds the client executable path followed by ",1"; the expected
        // database folder is that executable's folder.
        using (var key = Registry.ClassesRoot.CreateSubKey("scannerClient\\DefaultIcon"))
            key.SetValue("", Path.Combine(client, "QUANONEXScannerClient.exe") + ",1");
        try
        {
            Assert.Equal($"Data Source={local}\\db\\QUANONEX.db;", RunExample(local)[0]);
            // From an empty working folder, the registered client's folder is used, and the
            // database file is created there.
            string[] output = RunExample(NewFolder("db"), typeof(DatabaseTests).Assembly.Location);
            Assert.Equal($"Data Source={client}\\db\\QUANONEX.db;", output[0]);
            Assert.True(File.Exists(Path.Combine(client, "db", "QUANONEX.db")));
        }
        finally
        {
            // Removes the key even when an assertion fails, so later runs start unregistered.
            Registry.ClassesRoot.DeleteSubKeyTree("scannerClient");
        }
    }

    [Fact]
    public void FileRecordsAreStoredWithIdentitiesAndLoggedWithoutValues()
    {
        string dir = NewFolder("db"), a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.jpg");
        File.WriteAllText(a, "12345");
        File.WriteAllText(b, "1234567");
        string[] output = RunExample(dir, a, b);
        // Rows print as id, name, size and upload flag; sizes 5 and 7 are the byte lengths of the
        // texts written.
        Assert.Contains("1\ta.txt\t5\t0", output.First(l => l.StartsWith("1\t")));
        Assert.Contains("2\tb.jpg\t7\t0", output.First(l => l.StartsWith("2\t")));
        string insert = output.First(l => l.StartsWith("INSERT"));
        Assert.Contains("@fi_name", insert);
        // The log shows the INSERT with named parameters and, on the next line, the parameter
        // names, while no log line without a tab contains the file name.
        Assert.Contains("\"@fi_name\"", output[Array.IndexOf(output, insert) + 1]);
        Assert.DoesNotContain(output, l => !l.Contains("\t") && l.Contains("a.txt"));
    }

    [Fact]
    public void GetClientWithAConnectionStringUsesThatDatabase()
    {
        string file = Path.Combine(NewFolder(), "other.db");
        var db = SqlSugarHelper.GetClient($"Data Source={file};");
        // The table is created from the bundled script before inserting into the new file.
        db.Ado.ExecuteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tb_file_info.sql")));
        var record = new tb_file_info { fi_name = "x.pdf", fi_size = 3, fi_upload_flag = 2, fi_accountId = "0012" };
        // The new identity, 1 in an empty table, is returned and also written back to fi_id.
        Assert.Equal(1, db.Insertable(record).ExecuteReturnIdentity());
        Assert.Equal(1, record.fi_id);
        var row = SqlSugarHelper.GetClient($"Data Source={file};").Queryable<tb_file_info>().ToList().Single();
        Assert.Equal("x.pdf", row.fi_name);
        Assert.Equal(2, row.fi_upload_flag);
        // A second client on the same file reads the row back, with the account id's leading zeros
        // kept.
        Assert.Equal<string>("0012", row.fi_accountId);
    }
}
