/*
 * Callback signature receiving the connection, source object, method name and returned value.
 */
namespace Sybase.Data.AseClient
{
    public delegate void TraceExitEventHandler(AseConnection connection, object source, string method, object returnValue);
}
