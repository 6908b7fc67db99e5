// Stand-in for the maker's TsDotNetLib, which no registry serves: the two logs the installer
// writes, a per-file Log for Startup and the shared LogManager for the windows and pages.
using System;
using System.IO;

namespace TsDotNetLib
{
    public enum LogType
    {
        FILE
    }

    public class Log
    {
        private readonly object m_lock = new object();
        private string m_strFilePath;
        private string m_strName;

        public Log(string strFilePath, string strName)
        {
            m_strFilePath = strFilePath;
            m_strName = strName;
        }

        /// <summary>
        /// Appends one line with the time and category to the log's file, creating its folder
        /// first. A write that fails is dropped, so logging never stops the caller.
        /// </summary>
        public static void LogWrite(Log log, LogType eType, string strCategory, string strMessage)
        {
            if (log == null || eType != LogType.FILE)
            {
                return;
            }
            lock (log.m_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(log.m_strFilePath));
                    File.AppendAllText(log.m_strFilePath, FormatLine(log.m_strName + "][" + strCategory, strMessage));
                }
                catch (Exception)
                { }
            }
        }

        internal static string FormatLine(string strCategory, string strMessage)
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, strCategory, strMessage, Environment.NewLine);
        }
    }

    /// <summary>
    /// One log file shared by the whole process. BeginLog opens it, StopLog closes it, and a later
    /// BeginLog opens a new one.
    /// </summary>
    public static class LogManager
    {
        private static readonly object s_lock = new object();
        private static StreamWriter s_writer = null;

        public static bool IsLogReady()
        {
            lock (s_lock)
            {
                return s_writer != null;
            }
        }

        public static void BeginLog(string strFolder, string strName)
        {
            lock (s_lock)
            {
                if (s_writer != null)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(strFolder);
                    string strFilePath = Path.Combine(strFolder, strName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt");
                    s_writer = new StreamWriter(strFilePath, true) { AutoFlush = true };
                }
                catch (Exception)
                {
                    s_writer = null;
                }
            }
        }

        public static void WriteLog(string strMessage, string strCategory)
        {
            lock (s_lock)
            {
                s_writer?.Write(Log.FormatLine(strCategory, strMessage));
            }
        }

        /// <summary>
        /// Lines are already flushed as they are written, so this only makes sure of it; the flag
        /// changes nothing.
        /// </summary>
        public static void FlushLog(bool bWait)
        {
            lock (s_lock)
            {
                s_writer?.Flush();
            }
        }

        public static void StopLog()
        {
            lock (s_lock)
            {
                s_writer?.Dispose();
                s_writer = null;
            }
        }
    }
}
