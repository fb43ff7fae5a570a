using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace UtopiaTracker
{
    // Sign-in window. A successful login stores the account locally, reports the
    // app version and then opens the normal tracker UI.
    public partial class LoginWindow : Window
    {
        private readonly UserDAO userDAO = new UserDAO();
        private readonly string version = Assembly.GetExecutingAssembly().GetName().Version!.ToString();
        private bool succeeded;
        private bool busy;

        public LoginWindow()
        {
            InitializeComponent();
            VersionText.Text = $"Version {version}";
            Loaded += (s, e) => EmailBox.Focus();
            Closed += LoginWindow_Closed;
        }

        // Closing the window without signing in (X button) ends the process — the tracker has
        // nothing to do without an account. Success path closes it too, but by then
        // `succeeded` is set so nothing is shut down.
        private void LoginWindow_Closed(object? sender, EventArgs e)
        {
            // Without this, closing the only window before sign-in would leave the application
            // running with no visible UI.
            if (!succeeded) Application.Current.Shutdown();
        }

        private void Field_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in either field starts sign-in; the task is discarded and errors are handled
            // inside SignInAsync.
            if (e.Key == Key.Enter) _ = SignInAsync();
        }

        private async void SignInButton_Click(object sender, RoutedEventArgs e) => await SignInAsync();

        private async Task SignInAsync()
        {
            // Guards against a second sign-in from Enter while the first is still awaiting.
            if (busy) return;
            string email = EmailBox.Text.Trim();
            string password = PasswordField.Password;
            if (email.Length == 0 || password.Length == 0)
            {
                ShowError("Please enter your email and password.");
                return;
            }

            busy = true;
            SignInButton.IsEnabled = false;
            SignInButton.Content = "Signing in…";
            ErrorText.Visibility = Visibility.Collapsed;

            try
            {
                var result = await AuthService.AuthenticateAsync(email, password, version);
                if (!result.Success)
                {
                    ShowError(result.Error ?? "Authentication failed.");
                    return;
                }

                // The account is stored before the version report and the window switch, so a
                // failure in either leaves the local account saved and shows an error.
                userDAO.add(result.User!);
                ActivityService.SendVersionToDB(result.User!.userId, version);

                // Must be set before Close, because Close raises Closed, which would otherwise
                // shut the application down.
                succeeded = true;
                new MainWindow(false).Show();
                Close();
            }
            catch (Exception ex)
            {
                Log.Error("Sign-in failed", ex);
                ShowError($"Sign-in failed: {ex.Message}");
            }
            finally
            {
                // Runs on the success path too, after Close, so the button is reset on a window
                // that is already closed.
                busy = false;
                SignInButton.IsEnabled = true;
                SignInButton.Content = "Sign in";
            }
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }
    }
}
