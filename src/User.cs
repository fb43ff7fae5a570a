namespace UtopiaTracker
{
    // The signed-in account as the sign-in server sends it.
    internal class User
    {
        public int userId { get; set; }
        public string email { get; set; } = string.Empty;
    }
}
