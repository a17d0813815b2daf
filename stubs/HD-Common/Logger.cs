// Replacement for the maker's HD-Common library: timestamped lines in one log file per program.
namespace BrilaLix.Common
{
    using System;
    using System.Diagnostics;
    using System.IO;

    public static class Logger
    {
        private static readonly object sLock = new object();
        private static readonly string sLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "BrilaLix", "Logs", Process.GetCurrentProcess().ProcessName + ".log");

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warning(string message)
        {
            Write("WARNING", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        private static void Write(string level, string message)
        {
            lock (sLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(sLogPath));
                // Several copies of one program, such as one Player for each instance, share the file.
                using (FileStream stream = new FileStream(sLogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
                }
            }
        }
    }
}
