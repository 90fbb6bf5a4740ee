namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Transaction isolation levels. Levels 1 to 6 are the server's own numbers, which
    /// AseTransaction casts directly; 0 has no name.
    /// </summary>
    public enum AseIsolationLevel
    {
        Unspecified = -1,
        ReadCommitted = 1,
        RepeatableRead = 2,
        Serializable = 3,
        TransactionSnapshot = 4,
        StatementSnapshot = 5,
        ReadonlyStatementSnapshot = 6,
        Chaos = 16
    }
}
