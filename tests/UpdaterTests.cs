/*
 * Runs an updater executable as a child process under Mono and checks how it copies an unpacked
 * update over an installed client; the directory copy helper it uses is also tested directly. Each
 * test works in its own new temp folder. The updater acts on its working folder. Started from the
 * unpacked-update folder inside an install, it replaces and adds files there and starts the client
 * again. Started anywhere else, it copies nothing and logs the folder to a date-named log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using QUANONEX.Scanner.Copier;
using Xunit;

public class UpdaterTests
{
    /// <summary>
    /// Executables are looked up beside the test assembly, in the application base directory.
    /// </summary>
    static string Bin(string exe) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);

    static string NewFolder()
    {
        // A new GUID for each call keeps the folders of different tests and runs apart.
        string dir = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Waits up to 60 s for the updater to exit and fails the test if it is still running.
    /// </summary>
    static void RunUpdater(string workingFolder)
    {
        // Started from a shell as a user would: Mono's own WorkingDirectory would map the folder name.
        var info = new ProcessStartInfo("/bin/sh", "-c \"cd \\\"$UPD_DIR\\\" && exec mono \\\"$UPD_EXE\\\"\"") { UseShellExecute = false };
        // Folder and executable pass in as environment variables that the shell expands inside
        // quotes, so spaces in them do not split the command.
        info.EnvironmentVariables["UPD_DIR"] = workingFolder;
        info.EnvironmentVariables["UPD_EXE"] = Bin("QUANONEXScannerCopier.exe");
        // `MONO_IOMAP=all` makes Mono map Windows-style paths, including backslashes, onto the
        // file system.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (var p = Process.Start(info)) Assert.True(p.WaitForExit(60000));
    }

    [Fact]
    public void UpdateReplacesTheInstalledClientAndRestartsIt()
    {
        string root = NewFolder(), install = Path.Combine(root, "install");
        string update = Path.Combine(install, "tempDownloading", "unZipFolder");
        Directory.CreateDirectory(Path.Combine(update, "sub"));
        File.Copy(Bin("QUANONEXScannerClient.exe"), Path.Combine(install, "QUANONEXScannerClient.exe"));
        File.Copy(Bin("QUANONEXScannerClient.exe"), Path.Combine(update, "QUANONEXScannerClient.exe"));
        File.WriteAllText(Path.Combine(install, "a.txt"), "old");
        File.WriteAllText(Path.Combine(update, "a.txt"), "new");
        File.WriteAllText(Path.Combine(update, "sub", "s.txt"), "s");
        // The installed client gets the argument 60000 and writes `client-started.txt` once
        // running; the loop polls for it for up to about 10 s.
        var old = Process.Start(new ProcessStartInfo(Path.Combine(install, "QUANONEXScannerClient.exe"), "60000") { WorkingDirectory = install, UseShellExecute = false });
        string started = Path.Combine(install, "client-started.txt");
        for (int i = 0; i < 100 && !File.Exists(started); i++) Thread.Sleep(100);
        // Under Mono the working folder's own name holds the Windows path; MONO_IOMAP maps it.
        string cwd = Path.Combine(root, "install\\tempDownloading\\unZipFolder");
        // This creates a single folder beside `install` whose name contains backslashes, not
        // nested folders.
        Directory.CreateDirectory(cwd);

        RunUpdater(cwd);

        // The old client must exit within 10 s. The unpacked files then overwrite `a.txt` and add
        // the `sub` folder.
        Assert.True(old.WaitForExit(10000));
        Assert.Equal("new", File.ReadAllText(Path.Combine(install, "a.txt")));
        Assert.True(File.Exists(Path.Combine(install, "sub", "s.txt")));
        // The client started again adds a second line, ending in a space and the install path,
        // which the next assertions check after up to about 10 s of polling.
        for (int i = 0; i < 100 && File.ReadAllLines(started).Length < 2; i++) Thread.Sleep(100);
        string[] lines = File.ReadAllLines(started);
        Assert.Equal(2, lines.Length);
        Assert.EndsWith(" " + install, lines[1]);
        // Client processes whose command line mentions this install folder are killed so they do
        // not keep running after the test.
        foreach (var p in Process.GetProcessesByName("mono-sgen").Where(p => File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(install)))
            p.Kill();
    }

    [Fact]
    public void OutsideAnUpdateFolderNothingIsCopiedAndThePathIsLogged()
    {
        string root = NewFolder();
        // The updater's log path resolves under the working folder, so the log directory is
        // created inside a folder named `C:`.
        Directory.CreateDirectory(Path.Combine(root, "C:", "QUANONEX"));
        RunUpdater(root);
        // The log file name is the current date in `yyyy-MM-dd` followed by `-Log.txt`.
        string log = File.ReadAllText(Path.Combine(root, "C:", "QUANONEX", DateTime.Now.ToString("yyyy-MM-dd") + "-Log.txt"));
        Assert.Contains("未能找到升级路径", log);
        Assert.Contains(root, log);
        // Every entry left in the working folder starts with `C:`, so nothing was copied into it.
        Assert.All(Directory.GetFileSystemEntries(root), e => Assert.StartsWith("C:", Path.GetFileName(e)));
    }

    [Fact]
    public void CopyDirectorySkipKeepsExistingFilesAndOverwriteReplacesThem()
    {
        string src = NewFolder(), dst = NewFolder();
        Directory.CreateDirectory(Path.Combine(src, "d"));
        File.WriteAllText(Path.Combine(src, "f.txt"), "new");
        File.WriteAllText(Path.Combine(src, "d", "g.txt"), "g");
        File.WriteAllText(Path.Combine(dst, "f.txt"), "old");

        // `Skip` keeps the existing `f.txt` but still copies the new subfolder, and a later
        // `Overwrite` replaces `f.txt`.
        DirCopy2.CopyDirectory(src, dst, OverwriteStrategy.Skip);
        Assert.Equal("old", File.ReadAllText(Path.Combine(dst, "f.txt")));
        Assert.Equal("g", File.ReadAllText(Path.Combine(dst, "d", "g.txt")));

        DirCopy2.CopyDirectory(src, dst, OverwriteStrategy.Overwrite);
        Assert.Equal("new", File.ReadAllText(Path.Combine(dst, "f.txt")));
    }
}
