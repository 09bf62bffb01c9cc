/*
 * Appends timestamped, framed entries to a daily text log under a fixed folder. Each write first
 * calls CheckLogFile, which picks the file name for the current date and makes sure the folder
 * exists. The log file is then opened in append mode, given one prebuilt block and closed.
 * Failures inside the write are swallowed, so a logging problem does not stop the caller.
 */
namespace QUANONEX.Scanner.Copier
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class LogManager
    {
        public static readonly string ServerLogPath = @"C:\QUANONEX\";
        public static readonly string ServerLogExtension = "-Log.txt";
        public static readonly string ServerLogDateFormat = "yyyy-MM-dd";
        

        /// <summary>
        /// Date the cached file name belongs to; when the day changes CheckLogFile builds a new
        /// name, so each day gets its own file.
        /// </summary>
        static DateTime CurrentDate = DateTime.Now.Date;
        /// <summary>
        /// Empty until the first CheckLogFile call; the emptiness check is what makes the name get
        /// built on first use.
        /// </summary>
        static string ServerLogFileName = string.Empty;

        public static void WriteLog(string Message)
        {
            WriteLog(Message, null);
        }

        public static void WriteLog(Exception ee)
        {

            // ee must not be null: its Message is read here, outside the try of the overload it
            // calls, so a null reaches the caller as an exception.
            WriteLog(ee.Message, ee);
        }

        public static void WriteLog(string Message, Exception ee)
        {
            try
            {

                CheckLogFile();
                using (StreamWriter w = new System.IO.StreamWriter(ServerLogFileName, true))
                {
                    // The whole entry is assembled into one string between two separator lines and
                    // written with a single Write call.
                    string OutStr = string.Empty;
                    OutStr += "=======================================================================================================" + Environment.NewLine;
                    OutStr += "************** Time At:" +
                        DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]") + Environment.NewLine;
                    OutStr += "************** Description:" + Environment.NewLine + Message + Environment.NewLine;
                    if (ee != null)
                    {
                        OutStr += ee.Message + Environment.NewLine;
                        OutStr += "************** Error Stack Trace:" + Environment.NewLine + ee.StackTrace + Environment.NewLine;
                        OutStr += "************** Error Source:" + ee.Source + Environment.NewLine;
                    }
                    OutStr += "=======================================================================================================" + Environment.NewLine;
                    OutStr += Environment.NewLine;
                    OutStr += Environment.NewLine;
                    w.Write(OutStr);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a name such as C:\QUANONEX\yyyy-MM-dd-Log.txt. The folder is checked on every
        /// call, so it is recreated if it was deleted.
        /// </summary>
        private static void CheckLogFile()
        {

            // Rebuilds the name only on first use or when the date has moved on since the last
            // call; otherwise the cached name is reused.
            if (CurrentDate != DateTime.Now.Date || ServerLogFileName == string.Empty)
            {
                CurrentDate = DateTime.Now.Date;
                ServerLogFileName = DateTime.Now.ToString(ServerLogDateFormat) + ServerLogExtension;
                ServerLogFileName = ServerLogPath + ServerLogFileName;
            }
            if (Directory.Exists(ServerLogPath) == false)
            {
                Directory.CreateDirectory(ServerLogPath);
            }
        }

        /// <summary>
        /// Writes one entry with a title line, followed by the message, stack trace and source of
        /// each exception in list order. A null list, or a null entry (its Message is read before
        /// the null check), throws inside the try and is swallowed, so no part of the block is
        /// written.
        /// </summary>
        public static void WriteLogCoco(string Title, List<Exception> ExceptionList)
        {

            try
            {
                CheckLogFile();
                using (StreamWriter w = new System.IO.StreamWriter(ServerLogFileName, true))
                {
                    string OutStr = string.Empty;
                    OutStr += "=======================================================================================================" + Environment.NewLine;
                    OutStr += "************** Time At:" + DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss]") + Environment.NewLine;
                    OutStr += Title + Environment.NewLine;
                    foreach (Exception ee in ExceptionList)
                    {
                        OutStr += "************** Description:" + Environment.NewLine + ee.Message + Environment.NewLine;
                        if (ee != null)
                        {
                            OutStr += "************** Error Stack Trace:" + Environment.NewLine + ee.StackTrace + Environment.NewLine;
                            OutStr += "************** Error Source:" + ee.Source + Environment.NewLine + Environment.NewLine;
                        }
                    }
                    OutStr += "=======================================================================================================" + Environment.NewLine;
                    OutStr += Environment.NewLine;
                    OutStr += Environment.NewLine;
                    w.Write(OutStr);
                }

            }
            catch
            {
            }
        }
    }
}
