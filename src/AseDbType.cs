namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Server data types of parameters and columns. The values are the SQL type codes that
    /// SqlTypesDefines uses, since AseBulkCopy and DeriveParameters cast one into the other.
    /// </summary>
    public enum AseDbType
    {
        Unsupported = 0,
        Char = 1,
        Numeric = 2,
        Decimal = 3,
        Integer = 4,
        SmallInt = 5,
        Real = 7,
        Double = 8,
        VarChar = 12,
        Date = 91,
        Time = 92,
        DateTime = 93,
        Text = -1,
        Binary = -2,
        VarBinary = -3,
        Image = -4,
        BigInt = -5,
        TinyInt = -6,
        Bit = -7,
        UniChar = -8,
        UniVarChar = -9,
        Unitext = -10,
        NChar = -201,
        NVarChar = -202,
        Money = -203,
        SmallMoney = -204,
        SmallDateTime = -205,
        UnsignedBigInt = -206,
        UnsignedInt = -207,
        UnsignedSmallInt = -208,
        TimeStamp = -210
    }
}
