using System;
using Sybase.Data.AseClient;
using Xunit;

namespace Sybase.Data.AseClient.Tests
{
    /// <summary>The rules and error paths that the jobs rest on.</summary>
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
            // A System.Decimal keeps all its digits and its scale.
            Assert.Equal("-123.456", new AseDecimal(-123.456m).ToString());
            Assert.True(new AseDecimal(-123.456m) == value);
            // Floor moves a negative value down only where it has a fraction.
            Assert.Equal("-124", AseDecimal.Floor(value).ToString());
            Assert.Equal("-5", AseDecimal.Floor(AseDecimal.Parse("-5.00")).ToString());
            Assert.Equal("-1", AseDecimal.Floor(AseDecimal.Parse("-0.50")).ToString());
            // A value with fewer digits than its precision keeps its digits in place.
            Assert.Equal("5.3", AseDecimal.Round(AseDecimal.Parse("5.25").ToAseDecimal(10, 2), 1).ToString());
            // The point stays the decimal point under a culture that writes a comma.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(-123.456m, Convert.ToDecimal(value.ToDouble()));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            Assert.Throws<AseException>(() => AseDecimal.Round(value, -1));
        }

        [Fact]
        public void OpenWithWrongPasswordFailsAndStaysClosed()
        {
            AseConnection connection = new AseConnection(ProviderTests.ConnectionString.Replace("Password=ase", "Password=wrong"));
            Assert.Throws<AseException>(() => connection.Open());
            Assert.Equal(System.Data.ConnectionState.Closed, connection.State);
            // A connection string set after an open is the one the next open logs in with, and the
            // pool of the former string goes on logging in with that one.
            string pooled = ProviderTests.ConnectionString + ";Application Name=rules";
            connection = new AseConnection(pooled);
            connection.Open();
            connection.Close();
            connection.ConnectionString = ProviderTests.ConnectionString.Replace("Password=ase", "Password=other");
            Assert.Throws<AseException>(() => connection.Open());
            using (AseConnection first = new AseConnection(pooled))
            using (AseConnection second = new AseConnection(pooled))
            {
                first.Open();
                second.Open();
            }
        }

        [Fact]
        public void BulkLoadWritesFixedWidthColumns()
        {
            using (AseConnection connection = new AseConnection(ProviderTests.ConnectionString))
            {
                connection.Open();
                string table = "b" + Guid.NewGuid().ToString("N").Substring(0, 12);
                System.Data.DataTable rows = new System.Data.DataTable();
                string columns = "";
                for (int i = 1; i <= 8; i++)
                {
                    columns += "b" + i + " bit not null" + (i == 1 ? " default 1, " : ", ");
                    rows.Columns.Add("b" + i, typeof(bool));
                }
                rows.Columns.Add("c", typeof(string));
                rows.Columns.Add("bin", typeof(byte[]));
                rows.Columns.Add("tail", typeof(int));
                rows.Columns.Add("d", typeof(double));
                // Eight bit columns share one byte; a short value must not shorten the next row's
                // value, and an empty char takes the width of one space. A row's bit replaces the
                // default, a bit column left out takes its default in every row, and a double goes
                // into a decimal column.
                rows.Rows.Add(true, false, true, false, false, false, false, true, "ab", new byte[] { 1, 2 }, 7, 1.5);
                rows.Rows.Add(false, false, false, false, false, false, false, false, "xyz12", new byte[] { 1, 2, 3, 4 }, 8, -2.25);
                rows.Rows.Add(true, true, true, true, true, true, true, true, "", new byte[] { 9 }, 9, 0.0);
                new AseCommand("create table " + table + " (" + columns + "c char(5) not null, bin binary(4) not null, tail int not null, d decimal(6,2) not null, b9 bit not null default 1)", connection).ExecuteNonQuery();
                try
                {
                    using (AseBulkCopy bulk = new AseBulkCopy(connection, AseBulkCopyOptions.EnableBulkLoad_1, null))
                    {
                        bulk.DestinationTableName = table;
                        bulk.WriteToServer(rows);
                    }
                    string result = "";
                    using (AseDataReader reader = new AseCommand("select concat(b1+0, b2+0, b3+0, b4+0, b5+0, b6+0, b7+0, b8+0, ' ', c,  ' ', hex(bin), ' ', tail, ' ', d, ' ', b9+0) from " + table + " order by tail", connection).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result += reader.GetString(0) + ";";
                        }
                    }
                    Assert.Equal("10100001 ab 01020000 7 1.50 1;00000000 xyz12 01020304 8 -2.25 1;11111111  09000000 9 0.00 1;", result);
                }
                finally
                {
                    new AseCommand("drop table " + table, connection).ExecuteNonQuery();
                }
            }
        }
    }
}
