using System.IO;

namespace UtopiaTracker
{
    // Settings read by LocalDb, Log and the sign-in services. Each can be pointed elsewhere by an
    // environment variable, so tests and local runs keep their data and server apart.
    internal static class AppConfig
    {
        public static string DataDirectory =>
            Environment.GetEnvironmentVariable("UTOPIA_TRACKER_DATA") is { Length: > 0 } dir
                ? dir
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UtopiaTracker");

        public static string DbFileName => Path.Combine(DataDirectory, "tracker.db");

        // Base address of the sign-in server; ends with a slash so paths such as "login" append.
        public static string ApiBaseAddress =>
            Environment.GetEnvironmentVariable("UTOPIA_TRACKER_API") is { Length: > 0 } api ? api : "http://localhost:5080/";
    }
}
