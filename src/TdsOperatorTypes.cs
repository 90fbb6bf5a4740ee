namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Aggregate operator types of a compute (alt) format.
    /// </summary>
    internal enum TdsOperatorTypes
    {
        TDS_ALT_COUNT = 0x4B,
        TDS_ALT_SUM = 0x4D,
        TDS_ALT_AVG = 0x4F,
        TDS_ALT_MIN = 0x51,
        TDS_ALT_MAX = 0x52
    }
}
