namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Return codes of the output buffer's native writes.
    /// </summary>
    internal enum CS_RETCODE
    {
        CS_FAIL = 0,
        CS_SUCCEED = 1
    }
}
