using System.IO;

namespace UtopiaTracker
{
    // Lightweight, persistent diagnostic log.
    //
    // Design notes:
    // - Appends to a file under the data directory so it survives restarts.
    // - Never throws. Logging failure must never take the app down — this is
    //   called from catch blocks.
    // - Opened and closed per write, no held-open handle.
    // - Size-capped per file and pruned after KeepDays so it can't grow without
    //   bound.
    internal static class Log
    {
        private static readonly object Gate = new();
        private const long MaxBytesPerFile = 5L * 1024 * 1024;
        private const int KeepDays = 14;

        public static string LogDirectory => Path.Combine(AppConfig.DataDirectory, "logs");

        public static void Info(string message) => Write("INFO ", message, null);
        public static void Warn(string message) => Write("WARN ", message, null);

        public static void Error(string message, Exception ex) => Write("ERROR", message, ex);

        private static void Write(string level, string message, Exception? ex)
        {
            try
            {
                lock (Gate)
                {
                    Directory.CreateDirectory(LogDirectory);
                    // One file per local calendar day, so the cap and pruning both work per day.
                    string file = Path.Combine(LogDirectory, $"tracker-{DateTime.Now:yyyyMMdd}.log");

                    // Runaway guard: if today's file is already past the cap, drop this line
                    // rather than let a busy loop fill the disk.
                    var info = new FileInfo(file);
                    // The check happens before appending, so a file can end slightly above 5 MB by
                    // the size of the last accepted line.
                    if (info.Exists && info.Length > MaxBytesPerFile) return;

                    string line = $"{DateTime.Now:HH:mm:ss.fff} [{level}] {message}";
                    // The exception's full ToString, including its stack trace, goes on the
                    // following lines.
                    if (ex != null) line += Environment.NewLine + ex;
                    File.AppendAllText(file, line + Environment.NewLine);
                }
            }
            catch
            {
                // Swallowed on purpose: see the class summary.
            }
        }

        // Delete log files older than KeepDays.
        public static void Cleanup()
        {
            try
            {
                if (!Directory.Exists(LogDirectory)) return;
                // Age is judged by last write time, not the date in the file name.
                DateTime cutoff = DateTime.Now.AddDays(-KeepDays);
                foreach (string f in Directory.GetFiles(LogDirectory, "tracker-*.log"))
                    if (File.GetLastWriteTime(f) < cutoff) File.Delete(f);
            }
            catch
            {
            }
        }
    }
}
