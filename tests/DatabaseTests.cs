/*
 * Runs Database's query, statement, transaction and sequence helpers against a live PostgreSQL
 * server through Npgsql. Each test recreates its own table with CreateTable, so ids start at 1, 2,
 * 3, and the expected id lists follow from that. Command builds parameters typed as text. Failures
 * are expected to surface as PostgresException, after which tests count rows to show what was kept
 * or undone.
 */
using System.Data;
using System.Linq;
using CalvaDor.Common;
using Npgsql;
using NpgsqlTypes;
using Xunit;

namespace CalvaDor.Common.Tests
{
    /// <summary>
    /// Runs against the server that .ci/setup starts, through the "DatabaseConnection" in App.config.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test works through its own Database.
        /// </summary>
        private readonly Database db = new Database();

        /// <summary>
        /// Creates the table anew with rows (1, 'a'), (2, 'b'), (3, NULL).
        /// </summary>
        private void CreateTable(string table)
        {
            // Dropping the table first lets a rerun start from an empty table whose serial counts
            // from 1 again.
            db.ExecuteNonQuery(new NpgsqlCommand("DROP TABLE IF EXISTS " + table + "; CREATE TABLE " + table + " (id serial, name text)"));
            // The null name gives row 3 a SQL NULL, which the IS NULL and IS NOT DISTINCT FROM
            // queries look for.
            foreach (string name in new[] { "a", "b", null })
            {
                db.ExecuteNonQuery(Command("INSERT INTO " + table + " (name) VALUES (@name)", "name", name));
            }
        }

