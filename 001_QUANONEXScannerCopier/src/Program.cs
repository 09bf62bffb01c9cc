/*
 * Applies an update unpacked into a temporary folder to the installed program. Main makes sure the
 * process runs with administrator rights and relaunches itself elevated if not. work then checks
 * that it runs from the unpack folder and kills the running scanner processes. It copies the
 * unpacked files two folders up over the installation and starts the client from there. Errors go
 * to the log rather than to the screen.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Diagnostics;
using System.Threading;
namespace QUANONEX.Scanner.Copier

{
    class Program
    {
        static void Main(string[] args)
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Only an administrator run goes on to work; otherwise the exe restarts itself with
            // the runas verb, which asks for elevation, and this instance exits once the start
            // call returns.
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
               work();
            }
            else
            {
                // 无管理员权限，请求管理员权限并重新启动当前进程
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = Assembly.GetEntryAssembly().Location;
                // The elevated copy would otherwise start in the system folder and miss the update path.
                psi.WorkingDirectory = Directory.GetCurrentDirectory();
                psi.Verb = "runas";
                psi.CreateNoWindow = true; // 隐藏控制台窗口
                // The runas verb only takes effect when the shell starts the process, so
                // UseShellExecute has to be true here.
                psi.UseShellExecute = true; // 使用Shell执行命令
                psi.WindowStyle = ProcessWindowStyle.Hidden; // 设置窗口样式为隐藏
                Process.Start(psi);
                Environment.Exit(0);
            }

        }
        static void work() {
            try
            {
                
                if (Directory.GetCurrentDirectory().IndexOf("\\tempDownloading\\unZipFolder") > 0)
                {
                    //先关闭进程
                    shutdown_process();
                    // 获取上两级的目录信息
                    DirectoryInfo parent2 = new DirectoryInfo(Directory.GetCurrentDirectory()).Parent.Parent;
                    //检查启动主程序是否存在
                    string startProgramFile = parent2.FullName + "\\QUANONEXScannerClient.exe";

                    DirCopy2.CopyDirectory(Directory.GetCurrentDirectory(), parent2.FullName, OverwriteStrategy.Overwrite);
                    // If the client exe is missing after the copy, this is logged and work returns
                    // without starting anything.
                    if (File.Exists(startProgramFile))
                    {
                        //启动程序

                        Process process = new Process();
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = startProgramFile;
                        startInfo.WorkingDirectory = parent2.FullName;
                        startInfo.CreateNoWindow = true; // 不创建新窗口
                        startInfo.UseShellExecute = false; // 不使用操作系统 shell 启动进程
                        process.StartInfo = startInfo;
                        process.EnableRaisingEvents = false;
                        process.Start();

                        Thread.Sleep(200);
                        Environment.Exit(0);
                    }
                    else
                    {

                        LogManager.WriteLog("未能找到待启动主程序");
                    }
                }
                else
                {
                    LogManager.WriteLog("未能找到升级路径");
                    LogManager.WriteLog(Directory.GetCurrentDirectory());
                }
            }
            catch (System.Exception ex)
            {

                // Any exception from the kill, copy or launch ends the update here, and files
                // already copied stay in place.
                LogManager.WriteLog(ex);
            }
        }
        /// <summary>
        /// Kill does not wait for the process to exit, so files may still be locked briefly. The
        /// copy retries cover that gap. A process that has already exited is passed over.
        /// </summary>
        static void shutdown_process() {
            // Starter processes are killed before client processes; an error for one process is
            // logged and its loop moves on to the next.
            try
            {
                // 获取所有名为HXX.Scanner.Starter的进程的引用
                Process[] starterProcesses = GetProcessesByName("QUANONEX.Scanner.Starter");
                Process[] scannerClientProcesses = GetProcessesByName("QUANONEXScannerClient");

                // 遍历所有进程并向它们发送关闭信号
                foreach (Process process in starterProcesses)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        // 进程已经退出，继续关闭其余进程
                        LogManager.WriteLog(ex);
                    }
                }

                foreach (Process process in scannerClientProcesses)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        // 进程已经退出，继续关闭其余进程
                        LogManager.WriteLog(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                // 如果进程已经退出，应该捕获异常。
            }


		}

        /// <summary>
        /// Under Mono a managed exe runs as mono-sgen, so its processes are also found by the
        /// exe name on their command line.
        /// </summary>
        static Process[] GetProcessesByName(string name)
        {
            // Adds to the processes found by plain name each mono-sgen process whose /proc command
            // line holds the name plus .exe. Where that file can't be read, as on systems without
            // /proc, the process is passed over.
            var processes = new System.Collections.Generic.List<Process>(Process.GetProcessesByName(name));
            foreach (Process process in Process.GetProcessesByName("mono-sgen"))
            {
                try
                {
                    if (File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains(name + ".exe"))
                        processes.Add(process);
                }
                catch (Exception) { }
            }
            return processes.ToArray();
        }
    }

}
