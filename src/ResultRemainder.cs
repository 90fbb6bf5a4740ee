namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Quotient and remainder of one digit step, as BcdMatrix tabulates them.
    /// </summary>
    internal struct ResultRemainder
    {
        internal int result;
        internal int remainder;
    }
}
