/*
 * C type codes that name the layout of value buffers. Many equal the AseDbType code of the
 * matching server type: SQL_C_CHAR and Char are both 1, and SQL_C_WCHAR and UniChar are both -8.
 */
namespace Sybase.Data.AseClient
{
    /// <summary>
    /// C type codes of the buffers that hold column and parameter values.
    /// </summary>
    internal enum CTypes
    {
        SQL_C_CHAR = 1,
        SQL_C_NUMERIC = 2,
        SQL_C_LONG = 4,
        SQL_C_SHORT = 5,
        SQL_C_FLOAT = 7,
        SQL_C_DOUBLE = 8,
        /// <summary>
        /// The untyped date codes 9 to 11 exist alongside the typed 91 to 93, and only the typed
        /// ones match AseDbType Date, Time and DateTime.
        /// </summary>
        SQL_C_DATE = 9,
        SQL_C_TIME = 10,
        SQL_C_TIMESTAMP = 11,
        SQL_C_TYPE_DATE = 91,
        SQL_C_TYPE_TIME = 92,
        SQL_C_TYPE_TIMESTAMP = 93,
        SQL_C_BINARY = -2,
        SQL_C_TINYINT = -6,
        SQL_C_BIT = -7,
        SQL_C_WCHAR = -8,
        SQL_C_SSHORT = -15,
        SQL_C_SLONG = -16,
        SQL_C_USHORT = -17,
        SQL_C_ULONG = -18,
        SQL_C_SBIGINT = -25,
        SQL_C_STINYINT = -26,
        SQL_C_UBIGINT = -27,
        SQL_C_UTINYINT = -28,
        SQL_C_ASEDECIMAL = -200
    }
}
