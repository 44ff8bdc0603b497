/*
 * Error log of the camera callers: one line a message, appended to Log/<date>.log under the
 * program's folder.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SysaLix.Log
{
    public static class LoggerHelper
    {
        private static readonly object s_pcLocker = new object();

        public static void Error(string strMessage)
        {
            try
            {
                string strDir = Path.Combine(Application.StartupPath, "Log");
                Directory.CreateDirectory(strDir);
                lock (s_pcLocker)
                {
                    File.AppendAllText(Path.Combine(strDir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " ERROR " + strMessage + System.Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
