/*
 * Exercises connection and command features beyond plain querying, against a live server reached
 * through ProviderTests.ConnectionString. Each test opens its own connections through Open, which
 * appends extra keywords to that string, and reads single values through Scalar, so tests share
 * nothing but the server. Tables a test creates get a random name and are dropped in a finally
 * block, so a failed assertion leaves nothing behind. The editor test drives modal dialogs from a
 * Windows Forms timer, because EditValue blocks until its dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml;
using Sybase.Data.AseClient;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>The connection's and command's further jobs: pooling, tracing, asynchronous and XML execution,
    /// provider-independent code, changing database, and the design-time editors.</summary>
    public class JobTests
    {
        /// <summary>
        /// Appends extra keywords to the shared connection string and returns the connection
        /// already open; the caller owns it and must close or dispose it.
        /// </summary>
        private static AseConnection Open(string extra)
        {
            AseConnection connection = new AseConnection(ProviderTests.ConnectionString + extra);
            connection.Open();
            return connection;
        }

        private static object Scalar(AseConnection connection, string sql)
        {
            // The command is disposed after reading, but the connection stays open for the
            // caller's next call.
            using (AseCommand command = new AseCommand(sql, connection))
                return command.ExecuteScalar();
        }

        [Fact]
        public void PooledOpenReusesTheServerSession()
        {
            // A random application name gives this test a connection string, and so a pool, of its
            // own, so no session pooled by another test can be picked up; the pool holds at most
            // two sessions.
            string pooled = ";Pooling=true;Max Pool Size=2;Application Name=jobtests" + Guid.NewGuid().ToString("N").Substring(0, 8);
            AseConnection connection = Open(pooled);
            object session = Scalar(connection, "select connection_id()");
            // Close hands the session back to the pool, so the next open of the same string must
            // get the same server connection_id.
            connection.Close();
            connection = Open(pooled);
            Assert.Equal(session, Scalar(connection, "select connection_id()"));
            connection.Close();
            // With pooling off a new login is made, so its session id must differ from the pooled
            // one.
            AseConnection unpooled = Open(";Pooling=false");
            Assert.NotEqual(session, Scalar(unpooled, "select connection_id()"));
            unpooled.Close();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TracingReportsOpenAndCommands(bool enabled)
        {
            // The bool is written as True or False, so each case turns tracing on or off.
            AseConnection connection = new AseConnection(ProviderTests.ConnectionString + ";EnableTracing=" + enabled);
            List<string> calls = new List<string>();
            // Each entry is the method name, prefixed by whether the sender is this connection, so
            // an event from another sender shows up as a "?" entry and fails the Contains checks.
            connection.TraceEnter += (sender, source, method, parameters) => calls.Add((sender == connection ? "enter " : "? ") + method);
            connection.TraceExit += (sender, source, method, value) => calls.Add((sender == connection ? "exit " : "? ") + method);
            connection.Open();
            // When tracing is off this only rules out both entries; the Assert.Empty at the end
            // covers the execute and close that follow the Clear.
            Assert.Equal(enabled, calls.Contains("enter Open") && calls.Contains("exit Open"));
            // Cleared so the next check sees only the calls made by Scalar, not those of Open.
            calls.Clear();
            Scalar(connection, "select 1");
            Assert.Equal(enabled, calls.Contains("enter ExecuteScalar") && calls.Contains("exit ExecuteScalar"));
            connection.Close();
            if (!enabled)
                Assert.Empty(calls);
        }

        [Fact]
        public void AsynchronousExecutionEndsWithTheResults()
        {
            using (AseConnection connection = Open(""))
            {
                // A two-row union whose first value must be 7; the second row is read but its
                // value is not checked.
                AseCommand command = new AseCommand("select 7 union all select 8", connection);
                // Begin returns a handle; End blocks until the reader is ready and must be given
                // that same handle.
                IAsyncResult pending = command.BeginExecuteReader();
                using (AseDataReader reader = command.EndExecuteReader(pending))
                {
                    Assert.True(reader.Read());
                    Assert.Equal(7, Convert.ToInt32(reader.GetValue(0)));
                    Assert.True(reader.Read());
                    Assert.False(reader.Read());
                }
                // The name starts with a letter and carries 12 hex digits of a new Guid, so runs
                // do not collide.
                string table = "a" + Guid.NewGuid().ToString("N").Substring(0, 12);
                new AseCommand("create table " + table + " (id int)", connection).ExecuteNonQuery();
                try
                {
                    // One insert with three value lists, so EndExecuteNonQuery must report 3
                    // affected rows.
                    command = new AseCommand("insert into " + table + " values (1), (2), (3)", connection);
                    pending = command.BeginExecuteNonQuery();
                    Assert.Equal(3, command.EndExecuteNonQuery(pending));
                }
                finally
                {
                    new AseCommand("drop table " + table, connection).ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void FactoryObjectsRunAQueryAndAFill()
        {
            // Everything is built through the factory and used only through the Db base types, as
            // provider-independent code would.
            DbProviderFactory factory = AseClientFactory.Instance;
            DbConnectionStringBuilder builder = factory.CreateConnectionStringBuilder();
            // Passing the string through the builder checks that it parses and rebuilds a string
            // the connection can open with.
            builder.ConnectionString = ProviderTests.ConnectionString;
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = builder.ConnectionString;
                connection.Open();
                DbCommand command = factory.CreateCommand();
                command.Connection = connection;
                // With @n bound to 41 the server returns 42, which shows the parameter reaches it
                // with its value.
                command.CommandText = "select @n + 1";
                DbParameter parameter = factory.CreateParameter();
                parameter.ParameterName = "@n";
                parameter.DbType = DbType.Int32;
                parameter.Value = 41;
                command.Parameters.Add(parameter);
                Assert.Equal(42, Convert.ToInt32(command.ExecuteScalar()));

                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = factory.CreateCommand();
                adapter.SelectCommand.Connection = connection;
                adapter.SelectCommand.CommandText = "select 1 as id, 'one' as name";
                // The builder is attached to the adapter, but Fill runs only the select command.
                DbCommandBuilder commands = factory.CreateCommandBuilder();
                commands.DataAdapter = adapter;
                DataTable table = new DataTable();
                // Fill returns the number of rows added: one for the single-row select.
                Assert.Equal(1, adapter.Fill(table));
                Assert.Equal("one", table.Rows[0]["name"]);
            }
        }

        [Fact]
        public void ChangeDatabaseMovesTheConnection()
        {
            using (AseConnection connection = Open(""))
            {
                // The starting database is saved so the connection can be moved back before it is
                // disposed.
                string first = connection.Database;
                // asetest2 must exist on the server; both the Database property and the server's
                // database() must follow the change.
                connection.ChangeDatabase("asetest2");
                Assert.Equal("asetest2", connection.Database);
                Assert.Equal("asetest2", Scalar(connection, "select database()"));
                connection.ChangeDatabase(first);
                Assert.Equal(first, connection.Database);
            }
        }

        [Fact]
        public void XmlReaderReadsXmlText()
        {
            // The query returns the XML document as one string value, which ExecuteXmlReader
            // parses.
            using (AseConnection connection = Open(""))
            using (XmlReader reader = new AseCommand("select '<rows><row id=\"1\">one</row></rows>'", connection).ExecuteXmlReader())
            {
                // ReadToFollowing passes the rows element and stops on row;
                // ReadElementContentAsString then reads its text.
                Assert.True(reader.ReadToFollowing("row"));
                Assert.Equal("1", reader.GetAttribute("id"));
                Assert.Equal("one", reader.ReadElementContentAsString());
            }
        }

        // Opens the editor that a designer finds on the property, sets the dialog's text box and presses the named button from a timer.
        private static object EditInDialog(object component, string property, object value, string text, string button)
        {
            // The editor is the UITypeEditor the property descriptor declares, found the way a
            // designer finds it.
            UITypeEditor editor = (UITypeEditor)TypeDescriptor.GetProperties(component)[property].GetEditor(typeof(UITypeEditor));
            // This timer ticks on the thread's message loop, which the modal dialog keeps running
            // while EditValue blocks; every 100 ms it checks whether a form has opened yet.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count == 0)
                    return;
                timer.Stop();
                // The last open form is taken to be the dialog just shown.
                Form form = Application.OpenForms[Application.OpenForms.Count - 1];
                // Every text box gets the text before any button is pressed, so OK reads the new
                // value.
                foreach (Control control in form.Controls)
                {
                    if (control is TextBox)
                        control.Text = text;
                }
                foreach (Control control in form.Controls)
                {
                    if (control is Button && control.Text == button)
                        ((Button)control).PerformClick();
                }
            };
            timer.Start();
            try
            {
                return editor.EditValue(null, null, value);
            }
            finally
            {
                // Disposed in finally, so an editor that throws leaves no timer ticking into the
                // next call.
                timer.Dispose();
            }
        }

        [Fact]
        public void DesignTimeEditorsReturnTheDialogsText()
        {
            AseConnection connection = new AseConnection();
            // OK returns the typed text; Cancel returns the value passed in, unchanged.
            Assert.Equal("Data Source=edited", EditInDialog(connection, "ConnectionString", "Data Source=old", "Data Source=edited", "OK"));
            Assert.Equal("Data Source=old", EditInDialog(connection, "ConnectionString", "Data Source=old", "Data Source=edited", "Cancel"));
            // CommandText has its own editor, checked here only with OK.
            Assert.Equal("select 2", EditInDialog(new AseCommand(), "CommandText", "select 1", "select 2", "OK"));
        }
    }
}
