namespace Sybase.Data.AseClient
{
    /// <summary>
    /// SQL type codes. Codes that share a value with an interval code are written under the
    /// interval name, as the callers do (SQL_CODE_YEAR for char, SQL_CODE_HOUR for int, ...).
    /// </summary>
    internal enum SqlTypesDefines
    {
        SQL_UNKNOWN_TYPE = 0,
        SQL_CODE_YEAR = 1,
        SQL_CODE_MONTH = 2,
        SQL_CODE_DAY = 3,
        SQL_CODE_HOUR = 4,
        SQL_CODE_MINUTE = 5,
        SQL_CODE_SECOND = 6,
        SQL_CODE_YEAR_TO_MONTH = 7,
        SQL_CODE_DAY_TO_HOUR = 8,
        SQL_CODE_DAY_TO_MINUTE = 9,
        SQL_CODE_HOUR_TO_SECOND = 12,
        SQL_TYPE_DATE = 91,
        SQL_TYPE_TIME = 92,
        SQL_TYPE_TIMESTAMP = 93,
        SQL_LONGVARCHAR = -1,
        SQL_BINARY = -2,
        SQL_VARBINARY = -3,
        SQL_LONGVARBINARY = -4,
        SQL_BIGINT = -5,
        SQL_TINYINT = -6,
        SQL_BIT = -7,
        SQL_WCHAR = -8,
        SQL_WVARCHAR = -9,
        SQL_WLONGVARCHAR = -10,
        SQL_ASEDECIMAL = -200,
        SQL_NCHAR = -201,
        SQL_NVARCHAR = -202,
        SQL_MONEY = -203,
        SQL_SMALLMONEY = -204,
        SQL_SMALLDATETIME = -205,
        SQL_UBIGINT = -206,
        SQL_UINTEGER = -207,
        SQL_USMALLINT = -208,
        SQL_ASETIMESTAMP = -210
    }
}
