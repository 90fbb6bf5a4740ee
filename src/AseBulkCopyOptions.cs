/*
 * Flags for AseBulkCopy. Each named value is a distinct power of two, so options combine with
 * bitwise OR, and Default (0) sets none.
 */
namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Options of AseBulkCopy, combined as flags.
    /// </summary>
    [System.Flags]
    public enum AseBulkCopyOptions
    {
        Default = 0,
        KeepIdentity = 1,
        CheckConstraints = 2,
        TableLock = 4,
        KeepNulls = 8,
        FireTriggers = 16,
        UseInternalTransaction = 32,
        EnableBulkLoad_0 = 64,
        EnableBulkLoad_1 = 128,
        EnableBulkLoad_2 = 256
    }
}
