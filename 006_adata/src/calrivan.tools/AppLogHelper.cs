/*
 * Appends timestamped messages to one log file per type per day under App_Data/Log of the site's
 * physical path. Errors and trace messages go through the same writer.
 */
using System;
using System.IO;
using System.Text;

namespace calrivan.tools
{
    /// <summary>
    /// 应用日志：按类型和日期写入站点的 App_Data/Log 目录
    /// </summary>
    public static class AppLogHelper
    {
        public static void CreateErrorLog(Exception ex)
        {
            CreateLogByType("Error", ex.ToString());
        }

        public static void CreateErrorLog(string message)
        {
            CreateLogByType("Error", message);
        }

        public static void CreateTraceLog(string message)
        {
            CreateLogByType("Trace", message);
        }

        public static void CreateLogByType(string logType, string message)
        {
            try
            {
                // The folder is created on every call; CreateDirectory does nothing if it already
                // exists.
                string folder = Path.Combine(WebSite.WebPhysicalPath, "App_Data", "Log");
                Directory.CreateDirectory(folder);
                // Names the file like Error_yyyyMMdd.log, so each type starts a new file each day,
                // and each line starts with a timestamp.
                File.AppendAllText(Path.Combine(folder, logType + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }
    }
}
