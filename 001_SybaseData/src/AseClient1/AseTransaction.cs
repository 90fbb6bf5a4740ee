/*
 * Wraps one transaction on an AseConnection and exposes it through IDbTransaction. Commit and
 * Rollback call into the native client on the connection handle, pass the result code to
 * CheckResult, then tell the connection the transaction is complete and drop the reference. Once
 * the reference is null, Commit and Rollback throw, and Dispose does nothing. Tracing is chosen
 * once at construction and routes enter and exit events through the connection while it is still
 * held.
 */
using System;
using System.Data;
using Sybase.Data.AseClient;
namespace Sybase.Data.AseClient1
{
    internal sealed class AseTransaction : MarshalByRefObject, IDbTransaction
    {
        /// <summary>
        /// Null means the transaction has ended; Commit, Rollback and Dispose all test it before
        /// acting.
        /// </summary>
        private AseConnection _conn;  // If TransactionComplete is called, set _conn to null;
        private bool disposed;
        internal bool _trace;

        internal AseTransaction(AseConnection conn)
        {
            _conn = conn;
            // Tracing is fixed here, so a tracer attached to the connection later does not turn it
            // on for this transaction.
            if (_conn != null && _conn._tracer != null)
            {
                _trace = true;
            }
        }

        ~AseTransaction()
        {
            // The finalizer passes false, so it never rolls back: the connection may already be
            // finalized, and only an explicit Dispose issues a rollback.
            Dispose(false);
        }

        public void Dispose()
        {
            if (_trace)
                OnTraceEnterEvent("Dispose", null);
            Dispose(true);
            GC.SuppressFinalize(this);
            if (_trace)
                OnTraceExitEvent("Dispose", null);
        }

        private void Dispose(bool disposing)
        {
            // Disposing twice returns quietly.
            if (disposed)
                return;
            if (_conn != null)
            {
                // Only a transaction that was never committed or rolled back reaches here, so an
                // explicit Dispose of an open transaction rolls it back.
                if (disposing)
                    Rollback();
            }
            // Set even when Rollback is skipped, so a second Dispose or the finalizer returns at
            // once.
            disposed = true;
        }

        // <summary>
        // Check whether the res has a error or info, if a error, throw corresponding exception
        // </summary>
        private void CheckResult(int res)
        {
            // Errors throw before info is checked, so one code never causes both an exception and
            // an info message.
            if (Unmanaged.IsTdsError(res))
            {
                AseErrorCollection errors = AseErrorCollection.GetErrors(_conn._impl);
                for (int i = 0; i < errors.errorList.Count; i++)
                {
                    AseError error = (AseError)errors.errorList[i];
                    // When any collected error has message number 30046, the connection is closed
                    // before the exception is thrown.
                    if (error.MessageNumber == 30046)
                        _conn.Close();
                }
                throw new AseException(errors);
            }
            if (Unmanaged.IsTdsInfo(res))
                _conn.OnInfoMessage(AseInfoMessageEventArgs.Create(_conn));
        }

        //*************************************
        // Implementation of IDbTransaction
        //*************************************
        #region IDbTransaction members
        /// <summary>
        /// Specifies the Connection object to associate with the transaction.
        /// </summary>
        IDbConnection IDbTransaction.Connection
        {
            get
            {
                if (_trace)
                {
                    OnTraceEnterEvent("Get: IDbTransaction.Connection", null);
                    OnTraceExitEvent("Get: IDbTransaction.Connection", _conn);
                }
                return _conn;
            }
        }

        /// <summary>
        /// Get the current connection.
        /// </summary>
        public AseConnection Connection
        {
            get
            {
                if (_trace)
                {
                    OnTraceEnterEvent("Get: Connection", null);
                    OnTraceExitEvent("Get: Connection", _conn);
                }
                return _conn;
            }
        }

        /// <summary>
        /// Get the IsolationLevel of current transaction.
        /// </summary>
        public IsolationLevel IsolationLevel
        {
            get
            {
                if (_trace)
                    OnTraceEnterEvent("Get: IsolationLevel", null);
                int transactionIso;
                int res = Unmanaged.GetTransactionIsolation(_conn.ConnectionHandle, out transactionIso);
                CheckResult(res);
                // A negative value from the native call is reported as Unspecified and never
                // indexes the map.
                if (transactionIso < 0)
                    return IsolationLevel.Unspecified;
                // The native value is used directly as the index; for example 1 yields
                // ReadCommitted and 3 yields Serializable.
                IsolationLevel isolationLevel = IsolationLevelMap[transactionIso];
                if (_trace)
                    OnTraceExitEvent("Get: IsolationLevel", isolationLevel);
                return isolationLevel;
            }
        }

        // <summary>
        // List all the IsolationLevel that Ase support.
        // <summary>
        internal static IsolationLevel[] IsolationLevelMap = {
				IsolationLevel.ReadUncommitted,
				IsolationLevel.ReadCommitted,
				IsolationLevel.RepeatableRead,
				IsolationLevel.Serializable
				};

        /// <summary>
        /// Commit current transaction
        /// </summary>
        public void Commit()
        {
            if (_trace)
                OnTraceEnterEvent("Commit", null);
            if (_conn == null)
                throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, Connection);
            int res = Unmanaged.CommitTransaction(_conn.ConnectionHandle);
            // If the commit fails, this throws before TransactionComplete and before _conn is
            // cleared, so a later Dispose still attempts a rollback.
            CheckResult(res);
            Connection.TransactionComplete();
            // The exit event is raised before _conn is cleared, because OnTraceExitEvent sends
            // nothing once _conn is null.
            if (_trace)
                OnTraceExitEvent("Commit", null);
            _conn = null;
        }

        /// <summary>
        /// Roll back current transaction
        /// </summary>
        public void Rollback()
        {
            if (_trace)
                OnTraceEnterEvent("Rollback", null);
            if (_conn == null)
                throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, Connection);
            // With a zero handle there is nothing native to roll back, but the connection is still
            // told the transaction is over.
            if (_conn.ConnectionHandle != IntPtr.Zero)
            {
                int res = Unmanaged.RollbackTransaction(_conn.ConnectionHandle);
                // We should check the ConnectionState
                if (_conn.State == ConnectionState.Open)
                    CheckResult(res);
            }
            Connection.TransactionComplete();
            if (_trace)
                OnTraceExitEvent("Rollback", null);
            _conn = null;
        }
        #endregion

        // <summary>
        // Generate a enter trace event
        // </summary>
        private void OnTraceEnterEvent(String method, params object[] parameters)
        {
            // Once the transaction has ended, _conn is null and trace events are dropped.
            if (_conn != null)
                _conn.OnTraceEnterEvent(this, method, parameters);
        }

        // <summary>
        // Generate a exit trace event
        // </summary>
        private void OnTraceExitEvent(String method, object returnValue)
        {
            if (_conn != null)
                _conn.OnTraceExitEvent(this, method, returnValue);
        }
    }
}
