/*
 * Wraps another ITracer and forwards each enter and exit event to it with the same source, method
 * name and arguments, adding no behaviour of its own.
 */
#region Using directives


#endregion

namespace Sybase.Data.AseClient1
{                                       
    public class Tracer : ITracer
    {
        #region Contructors
        public Tracer(ITracer tracer)
        {
            _tracer = tracer;
        }
        #endregion

        #region ITracer Members
        public void OnTraceEnterEvent(object source, string method, params object[] parameters)
        {
            _tracer.OnTraceEnterEvent(source, method, parameters);
        }

        public void OnTraceExitEvent(object source, string method, object returnValue)
        {
            _tracer.OnTraceExitEvent(source, method, returnValue);
        }
        #endregion

        #region Private members
        /// <summary>
        /// Set once by the constructor, and every event is passed on to this inner tracer.
        /// </summary>
        private ITracer _tracer;
        #endregion
    }
}
