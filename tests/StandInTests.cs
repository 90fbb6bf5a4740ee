/*
 * Covers multi-statement batches, informational server messages, failover of a high-availability
 * session, driver-side error numbers and the factory's permission object. Each test opens and
 * disposes its own connections built from ProviderTests.ConnectionString, so none relies on
 * another's session. The batch test drops its randomly named table in a finally block. The
 * failover test ends its connection's server session from a second connection, so the next command
 * on it has to fail over.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Sybase.Data.AseClient;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>Batches, server messages, failover, driver message texts and the factory's permission.</summary>
    public class StandInTests
    {
        [Fact]
        public void BatchReturnsEachResultAndSumsRowCounts()
        {
            using (AseConnection connection = new AseConnection(ProviderTests.ConnectionString))
            {
                connection.Open();
                string table = "m" + Guid.NewGuid().ToString("N").Substring(0, 12);
                new AseCommand("create table " + table + " (id int not null, name varchar(10) null)", connection).ExecuteNonQuery();
                try
                {
                    // The first insert adds one row and the second adds two; ExecuteNonQuery sums
                    // them to 3.
                    Assert.Equal(3, new AseCommand("insert into " + table + " values (1, 'apple'); insert into " + table + " values (2, 'pear'), (3, 'plum')", connection).ExecuteNonQuery());
                    using (AseDataReader reader = new AseCommand("select id, name from " + table + " order by id; select count(*) from " + table, connection).ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("apple", reader.GetString(1));
                        // NextResult moves to the count query, whose one value is 3.
                        Assert.True(reader.NextResult());
                        Assert.True(reader.Read());
                        Assert.Equal(3, Convert.ToInt32(reader.GetValue(0)));
                        // The batch has two result sets, so a third NextResult returns false.
                        Assert.False(reader.NextResult());
                    }
                    // The delete succeeds, but the select after it names a missing table, and that
                    // error still surfaces from ExecuteNonQuery.
                    AseException error = Assert.Throws<AseException>(() => new AseCommand("delete from " + table + " where id = 1; select * from " + table + "_missing", connection).ExecuteNonQuery());
                    Assert.Contains(table + "_missing", error.Message);
                }
                finally
                {
                    new AseCommand("drop table " + table, connection).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void NotesAndWarningsRaiseInfoMessage()
        {
            using (AseConnection connection = new AseConnection(ProviderTests.ConnectionString))
            {
                connection.Open();
                List<AseError> messages = new List<AseError>();
                connection.InfoMessage += (sender, e) => { foreach (AseError m in e.Errors) messages.Add(m); };
                // Dropping a missing table with if exists gives a note rather than an error:
                // exactly one message, number 1051, naming the table, with severity no higher than
                // 10.
                new AseCommand("drop table if exists no_such_table", connection).ExecuteNonQuery();
                Assert.Single(messages);
                Assert.Equal(1051, messages[0].MessageNumber);
                Assert.Contains("no_such_table", messages[0].Message);
                Assert.True(messages[0].Severity <= 10);
            }
        }

        [Fact]
        public void HASessionFailsOverToTheSecondaryServer()
        {
            // tests/start-mariadb.sh starts the secondary on port 3307; nothing listens on port 1.
            string ha = ProviderTests.ConnectionString + ";HASession=1;SecondaryServer=127.0.0.1;SecondaryPort=3307";
            // The primary port is swapped for one nothing listens on, so Open must go on to the
            // secondary.
            using (AseConnection connection = new AseConnection(ha.Replace("Port=3306", "Port=1")))
            {
                connection.Open();
                Assert.Equal(3307, Convert.ToInt32(new AseCommand("select @@port", connection).ExecuteScalar()));
            }
            using (AseConnection connection = new AseConnection(ha))
            using (AseConnection other = new AseConnection(ProviderTests.ConnectionString))
            {
                connection.Open();
                other.Open();
                AseCommand kill = new AseCommand("kill @id", other);
                // The session id is read on the failover connection and killed from the other one.
                kill.Parameters.Add(new AseParameter("@id", AseDbType.Integer)).Value = new AseCommand("select connection_id()", connection).ExecuteScalar();
                kill.ExecuteNonQuery();
                // The next command finds its session gone and throws AseFailoverException, after
                // which the connection already answers from the secondary, as the @@port query
                // shows.
                Assert.Throws<AseFailoverException>(() => new AseCommand("select 1", connection).ExecuteScalar());
                Assert.Equal(3307, Convert.ToInt32(new AseCommand("select @@port", connection).ExecuteScalar()));
            }
        }

        [Fact]
        public void DriverErrorsSayWhatWentWrong()
        {
            // An empty connection string fails in the driver itself, with message number 30014.
            AseException error = Assert.Throws<AseException>(() => new AseConnection("").Open());
            Assert.Equal(30014, error.Errors[0].MessageNumber);
            Assert.Contains("connection string", error.Message);
        }

        [Fact]
        public void FactoryCreatesTheProvidersPermission()
        {
            // Unrestricted is passed through; only the type of the result is checked.
            Assert.IsType<AseClientPermission>(AseClientFactory.Instance.CreatePermission(PermissionState.Unrestricted));
        }
    }
}
