/*
 * Runs all access to the app's SQLite file under one process-wide lock, opening a fresh pooled
 * connection per call and setting WAL journaling and a 5-second busy wait on each. Read passes
 * that connection to a query delegate, and Write wraps its delegate in a transaction. The
 * remaining helpers quote identifiers, check or add schema, and turn reader values into strings,
 * numbers and dates, using defaults for null or unparsable values.
 */
using System.Globalization;
using System.IO;
using System.Data.SQLite;

namespace UtopiaTracker
{
    internal static class LocalDb
    {
        /// <summary>
        /// Held for the whole of every Read and Write, so calls from different threads never share
        /// a connection at the same time.
        /// </summary>
        private static readonly object Gate = new();

        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Pooling lets the open-per-call pattern reuse physical connections instead of reopening
        /// the file each time.
        /// </summary>
        private static string ConnectionString => $"Data Source={AppConfig.DbFileName};Version=3;Pooling=True;";

        public static void EnsureDatabaseFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AppConfig.DbFileName)!);
            if (!File.Exists(AppConfig.DbFileName)) SQLiteConnection.CreateFile(AppConfig.DbFileName);
        }

        private static SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(ConnectionString);
            connection.Open();
            using var pragma = connection.CreateCommand();
            // synchronous and busy_timeout are per-connection settings, so they must run on every
            // open; busy_timeout makes SQLite wait up to 5000 ms for another process's lock
            // instead of failing at once.
            pragma.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL; PRAGMA busy_timeout=5000;";
            pragma.ExecuteNonQuery();
            return connection;
        }

        public static T Read<T>(Func<SQLiteConnection, T> query)
        {
            lock (Gate)
            {
                using var connection = Open();
                // The result must be fully read inside query, because the connection is disposed
                // as soon as it returns.
                return query(connection);
            }
        }

        public static void Write(Action<SQLiteConnection> action)
        {
            lock (Gate)
            {
                using var connection = Open();
                using var transaction = connection.BeginTransaction();
                // If action throws, Commit is skipped and disposing the transaction rolls it back,
                // so no partial writes remain.
                action(connection);
                transaction.Commit();
            }
        }

        public static void Exec(SQLiteConnection connection, string sql)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it, so a`b becomes `a``b`.
        /// </summary>
        private static string Ident(string name) => "`" + (name ?? string.Empty).Replace("`", "``") + "`";

        public static int Count(string table) => Read(c =>
        {
            using var command = c.CreateCommand();
            command.CommandText = $"SELECT COUNT(*) FROM {Ident(table)}";
            return Convert.ToInt32(command.ExecuteScalar());
        });

        public static bool TableExists(SQLiteConnection connection, string table)
        {
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name";
            command.Parameters.AddWithValue("@name", table);
            return command.ExecuteScalar() != null;
        }

        public static void EnsureColumn(SQLiteConnection connection, string table, string column, string type)
        {
            using (var info = connection.CreateCommand())
            {
                info.CommandText = $"PRAGMA table_info({Ident(table)})";
                using var reader = info.ExecuteReader();
                int nameIndex = reader.GetOrdinal("name");
                while (reader.Read())
                    if (string.Equals(reader.GetString(nameIndex), column, StringComparison.OrdinalIgnoreCase)) return;
            }

            // type is inserted unquoted, so it must be a literal SQL column type.
            Exec(connection, $"ALTER TABLE {Ident(table)} ADD {Ident(column)} {type}");
        }

        public static string Str(SQLiteDataReader reader, string column)
        {
            object value = reader[column];
            return value is null || value is DBNull ? string.Empty : value.ToString();
        }

        public static int Int(SQLiteDataReader reader, string column)
        {
            object value = reader[column];
            // "12" gives 12, but "1.5" fails to parse and gives 0.
            return value is null || value is DBNull ? 0 : int.TryParse(value.ToString(), out int result) ? result : 0;
        }

        public static long Long(SQLiteDataReader reader, string column)
        {
            object value = reader[column];
            return value is null || value is DBNull ? 0L : long.TryParse(value.ToString(), out long result) ? result : 0L;
        }

        public static DateTime Date(SQLiteDataReader reader, string column)
        {
            string text = Str(reader, column);
            // Text written by Fmt matches here exactly. Other text falls back to current-culture
            // parsing, and DateTime.MinValue means unparsable.
            if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                return result;
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out result) ? result : DateTime.MinValue;
        }

        /// <summary>
        /// The invariant culture keeps the stored text the same on every machine locale.
        /// </summary>
        public static string Fmt(DateTime value) => value.ToString(DateFormat, CultureInfo.InvariantCulture);
    }
}
