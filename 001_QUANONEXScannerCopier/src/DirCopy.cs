/*
 * Copies a source directory tree into a destination without overwriting anything. CheckDirs
 * confirms that the source exists and creates the destination if needed. Copy then walks the tree
 * level by level, mirroring each folder and copying only the files the destination lacks. File
 * failures are logged through LogManager, while errors from creating or listing folders during the
 * walk propagate to the caller.
 */
namespace QUANONEX.Scanner.Copier
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    class DirCopy
    {
        /// <summary>
        /// Returns false after logging when the source is missing or the destination can't be
        /// created; an existing or newly created destination gives true.
        /// </summary>
        static public bool CheckDirs(string fml_sDst,string fml_sSrc)
        {
            bool dstExists = Directory.Exists(fml_sDst);
            bool srcExists = Directory.Exists(fml_sSrc);

            if(!srcExists)
            {
                LogManager.WriteLog("升级覆盖--源目录不存在" + Environment.NewLine + fml_sSrc);
                return false;
            }

            if (!dstExists)
            {
                try
                {
                    Directory.CreateDirectory(fml_sDst);
                    return true;
                }
                catch (System.Exception)
                {
                    LogManager.WriteLog("升级覆盖--创建目标目录失败" + Environment.NewLine + fml_sDst);
                    return false;

                }

            }
            else
            {
                return true;
            }
        }
        static public bool Copy(string fml_sDst, string fml_sSrc)
        {
            if(!CheckDirs(fml_sDst,fml_sSrc))
                return false;

            // Work queue of source folders still to visit: the head is processed and removed while
            // its subfolders go to the end, so the tree is walked breadth-first.
            List<string> list = new List<string>();
            list.Add(fml_sSrc);
            while (list.Count != 0)
            {
                // Maps the source folder onto the destination by text replacement; for example,
                // source C:\a, destination C:\b and folder C:\a\x give C:\b\x.
                string newPath = list[0].Replace(fml_sSrc, fml_sDst);

                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }
                List<string> allFile = new List<string>(Directory.EnumerateFiles(list[0]));
                foreach (string item in allFile)
                {
                    FileInfo file = new FileInfo(item);
                    string newFilePath = newPath + @"\" + file.Name;
                    try
                    {
                        if (!File.Exists(newFilePath))
                        {
                            File.Copy(item, newFilePath);
                        }
                        else
                        {
                            Console.WriteLine("文件 {0} 已存在，跳过拷贝。", newFilePath);
                        }
                    }
                    catch (System.Exception)
                    {
                        // A failed file is logged and the loop goes on, so Copy still returns true
                        // afterwards.
                        LogManager.WriteLog("升级覆盖--拷贝文件错误");
                    }


                }
                List<string> allDir = new List<string>(Directory.EnumerateDirectories(list[0]));
               
                list.AddRange(allDir);
                list.RemoveAt(0);
            }
            return true;

        }
        static public bool threadCopy(string fml_sDst, string fml_sSrc)
        {

            return false;

        }

    }
}
