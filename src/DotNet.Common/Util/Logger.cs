using System;
using System.IO;

namespace DotNet.Common.Util
{
    public static class Logger
    {
        // The worker thread and the service's control handlers write from different threads.
        private static readonly object locker = new object();

        /// <summary>
        /// 追加一行日志到 logDir 下当天的日志文件 (yyyy-MM-dd.log)，目录不存在时创建。
        /// </summary>
        public static void AppendLog(string message, string logDir)
        {
            lock (locker)
            {
                Directory.CreateDirectory(logDir);
                string file = Path.Combine(logDir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                File.AppendAllText(file, message + Environment.NewLine);
            }
        }
    }
}
