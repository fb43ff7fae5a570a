/*
 * Drives AuthService, UserDAO and ActivityService end to end against a sign-in server process
 * started for each test, pointed to through UTOPIA_TRACKER_API; the server's standard output shows
 * which requests it got.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace UtopiaTracker.Tests
{
    // Runs against the stand-in sign-in server from stubs/, started on a free port of this machine.
    public class SignInTests : IDisposable
    {
        private const string Email = "ada@example.com";
        private const string Password = "correct horse";
        private readonly Process server;

        public SignInTests()
        {
            LocalDb.EnsureDatabaseFile();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Binding port 0 lets the system pick a free port; the listener is stopped so the
            // server process can bind it.
            listener.Stop();

            string stub = Path.Combine(AppContext.BaseDirectory, "stubs", "auth_server.py");
            server = Process.Start(new ProcessStartInfo("python3", $"\"{stub}\" {port}") { RedirectStandardOutput = true })!;
            // Waiting for this line keeps requests from being sent before the server accepts
            // connections.
            server.StandardOutput.ReadLine(); // says it is listening
            // AppConfig reads the variable on each access, so every call after this goes to this
            // port.
            Environment.SetEnvironmentVariable("UTOPIA_TRACKER_API", $"http://127.0.0.1:{port}/");
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }

        [Fact]
        public async Task SignInStoresTheAccountAndReportsTheVersion()
        {
            var result = await AuthService.AuthenticateAsync(Email, Password, "1.2.3.4");
            Assert.True(result.Success);
            new UserDAO().add(result.User!);
            ActivityService.SendVersionToDB(result.User!.userId, "1.2.3.4");

            // The server prints one line per version report; userId 7 is the one from the User the
            // server returned.
            Assert.Equal("version 1.2.3.4 for user 7", server.StandardOutput.ReadLine());
            Assert.Equal(Email, StoredEmail(7));
        }

        [Fact]
        public async Task WrongPasswordGivesTheServersError()
        {
            var result = await AuthService.AuthenticateAsync(Email, "wrong", "1.2.3.4");

            Assert.False(result.Success);
            // The "error" field of the refusal's body becomes AuthResult.Error.
            Assert.Equal("Wrong email or password.", result.Error);
            Assert.Null(result.User);
        }

        [Fact]
        public void SecondAddOfTheSameAccountReplacesItsRow()
        {
            new UserDAO().add(new User { userId = 8, email = "old@example.com" });
            new UserDAO().add(new User { userId = 8, email = "new@example.com" });

            // INSERT OR REPLACE keys on userId, so the second add overwrites the email.
            Assert.Equal("new@example.com", StoredEmail(8));
        }

        [Fact]
        public void SendVersionThrowsWhenTheServerRefusesOrDoesNotAnswer()
        {
            // The base keeps its trailing slash, so "version" resolves under the appended path and
            // a non-success answer makes EnsureSuccessStatusCode throw.
            Environment.SetEnvironmentVariable("UTOPIA_TRACKER_API", AppConfig.ApiBaseAddress + "missing/");
            Assert.Throws<HttpRequestException>(() => ActivityService.SendVersionToDB(7, "1.2.3.4"));

            server.Kill();
            server.WaitForExit();

            // With the process gone the connection fails; ThrowsAny also accepts a subclass of
            // HttpRequestException.
            Assert.ThrowsAny<HttpRequestException>(() => ActivityService.SendVersionToDB(7, "1.2.3.4"));
        }

        private static string? StoredEmail(int userId) => LocalDb.Read(c =>
        {
            using var command = c.CreateCommand();
            command.CommandText = "SELECT email FROM users WHERE userId = @userId";
            command.Parameters.AddWithValue("@userId", userId);
            return command.ExecuteScalar() as string;
        });
    }
}