        private static NpgsqlCommand Command(string sql, string name, object value)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql);
            command.Parameters.Add(new NpgsqlParameter(name, NpgsqlDbType.Text) { Value = value });
            return command;
        }

        private static int[] Ids(DataTable table)
        {
            // The id column is read as int, the type a serial column comes back as.
            return table.Rows.Cast<DataRow>().Select(row => (int)row["id"]).ToArray();
        }

        [Fact]
        public void QueriesFillTables()
        {
            CreateTable("t_query");
            Assert.Equal(new[] { 2 }, Ids(db.GetDataTable(Command("SELECT id FROM t_query WHERE name = @name", "name", "b"))));
            // = NULL never matches in SQL, so IS NOT DISTINCT FROM is what finds row 3 for a null
            // parameter.
            Assert.Equal(new[] { 3 }, Ids(db.GetDataTable(Command("SELECT id FROM t_query WHERE name IS NOT DISTINCT FROM @name", "name", null))));
            // This overload takes a connection, passed here unopened, and the SQL text.
            Assert.Equal(new[] { 1, 2, 3 }, Ids(db.GetDataTable(db.GetConnection(), "SELECT id FROM t_query ORDER BY id")));
            Assert.Throws<PostgresException>(() => db.GetDataTable(new NpgsqlCommand("SELECT * FROM t_missing")));

            DataSet given = new DataSet();
            // The first call fills table first with id 1. The second appends the row for a to the
            // same table and returns the same DataSet, giving 1, 1.
            db.GetDataSet("SELECT id FROM t_query ORDER BY id LIMIT 1", given, "first");
            Assert.Same(given, db.GetDataSet(Command("SELECT id FROM t_query WHERE name = @name", "name", "a"), given, "first"));
            Assert.Equal(new[] { 1, 1 }, Ids(given.Tables["first"]));
            // Without a DataSet argument, a new one is returned holding the named table.
            Assert.Equal(new[] { 2 }, Ids(db.GetDataSet(Command("SELECT id FROM t_query WHERE name = @name", "name", "b"), "second").Tables["second"]));

            DataSet perCommand = db.GetDataSet(new[] { new NpgsqlCommand("SELECT id FROM t_query WHERE name IS NULL"), Command("SELECT id FROM t_query WHERE name = @name", "name", "a") });
            // The result has one table per command, in command order: row 3 for the null name,
            // then row 1.
            Assert.Equal(new[] { new[] { 3 }, new[] { 1 } }, perCommand.Tables.Cast<DataTable>().Select(Ids));
            // A failing later command makes the whole call throw.
            Assert.Throws<PostgresException>(() => db.GetDataSet(new[] { new NpgsqlCommand("SELECT id FROM t_query"), new NpgsqlCommand("SELECT * FROM t_missing") }));
        }

        [Fact]
        public void StatementsChangeRowsAndFailuresReachTheCaller()
        {
            CreateTable("t_statement");
            // This makes four rows. The delete then runs on a connection the test opened itself,
            // leaving 3 rows, one of them named c.
            db.ExecuteNonQuery(Command("INSERT INTO t_statement (name) VALUES (@name)", "name", "c"));
            using (NpgsqlConnection connection = db.GetConnection())
            {
                connection.Open();
                db.ExecuteNonQuery(Command("DELETE FROM t_statement WHERE name = @name", "name", "a"), connection);
            }

            Assert.Equal(3, db.ExecuteScalar(new NpgsqlCommand("SELECT count(*) FROM t_statement")));
            Assert.Equal(1, db.ExecuteScalar(Command("SELECT count(*) FROM t_statement WHERE name = @name", "name", "c")));
            Assert.Throws<PostgresException>(() => db.ExecuteNonQuery(new NpgsqlCommand("DELETE FROM t_missing")));
        }

        [Fact]
        public void TransactionsCommitAllOrNone()
        {
            CreateTable("t_transaction");
            // The insert takes id 4 and the delete removes id 1, leaving 2, 3, 4.
            db.ExecuteTransactions(new[] { Command("INSERT INTO t_transaction (name) VALUES (@name)", "name", "c"), Command("DELETE FROM t_transaction WHERE name = @name", "name", "a") });
            Assert.Equal(new[] { 2, 3, 4 }, Ids(db.GetDataTable(new NpgsqlCommand("SELECT id FROM t_transaction ORDER BY id"))));

            Assert.Throws<PostgresException>(() => db.ExecuteTransactions(new[] { new NpgsqlCommand("DELETE FROM t_transaction"), new NpgsqlCommand("DELETE FROM t_missing") }));
            // The second statement fails, and a count of 3 shows the first delete was undone with
            // it.
            Assert.Equal(3, db.ExecuteScalar(new NpgsqlCommand("SELECT count(*) FROM t_transaction")));
        }

        [Fact]
        public void ExecuteProcedureGivesOneTablePerCommandInOrder()
        {
            CreateTable("t_procedure");
            DataSet result = db.ExecuteProcedure(new[] { Command("SELECT id FROM t_procedure WHERE name = @name", "name", "b"), new NpgsqlCommand("SELECT id FROM t_procedure ORDER BY id DESC") });
            Assert.Equal(new[] { new[] { 2 }, new[] { 3, 2, 1 } }, result.Tables.Cast<DataTable>().Select(Ids));

            // DELETE ... RETURNING would empty the table, but the failing second command leaves
            // all 3 rows.
            Assert.Throws<PostgresException>(() => db.ExecuteProcedure(new[] { new NpgsqlCommand("DELETE FROM t_procedure RETURNING id"), new NpgsqlCommand("SELECT * FROM t_missing") }));
            Assert.Equal(3, db.ExecuteScalar(new NpgsqlCommand("SELECT count(*) FROM t_procedure")));
        }

        [Fact]
        public void LastInsertedIdReadsTheSequence()
        {
            CreateTable("t_last");
            using (NpgsqlConnection connection = db.GetConnection())
            {
                connection.Open();
                db.ExecuteNonQuery(Command("INSERT INTO t_last (name) VALUES (@name)", "name", "c"), connection);
                // t_last_id_seq is the name PostgreSQL gives the sequence behind the serial column
                // id of t_last. After rows 1 to 3, the insert takes 4.
                Assert.Equal(4, db.GetLastInsertedID("t_last_id_seq", connection));
                // Read on other sessions, while the inserting one is still open.
                Assert.Equal(4, db.GetLastInsertedID("t_last", "id"));
                Assert.Equal(4, db.GetLastInsertedID("t_last_id_seq"));
            }

            db.ExecuteNonQuery(Command("INSERT INTO t_last (name) VALUES (@name)", "name", "d"));
            // An insert with no connection held by the test moves both look-ups to 5.
            Assert.Equal(5, db.GetLastInsertedID("t_last", "id"));
            Assert.Equal(5, db.GetLastInsertedID("t_last_id_seq"));
            // An unknown sequence name raises PostgresException.
            Assert.Throws<PostgresException>(() => db.GetLastInsertedID("t_missing_id_seq"));
        }

        [Fact]
        public void TheParameterlessConstructorReadsTheConfiguredConnection()
        {
            using (NpgsqlConnection connection = new Database().GetConnection())
            {
                connection.Open();
                Assert.Equal("calvador", connection.Database);
            }
        }
    }
}
