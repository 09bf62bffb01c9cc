// Stand-in for the scanner client QUANONEXScannerClient.exe, a host program that is not part of
// this repository. It only records that it started, and where, then stays alive for a bounded
// time so that an update can be seen to end it.
using System;
using System.IO;
using System.Threading;

class Program
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "client-started.txt"),
            DateTime.Now.ToString("o") + " " + Environment.CurrentDirectory + Environment.NewLine);
        Thread.Sleep(args.Length > 0 ? int.Parse(args[0]) : 60000);
    }
}
