/*
 * Enter hooks take any number of arguments; exit hooks take one return value.
 */
namespace Sybase.Data.AseClient1
{
    internal interface ITracer
    {
        void OnTraceEnterEvent(object source, string method, params object[] parameters);
        void OnTraceExitEvent(object source, string method, object returnValue);
    }
}
