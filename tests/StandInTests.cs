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
                    Assert.Equal(3, new AseCommand("insert into " + table + " values (1, 'apple'); insert into " + table + " values (2, 'pear'), (3, 'plum')", connection).ExecuteNonQuery());
                    using (AseDataReader reader = new AseCommand("select id, name from " + table + " order by id; select count(*) from " + table, connection).ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("apple", reader.GetString(1));
                        Assert.True(reader.NextResult());
                        Assert.True(reader.Read());
                        Assert.Equal(3, Convert.ToInt32(reader.GetValue(0)));
                        Assert.False(reader.NextResult());
                    }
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
                new AseCommand("drop table if exists no_such_table", connection).ExecuteNonQuery();
                Assert.Single(messages);
                Assert.Equal(1051, messages[0].MessageNumber);
                Assert.Contains("no_such_table", messages[0].Message);
                Assert.True(messages[0].Severity <= 10);
            }
        }

        [Fact]
        public void DriverErrorsSayWhatWentWrong()
        {
            AseException error = Assert.Throws<AseException>(() => new AseConnection("").Open());
            Assert.Equal(30014, error.Errors[0].MessageNumber);
            Assert.Contains("connection string", error.Message);
        }

        [Fact]
        public void FactoryCreatesTheProvidersPermission()
        {
            Assert.IsType<AseClientPermission>(AseClientFactory.Instance.CreatePermission(PermissionState.Unrestricted));
        }
    }
}
