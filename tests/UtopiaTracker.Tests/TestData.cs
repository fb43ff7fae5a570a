using System.Runtime.CompilerServices;

namespace UtopiaTracker.Tests
{
    internal static class TestData
    {
        // Every test run keeps its database and logs in a temporary folder of its own.
        [ModuleInitializer]
        internal static void UseTemporaryDataDirectory() =>
            Environment.SetEnvironmentVariable("UTOPIA_TRACKER_DATA", Directory.CreateTempSubdirectory("utopia-tracker-").FullName);
    }
}
