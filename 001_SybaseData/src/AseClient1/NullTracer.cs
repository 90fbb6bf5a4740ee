/*
 * Implements ITracer with empty handlers, so trace enter and exit events are accepted and
 * discarded, and it can be passed wherever an ITracer is required.
 */
#region Using directives


#endregion

namespace Sybase.Data.AseClient1
{                                       
    public class NullTracer : ITracer
    {
        #region Contructors
        public NullTracer()
        {
        }
        #endregion

        #region ITracer Members
        public void OnTraceEnterEvent(object source, string method, params object[] parameters)
        {
        }

        public void OnTraceExitEvent(object source, string method, object returnValue)
        {
        }
        #endregion

    }
}
