/*
 * Checks that a connection can take its server from a directory entry instead of a server address.
 * One query opens the connection and runs a query. A second asks for a service name the directory
 * lacks and expects Open to throw an AseException with message number 30025.
 */
using System;
using System.Data.Common;
using Sybase.Data.AseClient;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>Connections through the LDAP directory that tests/start-slapd.sh starts.</summary>
    public class DirectoryTests
    {
        private static string DirectoryConnectionString(string extra)
        {
            DbConnectionStringBuilder login = new DbConnectionStringBuilder { ConnectionString = ProviderTests.ConnectionString };
            // User ID and Password are copied from ProviderTests.ConnectionString, and no server
            // address is given. The extra text is appended as it is, so any caller passing options
            // must start it with a semicolon.
            return "DSURL=ldap://127.0.0.1:3389/ou=servers,dc=asetest;User ID=" + login["User ID"] + ";Password=" + login["Password"] + ";Enlist=false" + extra;
        }

        [Fact]
        public void DirectoryEntryGivesTheServer()
        {
            using (AseConnection connection = new AseConnection(DirectoryConnectionString("")))
            {
                connection.Open();
                using (AseCommand command = new AseCommand("select 1 + 1", connection))
                    Assert.Equal(2, Convert.ToInt32(command.ExecuteScalar()));
            }
            AseConnection unknown = new AseConnection(DirectoryConnectionString(";DSServiceName=nosuchserver"));
            AseException error = Assert.Throws<AseException>(() => unknown.Open());
            Assert.Equal(30025, error.Errors[0].MessageNumber);
        }
    }
}
