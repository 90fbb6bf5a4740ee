namespace Sybase.Data.AseClient
{
    /// <summary>
    /// TDS user types
    /// </summary>
    internal enum TdsUserTypes
    {
        /// <summary>
        /// CHAR.
        /// </summary>
        CHAR = 1,

        /// <summary>
        /// BINARY.
        /// </summary>
        BINARY = 3,

        /// <summary>
        /// VARBINARY.
        /// </summary>
        VARBINARY = 4,

        /// <summary>
        /// NUMERIC.
        /// </summary>
        NUMERIC = 10,

        /// <summary>
        /// NCHAR.
        /// </summary>
        NCHAR = 24,

        /// <summary>
        /// DECIMAL.
        /// </summary>
        DECIMAL = 26,

        /// <summary>
        /// UNICHAR.
        /// </summary>
        UNICHAR = 34,

        /// <summary>
        /// UNIVARCHAR.
        /// </summary>
        UNIVARCHAR = 35,

        /// <summary>
        /// UNITEXT.
        /// </summary>
        UNITEXT = 36,

        /// <summary>
        /// LONGCHAR.
        /// </summary>
        LONGCHAR = 60
    }
}
