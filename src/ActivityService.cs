using System.Net.Http;

namespace UtopiaTracker
{
    // Reports to the sign-in server which app version a user runs.
    internal static class ActivityService
    {
        // Synchronous, as LoginWindow calls it; throws when the server cannot be reached or
        // refuses, so sign-in stops before the tracker window opens.
        public static void SendVersionToDB(int userId, string version)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, AuthService.Endpoint("version"))
            {
                Content = AuthService.Json(new { userId, version })
            };
            using var response = AuthService.Http.Send(request);
            response.EnsureSuccessStatusCode();
        }
    }
}
