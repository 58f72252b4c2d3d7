using System;
using System.IO;
using CoreNet.Logger;

namespace App
{
    /// <summary>
    /// Appends each message, timestamped and with its level, to one log file per day in the
    /// LogFolder beside the program.
    /// </summary>
    public class FileLogger
    {
        private readonly object _lock = new object();

        public FileLogger()
        {
            Directory.CreateDirectory(LogFolder);
        }

        public string LogFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogFolder"); }
        }

        public string LogPath
        {
            get { return Path.Combine(LogFolder, "Log-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"); }
        }

        public void Log(LoggingLevel level, string format, params object[] args)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "]" + string.Format(format, args) + Environment.NewLine;
            lock (_lock)
            {
                File.AppendAllText(LogPath, line);
            }
        }
    }
}
