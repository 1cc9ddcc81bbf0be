/*
 * Tests that DatabaseHelper's SqlClient calls report the expected DbOperation results and error
 * text against a live server at 127.0.0.1. The Database collection stops xUnit from running these
 * tests in parallel with others in that collection, which matters because they create, drop and
 * recreate shared tables and the SkylineConverter database itself. The last test leaves the
 * database rebuilt from the schema script.
 */
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;
using Zalrivex.Skyline.Converter.Common;

namespace Skyline.Tests
{
    /// <summary>DatabaseHelper's SqlClient calls, through the TDS front on MariaDB.</summary>
    [Collection("Database")]
    public class SqlServerFrontTests
    {
        /// <summary>
        /// Connects to the mysql catalog instead of SkylineConverter, so the session does not
        /// depend on the database that the drop test removes and recreates.
        /// </summary>
        private const string Master = "data source=127.0.0.1;initial catalog=mysql;persist security info=True;user id=skyline;password=skyline";
        /// <summary>
        /// Only changes anything if the shared connection string contains exactly
        /// "password=skyline".
        /// </summary>
        private static readonly string WrongPassword = DatabaseTest.ConnectionString.Replace("password=skyline", "password=wrong");

        [Fact]
        public void CheckDatabaseExists()
        {
            Assert.Equal(DbOperation.Success, DatabaseHelper.CheckDatabaseExists(new SqlConnection(DatabaseTest.ConnectionString), "SkylineConverter"));
            Assert.Equal(DbOperation.DatabaseNotExists, DatabaseHelper.CheckDatabaseExists(new SqlConnection(DatabaseTest.ConnectionString), "NoSuchDatabase"));
            // Appending ",1" points SqlClient at port 1, so the connection cannot open. The helper
            // reports that as DatabaseNotExists, not as a separate connection error.
            Assert.Equal(DbOperation.DatabaseNotExists, DatabaseHelper.CheckDatabaseExists(new SqlConnection(DatabaseTest.ConnectionString.Replace("127.0.0.1", "127.0.0.1,1")), "SkylineConverter"));
        }

        [Fact]
        public void IsServerConnected()
        {
            string error;
            Assert.True(DatabaseHelper.IsServerConnected(DatabaseTest.ConnectionString, out error));
            Assert.Equal(string.Empty, error);
            Assert.False(DatabaseHelper.IsServerConnected(WrongPassword, out error));
            Assert.Contains("Access denied", error);
        }

        [Fact]
        public void ScriptsRunBatchByBatch()
        {
            string error;
            // GO separators in both cases, with \n and \r\n line ends, split this into three
            // batches. The last batch holds two INSERTs, so 1 + 2 gives the sum of 3 checked
            // below.
            var script = "DROP TABLE IF EXISTS [ScriptTest]\nGO\nCREATE TABLE [ScriptTest] (Id INT)\r\ngo\nINSERT INTO [ScriptTest] VALUES (1);\nINSERT INTO [ScriptTest] VALUES (2)\n";
            Assert.Equal(DbOperation.Success, DatabaseHelper.ExecuteBatchNonQuery(script, new SqlConnection(DatabaseTest.ConnectionString), out error));
            using (var connection = new SqlConnection(DatabaseTest.ConnectionString))
            {
                connection.Open();
                // Convert.ToInt64 makes the check independent of the numeric type that SUM
                // returns.
                Assert.Equal(3L, System.Convert.ToInt64(new SqlCommand("SELECT SUM(Id) FROM [ScriptTest]", connection).ExecuteScalar()));
            }

            // A missing table is reported as PermissionIssue, with the table name in the error.
            Assert.Equal(DbOperation.PermissionIssue, DatabaseHelper.ExecuteBatchNonQuery("INSERT INTO [ScriptTest] VALUES (3)\nGO\nINSERT INTO [NoSuchTable] VALUES (1)", new SqlConnection(DatabaseTest.ConnectionString), out error));
            Assert.Contains("NoSuchTable", error);
            Assert.Equal(DbOperation.LoginFailed, DatabaseHelper.ExecuteBatchNonQuery("SELECT 1", new SqlConnection(WrongPassword), out error));
            Assert.Contains("Access denied", error);

            Assert.Equal(DbOperation.Success, DatabaseHelper.NonQuery(DatabaseTest.ConnectionString, "DROP TABLE [ScriptTest]"));
            // Dropping the already dropped table also maps to PermissionIssue.
            Assert.Equal(DbOperation.PermissionIssue, DatabaseHelper.NonQuery(DatabaseTest.ConnectionString, "DROP TABLE [ScriptTest]"));
        }

        [Fact]
        public void DatabaseIsDroppedWhileAnotherSessionIsOpen()
        {
            // Keeps one plain connection and one model session open, so the drop must succeed
            // while other sessions are still using the database.
            using (var other = new SqlConnection(DatabaseTest.ConnectionString))
            using (var model = new EntitiesModel(DatabaseTest.ConnectionString))
            {
                other.Open();
                Assert.True(model.Status.Any());

                string error;
                Assert.True(DatabaseHelper.DeleteSkylineConverterDatabase(Master, out error), error);
                Assert.Equal(DbOperation.DatabaseNotExists, DatabaseHelper.CheckDatabaseExists(new SqlConnection(Master), "SkylineConverter"));

                // CREATE and USE run as their own batches before the schema file, which is read
                // from the working directory.
                var schema = "CREATE DATABASE SkylineConverter\nGO\nUSE SkylineConverter\nGO\n" + File.ReadAllText("SkylineConverter.sql");
                Assert.Equal(DbOperation.Success, DatabaseHelper.ExecuteBatchNonQuery(schema, new SqlConnection(Master), out error));
                Assert.Equal(DbOperation.Success, DatabaseHelper.CheckDatabaseExists(new SqlConnection(Master), "SkylineConverter"));
            }
        }
    }
}
