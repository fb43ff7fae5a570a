/*
 * Tests Log against the day's file under the logs folder of the data directory: level tags and
 * exception text, the size cap that drops new lines, and Cleanup's removal by file age.
 */
namespace UtopiaTracker.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Expected path of the current local day's log file, used to read what Log wrote.
        /// </summary>
        private static string TodaysFile => Path.Combine(AppConfig.DataDirectory, "logs", $"tracker-{DateTime.Now:yyyyMMdd}.log");

        [Fact]
        public void WritesLevelAndExceptionToTodaysFile()
        {
            Log.Info("tracker started");
            Log.Error("sync failed", new InvalidOperationException("disk full"));

            string text = File.ReadAllText(TodaysFile);
            Assert.Contains("[INFO ] tracker started", text);
            // The exception's type and message follow on the next line; \r?\n accepts either line
            // ending.
            Assert.Matches(@"\[ERROR\] sync failed\r?\nSystem\.InvalidOperationException: disk full", text);
        }

        [Fact]
        public void DropsLinesOnceTodaysFileIsPastFiveMegabytes()
        {
            // Five MiB plus one byte, 5,242,881 characters of 'x', just past the cap.
            const int pastCap = 5 * 1024 * 1024 + 1;
            Directory.CreateDirectory(Log.LogDirectory);
            File.WriteAllText(TodaysFile, new string('x', pastCap));
            try
            {
                Log.Warn("one line too many");
                Assert.Equal(pastCap, new FileInfo(TodaysFile).Length);
            }
            finally
            {
                // Deleted afterwards, or the other tests' lines for the day would be dropped as
                // well.
                File.Delete(TodaysFile);
            }
        }

        [Fact]
        public void CleanupDeletesFilesOlderThanFourteenDaysAndKeepsNewerOnes()
        {
            Directory.CreateDirectory(Log.LogDirectory);
            string old = Path.Combine(Log.LogDirectory, "tracker-20000101.log");
            string recent = Path.Combine(Log.LogDirectory, "tracker-20000102.log");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-15));
            // Age is judged by last write time: the file 15 days old goes, the one 13 days old
            // stays.
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-13));

            Log.Cleanup();

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }
    }
}
