namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Represents the Error code for error messages occurred at the server.
    /// </summary>
    internal enum ServerMsgNumber
    {
        /// <summary>
        /// Matched against the error number the server reports, so the value must stay 3958.
        /// </summary>
        ERR_TRANSACTION_ROLLED_BACK = 3958
    }
}
