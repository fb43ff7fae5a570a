namespace UtopiaTracker
{
    // Keeps the signed-in account in the local database.
    internal class UserDAO
    {
        public void add(User user) => LocalDb.Write(connection =>
        {
            if (!LocalDb.TableExists(connection, "users"))
                LocalDb.Exec(connection, "CREATE TABLE users (userId INTEGER PRIMARY KEY, email TEXT)");

            // A later sign-in of the same account replaces its row.
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT OR REPLACE INTO users (userId, email) VALUES (@userId, @email)";
            command.Parameters.AddWithValue("@userId", user.userId);
            command.Parameters.AddWithValue("@email", user.email);
            command.ExecuteNonQuery();
        });
    }
}
