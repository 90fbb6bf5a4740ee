/*
 * Two command states; Open is zero, so it is the default.
 */
namespace Sybase.Data.AseClient1
{
    internal enum AseCommandState
    {
        Open = 0,
        Disposed = 1
    }
}
