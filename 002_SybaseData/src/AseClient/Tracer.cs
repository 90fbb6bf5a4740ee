namespace Sybase.Data.AseClient
{
	using System;

	/// <summary>
	/// Pluggable handler called when a traced method is entered and when it exits.
	/// </summary>
	public interface ITracer
	{

		void OnTraceEnterEvent(object source, string method, params object[] parameters);

		void OnTraceExitEvent(object source, string method, Object returnValue);
	}

    /// <summary>
    /// Forwards every event to the wrapped handler. A null handler is not checked, so the first
    /// event would throw.
    /// </summary>
    class Tracer : ITracer
    {
        ITracer _tracer;
        public Tracer(ITracer tracer)
        {
            _tracer = tracer;
        }
        #region ITracer Members

        public void OnTraceEnterEvent(object source, string method, params object[] parameters)
        {
            // The array is passed on as-is, not wrapped again as a single params element.
            _tracer.OnTraceEnterEvent(source, method, parameters);
        }

        public void OnTraceExitEvent(object source, string method, object returnValue)
        {
            _tracer.OnTraceExitEvent(source, method, returnValue);
        }

        #endregion
    }

	/// <summary>
	/// A null implementation of ITracer suitable for use within production releases.
	/// </summary>
	internal class NullTracer : ITracer
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public NullTracer()
		{
		}

		/// <summary>
		/// Handler for when a method is entered.
		/// </summary>
		/// <param name="source">The calling Class.</param>
		/// <param name="method">The method called.</param>
		/// <param name="parameters">A list of the parameters passed to the method.</param>
		public void OnTraceEnterEvent(object source, string method, params object[] parameters)
		{
			//Empty
		}

		/// <summary>
		/// Handler for when a method exits..
		/// </summary>
		/// <param name="source">The calling Class.</param>
		/// <param name="method">The method that exits.</param>
		/// <param name="returnValue">The return value of the method.</param>
		public void OnTraceExitEvent(object source, string method, Object returnValue)
		{
			//Empty
		}


	}
}
