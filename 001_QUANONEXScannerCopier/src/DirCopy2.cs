/*
 * Recursively copies a directory tree, with the caller choosing how an existing target file is
 * handled: skip it, overwrite it, or ask on the console. Overwrites go through RetryCopy, which
 * waits and retries while the target stays locked. New files are copied once, and any error from
 * that copy propagates to the caller.
 */
using System;
using System.IO;
using System.Threading;

namespace QUANONEX.Scanner.Copier
{
enum OverwriteStrategy
{
    Skip,
    Overwrite,
    Prompt
}

internal class DirCopy2
{
  /// <summary>
  /// Works depth-first: all files of sourceDir are copied first, then each subfolder is copied by a
  /// recursive call into the folder of the same name under targetDir.
  /// </summary>
  public static void CopyDirectory(string sourceDir, string targetDir, OverwriteStrategy strategy)
{
    Directory.CreateDirectory(targetDir);
    
    // 拷贝文件
    foreach (string file in Directory.GetFiles(sourceDir))
    {
        string targetFile = Path.Combine(targetDir, Path.GetFileName(file));
        if (File.Exists(targetFile))
        {
            bool overwriteFile = false;
            
            switch (strategy)
            {
                case OverwriteStrategy.Skip:
                    continue;
                case OverwriteStrategy.Overwrite:
                    overwriteFile = true;
                    break;
                case OverwriteStrategy.Prompt:
                    // 此处为C#控制台应用程序示例，您也可以根据您的应用程序类型选择合适的交互方式
                    Console.Write($"文件 {targetFile} 已存在，是否覆盖？(Y/N): ");
                    // Only the Y key confirms; any other key leaves the existing file unchanged.
                    overwriteFile = Console.ReadKey().Key == ConsoleKey.Y;
                    Console.WriteLine();
                    break;
            }
            
            if (overwriteFile)
            {
                // 重试机制
                RetryCopy(file, targetFile, retryCount: 3);
            }
        }
        else
        {
            File.Copy(file, targetFile);
            Console.WriteLine("已拷贝文件: " + targetFile);
        }
    }
    
    // 递归拷贝子目录
    foreach (string subDir in Directory.GetDirectories(sourceDir))
    {
        string targetSubDir = Path.Combine(targetDir, Path.GetFileName(subDir));
        CopyDirectory(subDir, targetSubDir, strategy);
    }
}

/// <summary>
/// Makes up to retryCount attempts one second apart. On the last attempt the IOException is not
/// caught, so the caller sees it, and the throw below runs only when retryCount is zero or less.
/// </summary>
private static void RetryCopy(string source, string target, int retryCount)
{
    int retried = 0;
    while (retried < retryCount)
    {
        try
        {
            File.Copy(source, target, true);
            Console.WriteLine("已覆盖文件: " + target);
            return;
        }
        catch (IOException) when (retried < retryCount - 1)
        {
            Thread.Sleep(1000); // 等待1秒后重试（可以根据实际情况调整等待时间和重试次数）
        }
        retried++;
    }
    
    throw new IOException($"无法复制文件 {source}：目标文件被锁定");
}

    
}
}
