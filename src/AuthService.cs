using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace UtopiaTracker
{
    internal sealed record AuthResult(bool Success, string? Error, User? User);

    // Signs in against the sign-in server at AppConfig.ApiBaseAddress. A refusal comes back as a
    // result; a server that cannot be reached throws, and LoginWindow reports that.
    internal static class AuthService
    {
        // One client for the sign-in server, shared with ActivityService.
        public static readonly HttpClient Http = new();

        public static async Task<AuthResult> AuthenticateAsync(string email, string password, string version)
        {
            using var response = await Http.PostAsync(Endpoint("login"), Json(new { email, password, version }));
            if (response.IsSuccessStatusCode)
                return new AuthResult(true, null, await response.Content.ReadFromJsonAsync<User>());

            // The server's error text when it sent one; null lets LoginWindow show its own.
            string body = await response.Content.ReadAsStringAsync();
            using var document = body.Length == 0 ? null : JsonDocument.Parse(body);
            string? error = document != null && document.RootElement.TryGetProperty("error", out JsonElement text) ? text.GetString() : null;
            return new AuthResult(false, error, null);
        }

        public static Uri Endpoint(string path) => new Uri(new Uri(AppConfig.ApiBaseAddress), path);

        // Sent with a known length rather than chunked, as a plain JSON body.
        public static StringContent Json(object body) => new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
    }
}
