/*
 * Delegate type of AseConnection's InfoMessage event; the connection passes itself as the sender.
 */
namespace Sybase.Data.AseClient
{
    public delegate void AseInfoMessageEventHandler(object sender, AseInfoMessageEventArgs e);
}
