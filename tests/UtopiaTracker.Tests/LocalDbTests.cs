/*
 * Tests LocalDb's transactional Write, its EnsureColumn schema helper and the round trip between
 * Fmt and Date, against the database file in the temporary data folder that TestData sets up for
 * the run.
 */
namespace UtopiaTracker.Tests
{
    public class LocalDbTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the database file is ensured before every
        /// one.
        /// </summary>
        public LocalDbTests() => LocalDb.EnsureDatabaseFile();

        [Fact]
        public void WriteRollsBackAllItDidWhenTheActionThrows()
        {
            // The table is created in its own Write so that it survives the rollback below.
            LocalDb.Write(c => LocalDb.Exec(c, "CREATE TABLE rollback_probe (id INTEGER)"));

            Assert.Throws<InvalidOperationException>(() => LocalDb.Write(c =>
            {
                LocalDb.Exec(c, "INSERT INTO rollback_probe VALUES (1)");
                LocalDb.Exec(c, "INSERT INTO rollback_probe VALUES (2)");
                throw new InvalidOperationException("fails after two inserts");
            }));

            // Write must have rethrown the action's exception and undone both inserts, leaving
            // zero rows.
            Assert.Equal(0, LocalDb.Count("rollback_probe"));
        }

        [Fact]
        public void EnsureColumnAddsAMissingColumnOnceAndLeavesAnExistingOne()
        {
            LocalDb.Write(c =>
            {
                LocalDb.Exec(c, "CREATE TABLE columns_probe (id INTEGER, Name TEXT)");
                LocalDb.EnsureColumn(c, "columns_probe", "added", "INTEGER");
                LocalDb.EnsureColumn(c, "columns_probe", "added", "INTEGER");
                // "name" differs from the existing "Name" only in case, so it counts as present
                // and is not added.
                LocalDb.EnsureColumn(c, "columns_probe", "name", "TEXT");
            });

            var columns = LocalDb.Read(c =>
            {
                using var command = c.CreateCommand();
                command.CommandText = "SELECT name FROM pragma_table_info('columns_probe')";
                using var reader = command.ExecuteReader();
                var names = new List<string>();
                while (reader.Read()) names.Add(LocalDb.Str(reader, "name"));
                return names;
            });
            // Exactly one "added" column after two calls, and no second name column.
            Assert.Equal(new[] { "id", "Name", "added" }, columns);
        }

        [Fact]
        public void DateReadsBackWhatFmtWroteAndMinValueForUnparsableText()
        {
            var written = new DateTime(2026, 3, 9, 14, 5, 7);

            var read = LocalDb.Read(c =>
            {
                using var command = c.CreateCommand();
                command.CommandText = "SELECT @written AS written, 'not a date' AS broken";
                command.Parameters.AddWithValue("@written", LocalDb.Fmt(written));
                using var reader = command.ExecuteReader();
                reader.Read();
                return (LocalDb.Date(reader, "written"), LocalDb.Date(reader, "broken"));
            });

            // The text from Fmt reads back equal to the second, and text that does not parse gives
            // DateTime.MinValue.
            Assert.Equal((written, DateTime.MinValue), read);
        }
    }
}
