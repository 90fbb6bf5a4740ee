/*
 * Wraps one native server connection and tracks its state, its current transaction and what the
 * pool must reset before the connection is reused. Open builds the native handle, either from the
 * connection string's properties or from properties looked up in an LDAP directory, and then marks
 * the state Open. Most operations check _state: several steps tolerate the initial Connecting
 * state and skip native result checks while in it. Native return codes go through CheckResult,
 * which turns errors into exceptions and then forwards the code to the owning connection. Close,
 * Dispose, the finalizer and the idle timer all end in Close, which reports the loss to the pool
 * manager and releases the native handles.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Timers;
using System.EnterpriseServices;

namespace Sybase.Data.AseClient
{
	internal sealed class AseConnectionImpl
	{
		/// <summary>
		/// Native connection status codes returned by Unmanaged.GetConnectionStatus; ReturnToPool
		/// casts the raw integer to this enum.
		/// </summary>
		private enum STATUS
		{
			DISCONNECTED = 0,
			CONNECTING,
			CONNECTED,
			DISCONNECTING,
			FATAL_ERROR
		}

		/// <summary>
		/// Source of every option read here (enlist, decimal handling, idle timeout, LDAP URL and
		/// service, pool and protocol settings), and of the TDS property arrays passed to the
		/// native open.
		/// </summary>
		internal ConnectionProperties _connectionString; // connection string
		/// <summary>
		/// IntPtr.Zero means no native connection exists; ReturnToPool and Close test for it, and
		/// Close sets it back to zero once the handle is destroyed.
		/// </summary>
		internal nint _connectionHandle = IntPtr.Zero; // native connection handle
		/// <summary>
		/// Starts as Connecting rather than Closed, so ChangeDatabase is ignored and transactions
		/// and isolation changes skip result checks until Open succeeds.
		/// </summary>
		private System.Data.ConnectionState _state = System.Data.ConnectionState.Connecting; // state of the underlying connection
		/// <summary>
		/// Non-null while a local transaction is active; a second begin is refused, and Cleanup
		/// rolls it back before pooling.
		/// </summary>
		private AseTransaction _inTransaction; // transaction for this connection
		private bool _disposed;
		/// <summary>
		/// When set, the pool's GetConnection disposes this connection instead of handing it out
		/// again.
		/// </summary>
		internal bool _badConnection;
		/// <summary>
		/// Set when a transaction begins with an explicit isolation level, so Cleanup restores the
		/// pool's default level.
		/// </summary>
		private bool _changedIsolationLevel;
		/// <summary>
		/// Last database switched to through ChangeDatabase; Cleanup compares it with the pool's
		/// database.
		/// </summary>
		private string _changedDatabase;
		private nint _dsMgrHandle = IntPtr.Zero; // dir.srv. handle
		/// <summary>
		/// Distributed transaction this connection joined; Guid.Empty means none, and the pool
		/// compares it with the caller's COM+ transaction before reuse.
		/// </summary>
		private System.Guid _transactionId = System.Guid.Empty;
		public bool bPutBackToPool = true;
		/// <summary>
		/// Lets the pool's LostConnection decrement its live count only once for this connection,
		/// however often the loss is reported.
		/// </summary>
		internal bool _lossRecorded;
		/// <summary>
		/// Created only when a positive idle timeout is configured; otherwise the idle-timer
		/// members stay null and ConnTimerEnabled does nothing.
		/// </summary>
		private System.Timers.Timer _connTimer = null;
		private ElapsedEventHandler _evtTimerDispose = null;
		internal DriverStatistics _statObj = null;
		private int _sortOrder = 0;
		internal bool _enlist;
		internal bool _useAseDecimal;
		private AseConnection _conn;

		internal AseConnectionImpl(ConnectionProperties connectionProperties)
		{
			// save connection string
			_connectionString = connectionProperties;
			// Enlistment in distributed transactions defaults to on unless the property is present
			// and not true.
			_enlist = GetBooleanProperty(ConnectionProperties._enlist, true);
			_useAseDecimal = GetBooleanProperty(ConnectionProperties._useAseDecimal, false);
			// Set connection timer
			string idleTimeout = _connectionString.GetValue(ConnectionProperties._idleTimeout);
			int iIdleTimeout = 0;
			if (idleTimeout != null)
			{
				try
				{
					// The property is in seconds and the timer takes milliseconds, so "30" becomes
					// 30000.
					iIdleTimeout = int.Parse(idleTimeout) * 1000;
				}
				catch
				{
					// A value that is not an integer disables the idle timer instead of failing
					// construction.
					iIdleTimeout = 0;
				}
			}
			// initiate data for idle timeout functionality if applicable
			if (iIdleTimeout > 0)
			{
				this._connTimer = new System.Timers.Timer();
				this._connTimer.Interval = iIdleTimeout;
				this._connTimer.Enabled = false;
				// A one-shot timer: it fires once per enable, and TimerDispose then tries to
				// discard the idle connection.
				this._connTimer.AutoReset = false;
				this._evtTimerDispose = new System.Timers.ElapsedEventHandler(this.TimerDispose);
			}
		}

		/// <summary>
		/// Returns the given default when the property is absent; otherwise only a case-insensitive
		/// "true" or "1" gives true, so "yes" or "0" give false.
		/// </summary>
		private bool GetBooleanProperty(String properties, bool val)
		{
			String valStr = _connectionString.GetValue(properties);
			if (valStr != null)
			{
				if ((valStr.ToLower(System.Globalization.CultureInfo.CurrentCulture).CompareTo("true") == 0) || (valStr == "1"))
				{
					val = true;
				}
				else
				{
					val = false;
				}
			}
			return val;
		}

		/// <summary>
		/// Asks the native layer whether the connection is still usable and syncs _state from it; a
		/// native Connecting status returns false and leaves _state unchanged.
		/// </summary>
		internal bool ReturnToPool()
		{
			if (this.ConnectionHandle == (IntPtr)0)
			{
				return false;
			}
			STATUS status = (STATUS)Unmanaged.GetConnectionStatus(this.ConnectionHandle);
			switch (status)
			{
				case STATUS.CONNECTED:
					this._state = System.Data.ConnectionState.Open;
					return true;
				case STATUS.DISCONNECTED:
				case STATUS.DISCONNECTING:
				case STATUS.FATAL_ERROR:
					this._state = System.Data.ConnectionState.Closed;
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Enabling the timer also attaches TimerDispose, and disabling detaches it, so the handler
		/// runs only while the connection sits idle in the pool.
		/// </summary>
		internal bool ConnTimerEnabled
		{
			get
			{
				if (this._connTimer == null)
				{
					return false;
				}
				return this._connTimer.Enabled;
			}
			set
			{
				if (this._connTimer != null)
				{
					this._connTimer.Enabled = value;
					if (value)
						this._connTimer.Elapsed += this._evtTimerDispose;
					else
						this._connTimer.Elapsed -= this._evtTimerDispose;
				}
			}
		}

		internal int SortOrder
		{
			set
			{
				this._sortOrder = value;
			}
			get
			{
				return this._sortOrder;
			}
		}

		/// <summary>
		/// Finalizer path: disposes without the managed flag and swallows driver exceptions.
		/// </summary>
		~AseConnectionImpl()
		{
			try
			{
				// not referenced, destroy it
				this.Dispose(false);
			}
			catch (AseException)
			{
				//eat it
			}
		}

		internal AseConnection RealConnection
		{
			get
			{
				return this._conn;
			}
			set
			{
				this._conn = value;
			}
		}

		internal bool Disposed
		{
			get { return _disposed; }
		}

		internal void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposing flag does not change the work; both paths close the connection, and
		/// _disposed is set only after Close returns, so a Close that throws leaves the object
		/// undisposed.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			Close(); // close the connection

			_disposed = true;
		}

		/// <summary>
		/// Runs on a timer thread once the idle timeout elapses; it disposes only if the pool
		/// manager reports the connection was actually removed.
		/// </summary>
		internal void TimerDispose(Object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				bool removed = AseConnectionPoolManager.LostConnection(this);
				if (removed)
					this.Dispose(false);
			}
			catch (AseException)
			{
				//eat it
			}
		}

		internal String ConnectionString
		{
			get
			{
				return _connectionString.FullString;
			}
		}

		internal IntPtr ConnectionHandle
		{
			get
			{
				return _connectionHandle;
			}
		}

		internal IntPtr DSManagerHandle
		{
			get
			{
				return _dsMgrHandle;
			}
		}

		/// <summary>
		/// Ignored once disposed or while still connecting; it throws if the connection is
		/// otherwise not open, and a null name does nothing.
		/// </summary>
		internal void ChangeDatabase(System.String database)
		{
			if (_disposed)
			{
				return;
			}
			// Just ignore it if it is connecting
			if (_state == System.Data.ConnectionState.Connecting)
			{
				return;
			}
			// If it isn't connected and not connecting, throw an exception
			if (_state != System.Data.ConnectionState.Open)
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, null);
			}

			if (database != null)
			{
				int res = Unmanaged.ChangeDatabase(this.ConnectionHandle, database);
				CheckResult(res, false);
				// Recorded only after the native switch succeeds, so Cleanup can switch a pooled
				// connection back to the pool's database.
				this._changedDatabase = database;
			}
		}

		internal System.String GetDatabase()
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException("AseConnectionImpl");
			}

			if (_state != System.Data.ConnectionState.Open)
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, null);
			}

			// The native call fills a 512-character buffer with the current database name.
			StringBuilder database = new StringBuilder(512);
			int res = Unmanaged.GetDatabase(this.ConnectionHandle, database, database.Capacity);
			CheckResult(res, false);
			string databaseName = database.ToString();
			if (RealConnection != null)
				this.RealConnection.OldConnection._database = databaseName;
			return databaseName;
		}

		internal void Open()
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException("AseConnectionImpl");
			}
			//
			// If the connection is open already, just return, else
			// opens the connection.
			//
			if ((_state != System.Data.ConnectionState.Open))
			{
				if (this.ConnectionString == null)
				{
					throw new AseException(DriverMsgNumber.ERR_CONNECTION_PROP, null);
				}
				//
				// Create a TDS connection.
				//
				String[] propNames;
				String[] propValues;
				int propCount;

				int LDAPStringSize = 1024;

				// The native handle is created, and the password flag applied to it, before the
				// creation result is checked.
				int res = Unmanaged.CreateConnection(out _connectionHandle);

				if (_connectionString.GetIsPassword())
				{
					Unmanaged.SetIsPassword_Unmanaged(ConnectionHandle, true);
				}

				CheckResult(res, false);

				// A directory URL switches to the LDAP path, where the server's connection
				// properties come from the directory rather than from the connection string.
				String dsurl = _connectionString.GetValue(ConnectionProperties._dsurl);
				if (dsurl != null)
				{
					_connectionString.getTdsProperties(out propNames, out propValues, out propCount);
					Unmanaged.CreateDSManager(this.ConnectionHandle, out _dsMgrHandle);
					res = Unmanaged.OpenLDAP(ConnectionHandle, DSManagerHandle, propNames, propValues, propCount, dsurl);
					CheckLdapResult(res);

					String dsCurrentServiceName = _connectionString.GetValue(ConnectionProperties._dsServiceName);
					if (dsCurrentServiceName != null)
					{
						dsCurrentServiceName = dsCurrentServiceName.Trim();
					}

					// Clears the data source names property before the directory lookup.
					_connectionString.SetValue(ConnectionProperties._datasourceNames, "");

					// With no service name configured, the directory must hold exactly one server:
					// more than one throws as ambiguous, one is used, and none leaves the name
					// empty so the no-server error below is thrown.
					if ((dsCurrentServiceName == null) || (dsCurrentServiceName.Length == 0))
					{
						int nNumOfServers;

						Unmanaged.GetNumOfLDAPServers(DSManagerHandle, out nNumOfServers);

						if (nNumOfServers >= 1)
						{
							if (nNumOfServers > 1)
								throw new AseException(DriverMsgNumber.ERR_AMBIGUOUS_SERVERS, null);

							String[] LDAPServerNames;
							LDAPServerNames = new String[nNumOfServers];

							StringBuilder[] LDAPServerBuff;
							LDAPServerBuff = new StringBuilder[nNumOfServers];

							int i;
							for (i = 0; i < nNumOfServers; i++)
							{
								// Each name is read into a 1024-character buffer, the size also
								// passed to the native reader.
								LDAPServerBuff[i] = new StringBuilder(LDAPStringSize);
							}


							nint LDAPServerResPtr = IntPtr.Zero;
							Unmanaged.GetLDAPServers(DSManagerHandle, out LDAPServerResPtr);
							for (int k = 0; k < nNumOfServers; k++)
							{
								Unmanaged.GetLDAPServer(LDAPServerResPtr, LDAPServerBuff[k], LDAPStringSize);
								LDAPServerNames[k] = LDAPServerBuff[k].ToString();
							}
							LDAPServerResPtr = IntPtr.Zero;
							dsCurrentServiceName = LDAPServerNames[0];
						}
					}

					if ((dsCurrentServiceName != null) && (dsCurrentServiceName.Length != 0))
					{
						String[] LDAPPropNames = null;
						String[] LDAPPropValues = null;
						int nNumOfprops;

						// The chosen service must have at least one property in the directory, or
						// the open fails with no server found.
						Unmanaged.GetNumOfLDAPProperties(DSManagerHandle, dsCurrentServiceName, out nNumOfprops);

						if (nNumOfprops >= 1)
						{
							LDAPPropNames = new String[nNumOfprops];
							LDAPPropValues = new String[nNumOfprops];

							StringBuilder[] LDAPPropNameBuff;
							LDAPPropNameBuff = new StringBuilder[nNumOfprops];

							StringBuilder[] LDAPPropValueBuff;
							LDAPPropValueBuff = new StringBuilder[nNumOfprops];

							int j;
							for (j = 0; j < nNumOfprops; j++)
							{
								LDAPPropNameBuff[j] = new StringBuilder(LDAPStringSize);
								LDAPPropValueBuff[j] = new StringBuilder(LDAPStringSize);
							}


							nint LDAPpropResPtr = IntPtr.Zero;
							Unmanaged.LoadLDAPProperties(DSManagerHandle, dsCurrentServiceName, out LDAPpropResPtr);
							for (int i = 0; i < nNumOfprops; i++)
							{
								Unmanaged.LoadLDAPProperty(LDAPpropResPtr, LDAPPropNameBuff[i], LDAPPropValueBuff[i], LDAPStringSize);
								LDAPPropNames[i] = LDAPPropNameBuff[i].ToString();
								LDAPPropValues[i] = LDAPPropValueBuff[i].ToString();
							}
						}
						else
						{
							throw new AseException(DriverMsgNumber.ERR_LDAP_NO_SRV_FOUND, null);
						}


						// Opens with the directory's property names and values instead of the
						// connection string's; true tells CheckResult this is an open, so a
						// failover result is not thrown here.
						res = Unmanaged.OpenConnection(this.ConnectionHandle, LDAPPropNames, LDAPPropValues, nNumOfprops);
						CheckResult(res, true);
					}
					else
					{
						throw new AseException(DriverMsgNumber.ERR_LDAP_NO_SRV_FOUND, null);
					}
				}
				else
				{
					//
					// Open a TDS connection.
					//
					_connectionString.getTdsProperties(out propNames, out propValues, out propCount);
					res = Unmanaged.OpenConnection(this.ConnectionHandle, propNames, propValues, propCount);
					CheckResult(res, true);
				}

				// Reached only when every step succeeded; any exception above leaves _state as it
				// was.
				_state = System.Data.ConnectionState.Open;
			}
		}

		/// <summary>
		/// Serialized on this instance so a timer-driven dispose and a caller's close cannot
		/// release the handle at the same time.
		/// </summary>
		internal void Close()
		{
			lock (this) {
				GC.SuppressFinalize(this);
				Exception closeException = null;
				int res;
				AseConnectionPoolManager.LostConnection(this);
				if (ConnectionHandle != (IntPtr)0)
				{
					if (this._state == System.Data.ConnectionState.Open)
					{
						try
						{
							// The native close is attempted only for an open connection; a failure
							// is held in closeException so the handle is still destroyed and
							// rethrown only afterwards.
							res = Unmanaged.CloseConnection(this.ConnectionHandle);
							CheckResult(res, false);
						}
						catch (Exception e)
						{
							//
							// commit to close database connection anyway.
							//
							closeException = e;
						}
						_state = System.Data.ConnectionState.Closed;
					}

					if (_statObj != null)
					{
						this._statObj.SetStatisticsStatus(this.ConnectionHandle, false);
					}

					res = Unmanaged.DestroyConnection(this.ConnectionHandle);
					// Zeroed before the destroy result is checked, so even if that check throws, a
					// later Close skips the native steps.
					this._connectionHandle = IntPtr.Zero;
					// The directory manager handle is destroyed whether or not the LDAP path
					// created one.
					Unmanaged.DestroyDSMgr(DSManagerHandle);
					CheckResult(res, false);
				}
				_state = System.Data.ConnectionState.Closed;
				if (closeException != null)
				{
					throw closeException;
				}
			}
		}

		// This method should be used by the connection pool.
		internal void Cleanup(System.String database, System.Data.IsolationLevel isolationLevel)
		{
			// First, rollback any transaction that it might have left behind.
			if (this._inTransaction != null)
			{
				// Any transaction left open by the previous owner is rolled back before the
				// connection is pooled.
				this._inTransaction.Rollback();
				_inTransaction = null; // it is abort, set it to null so not to TransactionComplete() again.
			}

			// Cleanup database name
			if (_changedDatabase != null && _changedDatabase != database)
			{
				// Restores the pool's database only when the previous owner switched to a
				// different one.
				ChangeDatabase(database);
				_changedDatabase = null;
			}
			// Cleanup isolation level
			if (this._changedIsolationLevel)
			{
				// Reverts the level set by a BeginTransaction overload to the level the pool
				// recorded.
				this.SetIsolationLevel(isolationLevel);
				this._changedIsolationLevel = false;
			}

			// No owner anymore
			this.RealConnection = null;
		}

		// Transaction is used by other classes in the same package
		internal AseTransaction Transaction
		{
			get
			{
				return _inTransaction;
			}
		}

		internal AseTransaction BeginTransaction()
		{
			return _BeginTransaction();
		}

		private AseTransaction _BeginTransaction()
		{
			if (_disposed)
			{
				throw new System.ObjectDisposedException("AseConnectionImpl");
			}

			if ((this._state != System.Data.ConnectionState.Open) && (this._state != System.Data.ConnectionState.Connecting))
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, null);
			}

			if (this._inTransaction != null)
			{
				throw new AseException(DriverMsgNumber.ERR_GLOBAL_TRAN_IN_PROGRESS, null);
			}

			// The transaction object is registered before the native begin, so if checking the
			// result throws on an open connection it is removed again.
			this._inTransaction = new AseTransaction(this._conn);

			int res = Unmanaged.BeginTransaction(this.ConnectionHandle);
			// While still Connecting, the native result is not checked and the transaction stays
			// registered.
			if(this._state == System.Data.ConnectionState.Open )
			{
				try
				{
					CheckResult(res, false);
				}
				catch
				{
					this._inTransaction = null;
					throw;
				}
			}

			return _inTransaction;
		}

		internal AseTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
		{
			return this._BeginTransaction(isolationLevel);
		}

		private AseTransaction _BeginTransaction(System.Data.IsolationLevel isolationLevel)
		{
			// Chaos is rejected before any state check, so it fails even on a disposed or closed
			// connection.
			if (isolationLevel == System.Data.IsolationLevel.Chaos)
			{
				throw new AseException("Isolation level Chaos currently is not supported.");
			}

			if (_disposed)
			{
				throw new System.ObjectDisposedException("AseConnectionImpl");
			}

			if ((this._state != System.Data.ConnectionState.Open) && (this._state != System.Data.ConnectionState.Connecting))
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, null);
			}

			SetIsolationLevel(isolationLevel);
			// Marked even if the following begin fails, so Cleanup still resets the level.
			this._changedIsolationLevel = true;

			return this.BeginTransaction();
		}


		internal AseTransaction BeginTransaction(AseIsolationLevel isolationLevel)
		{
			return this._BeginTransaction(isolationLevel);
		}

		private AseTransaction _BeginTransaction(AseIsolationLevel isolationLevel)
		{
			if (isolationLevel == AseIsolationLevel.Chaos)
			{
				throw new AseException("Isolation level Chaos currently is not supported.");
			}

			if (_disposed)
			{
				throw new System.ObjectDisposedException("AseConnectionImpl");
			}

			if ((this._state != System.Data.ConnectionState.Open) && (this._state != System.Data.ConnectionState.Connecting))
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, null);
			}

			SetIsolationLevel(isolationLevel);
			this._changedIsolationLevel = true;

			return this.BeginTransaction();
		}

		private void SetIsolationLevel(System.Data.IsolationLevel isolationLevel)
		{
			// The position of the level in IsolationLevelMap is the native level code sent; a
			// level not in the map sends nothing.
			for (int i = 0; i < AseTransaction.IsolationLevelMap.Length; i++)
			{
				if (AseTransaction.IsolationLevelMap[i] == isolationLevel)
				{
					int res = Unmanaged.SetTransactionIsolation(this.ConnectionHandle, i);

					// Before the connection is open the native result is ignored.
					if (_state != System.Data.ConnectionState.Open)
						break;

					CheckResult(res, false);
					return;
				}
			}
		}

		private void SetIsolationLevel(AseIsolationLevel isolationLevel)
		{
			for (int i = 0; i < AseTransaction.AseIsolationLevelMap.Length; i++)
			{
				if (AseTransaction.AseIsolationLevelMap[i] == isolationLevel)
				{
					// Unlike the other overload, the enum's own numeric value is passed; the map
					// lookup only decides whether anything is sent.
					int res = Unmanaged.SetTransactionIsolation(this.ConnectionHandle, (int)isolationLevel);

					if (_state != System.Data.ConnectionState.Open)
						break;

					CheckResult(res, false);
					return;
				}
			}
		}

		internal System.Guid GetTransactionId()
		{
			return this._transactionId;
		}

		internal void ResetTransactionId()
		{
			this._transactionId = System.Guid.Empty;
		}

		/// <summary>
		/// Joins the ambient COM+ transaction only if enlistment is on, no transaction is recorded
		/// yet and the caller's context is transactional; the recorded id lets the pool match this
		/// connection to that transaction later.
		/// </summary>
		internal void EnlistDistributedTransaction()
		{
			//If _enlist is True and TransactionId is NULL and
			//it is inside a transaction.
			if (this._enlist && (GetTransactionId() == System.Guid.Empty))
			{
				bool isInTrans = System.EnterpriseServices.ContextUtil.IsInTransaction;
				if (isInTrans)
				{
					ITransaction transaction = (ITransaction)System.EnterpriseServices.ContextUtil.Transaction;
					this._transactionId = System.EnterpriseServices.ContextUtil.TransactionId;
					EnlistDistributedTransaction(transaction);
				}
			}
		}

		internal void EnlistDistributedTransaction(ITransaction transaction)
		{
			// A null transaction does nothing; the pool calls this with null when returning a
			// connection to its list.
			if (transaction == null)
			{
				return;
			}
			//First check the _enlist value
			if (!this._enlist)
			{
				return;
			}

			String protocolName = this._connectionString.GetValue(ConnectionProperties._dTCProtocolNames);
			String oleName = "ole";
			int res = 0;

			// A protocol setting of "ole", in any letter case, enlists through OLE directly; any
			// other value, or none, goes through the XA bridge in the named library.
			if (protocolName != null && protocolName.ToLower().Equals(oleName))
			{
				res = Unmanaged.OleEnlistTransaction(this.ConnectionHandle, transaction);
			}
			else
			{
				String xaDLLName = "sybdrvado20.dll";
				res = Unmanaged.OleToXAEnlistTransaction(this.ConnectionHandle, xaDLLName, transaction);
			}
			CheckResult(res, true);
		}

		// internal method used by AseTransaction to set transaction to null
		// after commit or rollback.
		internal void TransactionComplete()
		{
			if (this._inTransaction == null)
			{
				throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, null);
			}

			this._inTransaction = null;
		}

		/// <summary>
		/// Non-failover errors always throw AseException after collecting the server messages; a
		/// failover result throws AseFailoverException only outside an open, and in every
		/// non-throwing case the code is also passed to the owning connection's own check.
		/// </summary>
		private void CheckResult(int res, bool forOpen)
		{
			AseErrorCollection msgs = null;
			if (Unmanaged.IsTdsError(res))
			{
				//Check to see if it is a failover error.
				if (!Unmanaged.IsTdsFailover(res))
				{
					msgs = AseErrorCollection.GetErrors(this);
					for (int n = 0; n < msgs.errorList.Count; n++)
					{
						AseError err = (AseError)msgs.errorList[n];
						// When any collected message has this number, the owning connection is
						// closed before the exception is thrown.
						if (err.MessageNumber == 30046)
						{
							RealConnection.Close();
						}
					}
					throw new AseException(msgs);
				}

				if (!forOpen)
				{
					throw new AseFailoverException(AseErrorCollection.GetErrors(this));
				}
			}

			if (RealConnection != null)
				RealConnection.OldConnection.CheckResult(res, forOpen);
		}

		/// <summary>
		/// Directory-service errors are collected separately from server messages and thrown at
		/// once.
		/// </summary>
		private void CheckLdapResult(int res)
		{
			if (Unmanaged.IsTdsError(res))
			{
				throw new AseException(AseErrorCollection.GetDSErrors(this));
			}
		}
	}
}
