using System.Windows;

namespace UtopiaTracker
{
    // Start of the program: prunes old logs, makes sure the database file exists, then asks for
    // sign-in. The app runs with OnExplicitShutdown; the windows end it themselves.
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Log.Cleanup();
            LocalDb.EnsureDatabaseFile();
            new LoginWindow().Show();
        }
    }
}
