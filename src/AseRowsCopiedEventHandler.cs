/*
 * Delegate type for handlers that receive an AseRowsCopiedEventArgs together with the sender
 * object.
 */
namespace Sybase.Data.AseClient
{
    public delegate void AseRowsCopiedEventHandler(object sender, AseRowsCopiedEventArgs e);
}
