using System;
using Sybase.Data.AseClient;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>The value rules that the jobs rest on, without a server.</summary>
    public class RuleTests
    {
        [Fact]
        public void AseDecimalParsesComparesAndRounds()
        {
            AseDecimal value = AseDecimal.Parse("-123.456");
            Assert.Equal("-123.456", value.ToString());
            Assert.True(value < AseDecimal.Parse("-123.455"));
            Assert.True(AseDecimal.Parse("10.50") == AseDecimal.Parse("10.5"));
            Assert.Equal("-123.46", AseDecimal.Round(value, 2).ToString());
            Assert.Equal("-123.45", AseDecimal.Truncate(value, 2).ToString());
            Assert.Equal(-123.456m, Convert.ToDecimal(value.ToDouble()));
            Assert.Throws<AseException>(() => AseDecimal.Round(value, -1));
        }

        [Fact]
        public void OpenWithWrongPasswordFailsAndStaysClosed()
        {
            AseConnection connection = new AseConnection(ProviderTests.ConnectionString.Replace("Password=ase", "Password=wrong"));
            Assert.Throws<AseException>(() => connection.Open());
            Assert.Equal(System.Data.ConnectionState.Closed, connection.State);
        }
    }
}
