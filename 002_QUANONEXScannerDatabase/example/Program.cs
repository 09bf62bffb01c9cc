/*
 * Prints the connection string, runs tb_file_info.sql from the program's directory through the
 * client, inserts a row for each argument with its upload flag at 0, and lists every row,
 * tab-separated.
 */
using System;
using System.IO;
using QUANONEX.Scanner.Database;

// Stores one tb_file_info per file given on the command line, then prints every row.
class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine(SqlSugarHelper.ConnectionString);
        var db = SqlSugarHelper.GetClient();
        db.Ado.ExecuteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tb_file_info.sql")));
        foreach (string path in args)
        {
            var file = new FileInfo(path);
            // Length throws for a path that names no existing file, which ends the run before the
            // listing.
            var record = new tb_file_info { fi_name = file.Name, fi_full_name = file.FullName, fi_ext = file.Extension, fi_size = file.Length, fi_upload_flag = 0, fi_createTime = file.CreationTime };
            db.Insertable(record).ExecuteReturnIdentity();
        }
        foreach (var row in db.Queryable<tb_file_info>().ToList())
            Console.WriteLine($"{row.fi_id}\t{row.fi_name}\t{row.fi_size}\t{row.fi_upload_flag}\t{row.fi_createTime:yyyy-MM-dd HH:mm:ss}\t{row.fi_full_name}");
    }
}
