/*
 * Callback signature receiving the connection, source object, method name and call arguments.
 */
namespace Sybase.Data.AseClient
{
    public delegate void TraceEnterEventHandler(AseConnection connection, object source, string method, object[] parameters);
}
