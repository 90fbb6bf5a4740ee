/*
 * Runs each basic provider job against a live server, with a table made fresh for each test. xUnit
 * builds a new instance per test method, so the constructor opens the connection, creates a
 * randomly named table and loads two rows: id 1 with every value, id 2 with only its key. Dispose
 * drops the table and closes the connection. The Execute and Scalar helpers run single statements
 * on that one connection, so each test works in one open session, including any transaction it
 * starts. ConnectionString is also read by the other test classes.
 */
using System;
using System.Data;
using Sybase.Data.AseClient;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>One test per job of the provider, run against MariaDB through the stand-in native library.</summary>
    public class ProviderTests : IDisposable
    {
        /// <summary>
        /// Taken from the ASE_TEST_CONNECTION environment variable when it is set, otherwise from
        /// this local default.
        /// </summary>
        internal static readonly string ConnectionString = Environment.GetEnvironmentVariable("ASE_TEST_CONNECTION")
            ?? "Data Source=127.0.0.1;Port=3306;Database=asetest;User ID=ase;Password=ase;Enlist=false";

        private readonly AseConnection _connection = new AseConnection(ConnectionString);
        /// <summary>
        /// A new random name per instance, so tests never share a table; the leading letter keeps
        /// it a valid identifier.
        /// </summary>
        private readonly string _table = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public ProviderTests()
        {
            _connection.Open();
            Execute("create table " + _table + " (id int not null primary key, name varchar(40) null, amount decimal(10,2) null, created datetime null)");
            // Row 2 holds null in every nullable column, which the reader test checks; several
            // tests count on exactly these two rows.
            Execute("insert into " + _table + " values (1, 'one', 12.50, '2024-03-05 10:20:30'), (2, null, null, null)");
        }

        public void Dispose()
        {
            // if exists keeps Dispose from throwing when the table is already gone.
            Execute("drop table if exists " + _table);
            _connection.Close();
        }

        private int Execute(string sql)
        {
            // Returns the affected-row count; the command is disposed but the shared connection
            // stays open.
            using (AseCommand command = new AseCommand(sql, _connection))
                return command.ExecuteNonQuery();
        }

        private object Scalar(string sql)
        {
            using (AseCommand command = new AseCommand(sql, _connection))
                return command.ExecuteScalar();
        }

        [Fact]
        public void ReaderReturnsRowsAndNulls()
        {
            using (AseCommand command = new AseCommand("select id, name, amount, created from " + _table + " order by id", _connection))
            using (AseDataReader reader = command.ExecuteReader())
            {
                // All four table columns, in select order.
                Assert.Equal(4, reader.FieldCount);
                Assert.Equal("name", reader.GetName(1));
                Assert.True(reader.Read());
                Assert.Equal(1, reader.GetInt32(0));
                Assert.Equal("one", reader.GetString(1));
                // The decimal(10,2) column comes back as a System.Decimal, and 12.50m equals
                // 12.5m, since decimal equality ignores trailing zeros.
                Assert.Equal(12.50m, reader.GetDecimal(2));
                Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), reader.GetDateTime(3));
                Assert.True(reader.Read());
                // In row 2, null columns report IsDBNull, and GetValue returns DBNull.Value.
                Assert.True(reader.IsDBNull(1));
                Assert.Equal(DBNull.Value, reader.GetValue(2));
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void NonQueryCountsRowsAndScalarReadsFirstValue()
        {
            // The update has no where clause, so both seeded rows match and the count is 2.
            Assert.Equal(2, Execute("update " + _table + " set name = 'x'"));
            // Convert.ToInt32 accepts whatever integer type count(*) comes back as.
            Assert.Equal(2, Convert.ToInt32(Scalar("select count(*) from " + _table + " where name = 'x'")));
        }

        [Fact]
        public void ParametersAreSentWithTheCommand()
        {
            using (AseCommand command = new AseCommand("insert into " + _table + " (id, name) values (@id, @name)", _connection))
            {
                command.Parameters.Add(new AseParameter("@id", AseDbType.Integer)).Value = 3;
                // The value holds an apostrophe, and the read-back below checks that it is stored
                // unchanged.
                command.Parameters.Add(new AseParameter("@name", AseDbType.VarChar, 40)).Value = "it's three";
                Assert.Equal(1, command.ExecuteNonQuery());
            }
            Assert.Equal("it's three", Scalar("select name from " + _table + " where id = 3"));
            // Parameters without a name are named by their position.
            using (AseCommand command = new AseCommand("insert into " + _table + " (id, name) values (@p0, @p1)", _connection))
            {
                // The first parameter added becomes @p0 and the second @p1, counting from zero.
                command.Parameters.Add(new AseParameter()).Value = 4;
                command.Parameters.Add(new AseParameter()).Value = "four";
                Assert.Equal(1, command.ExecuteNonQuery());
            }
            Assert.Equal("four", Scalar("select name from " + _table + " where id = 4"));
        }

        [Fact]
        public void StoredProcedureReturnsOutputParameter()
        {
            // Dropped first, so a procedure left by an earlier run cannot make the create fail.
            Execute("drop procedure if exists " + _table + "_count");
            // The procedure counts rows with id at or above minimum and returns the count through
            // its out parameter.
            Execute("create procedure " + _table + "_count(in minimum int, out total int) select count(*) into total from " + _table + " where id >= minimum");
            using (AseCommand command = new AseCommand(_table + "_count", _connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                // With minimum 2, only row 2 of the two seeded rows qualifies, so total must be 1.
                command.Parameters.Add(new AseParameter("@minimum", AseDbType.Integer)).Value = 2;
                AseParameter total = command.Parameters.Add(new AseParameter("@total", AseDbType.Integer));
                // Output direction makes the server's value appear in total.Value after the
                // command runs.
                total.Direction = ParameterDirection.Output;
                command.ExecuteNonQuery();
                Assert.Equal(1, Convert.ToInt32(total.Value));
            }
            Execute("drop procedure " + _table + "_count");
        }

        [Fact]
        public void TransactionCommitKeepsAndRollbackUndoes()
        {
            // The delete runs inside the transaction, so the rollback must bring row 1 back and
            // leave the count at 2.
            AseTransaction transaction = _connection.BeginTransaction();
            using (AseCommand command = new AseCommand("delete from " + _table + " where id = 1", _connection, transaction))
                command.ExecuteNonQuery();
            transaction.Rollback();
            Assert.Equal(2, Convert.ToInt32(Scalar("select count(*) from " + _table)));

            transaction = _connection.BeginTransaction();
            using (AseCommand command = new AseCommand("delete from " + _table + " where id = 1", _connection, transaction))
                command.ExecuteNonQuery();
            // Commit keeps the delete, leaving one row.
            transaction.Commit();
            Assert.Equal(1, Convert.ToInt32(Scalar("select count(*) from " + _table)));
        }

        [Fact]
        public void ServerErrorRaisesAseException()
        {
            // A table that does not exist must raise AseException, with at least one entry in
            // Errors and the table name in the message.
            AseException error = Assert.Throws<AseException>(() => Execute("select * from " + _table + "_missing"));
            Assert.NotEmpty(error.Errors);
            Assert.Contains(_table + "_missing", error.Message);
        }

        /// <summary>
        /// The same copy runs with the default options and with EnableBulkLoad_1.
        /// </summary>
        [Theory]
        [InlineData(AseBulkCopyOptions.Default)]
        [InlineData(AseBulkCopyOptions.EnableBulkLoad_1)]
        public void BulkCopyWritesTableRows(AseBulkCopyOptions options)
        {
            // The columns follow the names and order of the destination table.
            DataTable rows = new DataTable();
            rows.Columns.Add("id", typeof(int));
            rows.Columns.Add("name", typeof(string));
            rows.Columns.Add("amount", typeof(decimal));
            rows.Columns.Add("created", typeof(DateTime));
            rows.Rows.Add(10, "ten", 1.25m, new DateTime(2020, 1, 2));
            rows.Rows.Add(11, DBNull.Value, -2.5m, DBNull.Value);
            // A time before 1900 keeps its day.
            rows.Rows.Add(12, "twelve", 0m, new DateTime(1899, 12, 31, 18, 0, 0));
            // A deleted row has no values to copy and is left out.
            DataRow deleted = rows.Rows.Add(13, "thirteen", 0m, DBNull.Value);
            // AcceptChanges first makes the row Unchanged, so Delete marks it Deleted instead of
            // removing it from the collection.
            deleted.AcceptChanges();
            deleted.Delete();
            // The third argument is null, so no outside transaction is given.
            using (AseBulkCopy bulk = new AseBulkCopy(_connection, options, null))
            {
                bulk.DestinationTableName = _table;
                bulk.WriteToServer(rows);
            }
            Assert.Equal("ten", Scalar("select name from " + _table + " where id = 10"));
            Assert.Equal(-2.5m, Scalar("select amount from " + _table + " where id = 11"));
            // A time of day before 1900 must read back exactly, with its day.
            Assert.Equal(new DateTime(1899, 12, 31, 18, 0, 0), Scalar("select created from " + _table + " where id = 12"));
            // Two seeded rows plus rows 10, 11 and 12 make 5; the deleted row 13 is not there.
            Assert.Equal(5, Convert.ToInt32(Scalar("select count(*) from " + _table)));
        }

        [Fact]
        public void BulkCopyStopsOnAbortAndRollsBackAFailedCopy()
        {
            // Row 20 is new, but row 1 already exists, so its insert breaks the primary key.
            DataTable rows = new DataTable();
            rows.Columns.Add("id", typeof(int));
            rows.Rows.Add(20);
            rows.Rows.Add(1);
            // A failing row rolls back the internal transaction: the row before it is undone, and
            // the connection takes a new transaction.
            using (AseBulkCopy bulk = new AseBulkCopy(_connection, AseBulkCopyOptions.UseInternalTransaction, null))
            {
                bulk.DestinationTableName = _table;
                // The duplicate key fails the copy, which raises AseException.
                Assert.Throws<AseException>(() => bulk.WriteToServer(rows));
            }
            // Beginning and committing a transaction shows the connection accepts one again;
            // nothing runs in it, so the commit changes no data.
            _connection.BeginTransaction().Commit();
            // Row 20 came before the failing row and must have been undone.
            Assert.Equal(0, Convert.ToInt32(Scalar("select count(*) from " + _table + " where id = 20")));
            // A progress handler that sets Abort stops a copy that has no transaction.
            using (AseBulkCopy bulk = new AseBulkCopy(_connection, AseBulkCopyOptions.Default, null))
            {
                bulk.DestinationTableName = _table;
                // NotifyAfter 1 raises AseRowsCopied after the first row, where the handler stops
                // the copy.
                bulk.NotifyAfter = 1;
                bulk.AseRowsCopied += (sender, e) => e.Abort = true;
                bulk.WriteToServer(rows);
            }
            // Row 20 is written before the abort and stays, while row 1 is never sent, so no
            // duplicate-key error is raised and max(id) is 20.
            Assert.Equal(20, Convert.ToInt32(Scalar("select max(id) from " + _table)));
        }

        [Fact]
        public void DataAdapterFillsAndUpdates()
        {
            AseDataAdapter adapter = new AseDataAdapter();
            adapter.SelectCommand = new AseCommand("select id, name from " + _table + " order by id", _connection);
            AseCommandBuilder builder = new AseCommandBuilder();
            // The attached builder lets Update produce insert and update commands from the select.
            builder.DataAdapter = adapter;
            DataTable table = new DataTable();
            Assert.Equal(2, adapter.Fill(table));
            table.Rows[0]["name"] = "changed";
            table.Rows.Add(5, "five");
            // One changed row and one added row, so Update returns 2.
            Assert.Equal(2, adapter.Update(table));
            Assert.Equal("changed", Scalar("select name from " + _table + " where id = 1"));
            Assert.Equal("five", Scalar("select name from " + _table + " where id = 5"));
            // The keys of a table in another database are looked up there, on an open or a closed
            // connection, which is left as it was; a key column missing from the select list gives
            // no key, on every call.
            Execute("create table asetest2." + _table + " (a int not null, b int not null, name varchar(10), primary key (a, b))");
            try
            {
                // The shared open connection and a new, closed, unpooled one; each must end in the
                // state it started in.
                foreach (AseConnection connection in new[] { _connection, new AseConnection(ConnectionString + ";Pooling=false") })
                {
                    ConnectionState state = connection.State;
                    // Builds a new command builder over a select with the given columns from the
                    // table in asetest2, on the connection of this pass.
                    Func<string, AseCommandBuilder> builderFor = columns =>
                    {
                        AseCommandBuilder other = new AseCommandBuilder();
                        other.DataAdapter = new AseDataAdapter();
                        other.DataAdapter.SelectCommand = new AseCommand("select " + columns + " from asetest2." + _table, connection);
                        return other;
                    };
                    // The two key columns form the where clause; their parameters are numbered
                    // after those for the three columns being set.
                    Assert.EndsWith("WHERE ( a = @p4 ) AND ( b = @p5 )", builderFor("a, b, name").GetUpdateCommand().CommandText);
                    Assert.Equal(state, connection.State);
                    AseCommandBuilder partial = builderFor("a, name");
                    // b is not selected, so the key is incomplete; the second call checks that it
                    // fails again.
                    Assert.Throws<MissingPrimaryKeyException>(() => partial.GetUpdateCommand());
                    Assert.Throws<MissingPrimaryKeyException>(() => partial.GetUpdateCommand());
                    Assert.Equal(state, connection.State);
                }
                // Looking up keys in asetest2 must not change the shared connection's current
                // database.
                Assert.Equal("asetest", _connection.Database);
            }
            finally
            {
                // Dropped in finally, so a failed assertion leaves no table in the other database.
                Execute("drop table asetest2." + _table);
            }
        }
    }
}
