using System;
using System.IO;
using System.Data;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.EnterpriseServices;
using Microsoft.Win32;
using Sybase.Data.AseClient;


namespace Sybase.Data.AseClient1
{
	#region AseConnection
	internal sealed class AseConnection: Component, IDbConnection, ICloneable,ITracer
	{
		#region Private Constants
		private int _timeout = DefaultTimeout;
		#endregion
		
		#region Private Datamembers
		private Sybase.Data.AseClient.AseConnection _thisConnection;
		private int _lifetime = 0;
		private DateTime _startTime;
		private ArrayList childCommands = new ArrayList();
		private bool _caseSensitive = false;
		private int _sortOrder = 0;		
		private long _pConnCount = 0;
		#endregion

		#region variable decelaration for metadata used in AseCommand.cs,AseConnectionPool.cs

		internal long _connCount = -1;
		internal string _database;
		internal bool _disposed = false;
		internal bool _inTrace = false;
		internal ConnectionState _state = ConnectionState.Closed;
		internal bool _isCmdDisposeOpt = false;
		internal bool _pingServer = false;
		internal bool _enlist = false;
		internal ConnectionProperties _connectionString = new ConnectionProperties();
		internal DriverStatistics _statObj = new DriverStatistics();
		internal AseConnectionImpl _impl = null;
		internal bool _cleanPooledConnections = true;

		#endregion

		private bool _namedParameters = true;

		#region tracing

		internal ITracer _tracer = null;
		private bool _traceAdded = false;
		private bool _enableTracing = false;

		internal void EnableTracing()
		{
			// Tracing follows the EnableTracing connection property that was parsed from the
			// connection string. The handlers are attached only once, because _traceAdded stays
			// set.
			if (_enableTracing)
			{
				this._tracer = new Tracer(_thisConnection);
				if (!_traceAdded)
				{
					TraceEnter += new TraceEnterEventHandler(_thisConnection.oldConnection_TraceEnter);
					TraceExit += new TraceExitEventHandler(_thisConnection.oldConnection_TraceExit);
					_traceAdded = true;
				}
			}
			else
				this._tracer = null;
		}

		/// <summary>
		/// Allows for older connection to use newer API.
		/// </summary>
		internal void oldConnection_TraceEnter(AseConnection connection, object source, string method, object[] parameters)
		{
			_tracer.OnTraceEnterEvent(source, method, parameters);
		}

		/// <summary>
		/// Allows for older connection to use newer API.
		/// </summary>
		/// <param name="source">The original source of the event</param>
		/// <param name="method">The name of the method that fired the event</param>
		/// <param name="returnValue">The result of the method</param>
		internal void oldConnection_TraceExit(AseConnection connection, object source, string method, object returnValue)
		{
			_tracer.OnTraceExitEvent(source, method, returnValue);
		}
   
		#endregion

		#region static constructors

		static AseConnection() 
		{
			// Runs once per AppDomain before any use of the type. A version mismatch makes every
			// later use of the type fail with a TypeInitializationException.
			CheckVersion();
		}
		
		#endregion

		#region AseConnection Constructor

		public AseConnection(Sybase.Data.AseClient.AseConnection realConnection)
		{
			_thisConnection = realConnection;
            EnableTracing();
		}

		public AseConnection(Sybase.Data.AseClient.AseConnection realConnection, string connectionString)
		{
			_thisConnection = realConnection;
			ConnectionString = connectionString;
            EnableTracing();
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			throw new NotSupportedException();
		}

		#endregion

		~AseConnection()
		{
		}

		/// <summary>
		/// Gets the public connection object.
		/// </summary>
		/// <value>The AseConnection</value>
		internal Sybase.Data.AseClient.AseConnection ThisConnection
		{
			get { return _thisConnection; }
		}

		/// <summary> 
		/// Gets this connection object.
		/// </summary>
		/// <value>The AseConnection</value>
		internal AseConnection OldConnection
		{
			get { return this; }
		}

		internal AseConnectionImpl ImplConnection
		{
			get { return _impl; }
		}

		#region Dispose and KillChildren

		protected override void Dispose(bool disposing)
		{

			// Closes through the disposing flag. From the finalizer path the session is therefore
			// not returned to the pool.
			if (_state != ConnectionState.Closed)
			{
				Close(disposing);
			}
			if (disposing)
			{				
				// Child commands are disposed only when the CleanPooledConnections property allows
				// it (it is on by default).
				if (_cleanPooledConnections)
				{
					KillChildren(true);
				}
 
				GC.SuppressFinalize(this);
			}
			base.Dispose(disposing);
			_disposed = true;
		}

		internal void KillChildren(bool disposing) 
		{
			while(childCommands.Count > 0) 
			{
				AseCommand cmd = (AseCommand)childCommands[0];
				if (disposing) 
				{
					if (cmd != null)
					{
						cmd.Dispose();
					}
					childCommands.Remove(cmd);
				}
			}
		}
		#endregion

		#region DriverVersion

		public static string DriverVersion
		{

			get 
			{
				Assembly thisAssembly = Assembly.GetExecutingAssembly();
				AssemblyName assemName = thisAssembly.GetName();
				Version ver = assemName.Version;
				return ver.ToString();
			}
		}
		#endregion
		#region NamedParameters

		/// <summary>
		/// Get/Set whether parameters in a query 
		/// should be treated by name
		/// (same as introducing a Parameter Marker)
		/// </summary>		
		public bool NamedParameters
		{
			get
			{
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Get: NamedParameters", null);
                    _tracer.OnTraceExitEvent(this, "Get: NamedParameters", _namedParameters);
                }
                return _namedParameters;
			}

			set
			{
                if (_tracer != null)
                    _tracer.OnTraceEnterEvent(this, "Set: NamedParameters", value);
                _namedParameters = value;
                if (_tracer != null)
                    _tracer.OnTraceExitEvent(this, "Set: NamedParameters", null);
			}
		}

		#endregion

		/// <summary>
		/// Registers the driver library for distributed transactions in the MSDTC XA DLL key
		/// </summary>
		/// <param name="sybdrv">Name of the library, typically "sybdrvado20.dll"</param>
		/// <example>
		///   AseConnection.Register("sybdrvado20.dll");
		/// </example>
		public static void Register(string sybdrv) 
		{
			RegistryKey locMachRegKey = Registry.LocalMachine;
			// Opening the subkey for writing needs rights to HKLM. A missing key makes this a
			// silent no-op, and any error while writing is ignored.
			locMachRegKey = locMachRegKey.OpenSubKey(
				@"SOFTWARE\Microsoft\MSDTC\XADLL", true);
			if (locMachRegKey == null)
				return;
			try 
			{
				string exePath = Application.ExecutablePath;
				int last = exePath.LastIndexOf("\\");
				if (-1 != last) 
				{
					// The driver is registered as sitting in the application's own executable
					// directory, whether or not the file is actually there.
					string exeRootPath = exePath.Substring(0, last);
					string drvPath = exeRootPath + "\\" + sybdrv;
					locMachRegKey.SetValue(sybdrv, drvPath);
				}
			}
			catch (Exception) {} // Swallow any registry error
			finally
			{
				locMachRegKey.Close();
			}
		}

		/// <summary>
		/// This function is a check to ensure that the managed library has the same 
		/// version information as the matching unmanaged library.
		/// </summary>
		private static void CheckVersion() 
		{
			StringBuilder sb = new StringBuilder(50);
			Unmanaged.AseGetDriverVersion(sb, sb.Capacity);

			// .NET version of the managed DLL
			string driverVer = DriverVersion; 

			// local, explode
			string[] dotnetVnum = driverVer.Split('.');

			// unmanaged strings use similar strings
			string[] unmanagedVnum = sb.ToString().Split('.');
					
			// The major and minor parts must match exactly. The build of the native library may be
			// newer but never older, so 3.2.10 against a loaded 3.2.12 passes, and 3.2.12 against
			// 3.2.10 throws. Each string needs at least three dot-separated parts.
			if (dotnetVnum[0].CompareTo(unmanagedVnum[0].ToString()) != 0) // They must be equal - any version newer cannot use the old library! 
			{
				throw new AseException("Major Version Mismatch - sybdrvado20.dll. Expecting major version '" + dotnetVnum[0] + "'. Loaded version " + unmanagedVnum[0] + ".");
			}
			if (dotnetVnum[1].CompareTo(unmanagedVnum[1].ToString()) != 0) // They must be equal - any version newer cannot use the old library! 
			{
				throw new AseException("Minor Version Mismatch - sybdrvado20.dll. Expecting minor version '" + dotnetVnum[1] + "'. Loaded version " + unmanagedVnum[1] + ".");
			}
			int dotnetBnum = int.Parse(dotnetVnum[2]); // Build number this managed library expects
			int unmanagedBnum = int.Parse(unmanagedVnum[2]); // This will be what was loaded on the current system.
			if(unmanagedBnum < dotnetBnum) // The loaded library must be at least the expected build
			{
				throw new AseException("Build number Mismatch - sybdrvado20.dll. Expecting build number greater than or equal to '" + dotnetVnum[2] + "'. Loaded build number " + unmanagedVnum[2] + ".");
			}
		}

		#region RegisterCommand, UnregisterCommand, SetSecurity
		internal void RegisterCommand(AseCommand command) 
		{
			childCommands.Add(command);
		}
		
		internal void UnregisterCommand(AseCommand command) 
		{
			// The command is closed before it is removed from the list, so it no longer holds
			// resources on this connection.
			command.Close(true);
			childCommands.Remove(command);
		}
		
		#endregion

		#region Properties for metadata datamembers

		internal IntPtr ConnectionHandle 
		{
			get 
			{
				if (_impl == null) 
				{
					return IntPtr.Zero;
				}
				return _impl._connectionHandle;
			}
		}

		internal string Language
		{
			get
			{
				string lang= null;
				if (_connectionString != null)
				{
					lang = _connectionString.GetValue(ConnectionProperties._languageNames);
				} 
				// An empty or missing language in the connection string falls back to the current
				// culture.
				if (lang == null	|| lang.Length == 0)
				{
					lang = GetDefaultLanguage();
				}
				return lang;
			} 	
		}

		internal static string GetDefaultLanguage() 
		{
			// Takes the first word of the culture's English name and lowercases it. For example,
			// "English (United States)" becomes "english".
			string lang = CultureInfo.CurrentCulture.EnglishName;
			int found = lang.IndexOf(' '); 
			if (found > -1) 
			{
				lang = lang.Substring(0, found);
			}
			return lang.ToLower();
		}
		#endregion

		#region ConnectionString

		[
		Category("Data"),
		Editor(
		typeof(Sybase.Data.AseClient.ConnectionStringEditor), 
		typeof(UITypeEditor))
		]
		public string ConnectionString
		{

			get 
			{
                if (_tracer != null)
                    _tracer.OnTraceEnterEvent(this, "Get: ConnectionString", null);
                String cnnStr = _connectionString.FullString;
                if (_tracer != null)
                    _tracer.OnTraceExitEvent(this, "Get: ConnectionString", cnnStr);
                return cnnStr;
	        }
				
			set 
			{
				    if (_tracer != null)
				    	_tracer.OnTraceEnterEvent(this, "Set: ConnectionString", value);
				    // The string cannot change while the connection is open. Database, timeout and
				    // the option flags are all re-read from the new string.
				    if (_state == ConnectionState.Open) 
				    {
				    	throw new AseException(DriverMsgNumber.ERR_ALREADY_CONNECTED, ThisConnection);
				    }
				    // The new string gets properties of its own, so a pool made for the former
				    // string keeps the properties it was made with.
				    _connectionString = new ConnectionProperties();
				    _connectionString.FullString = value;
				    if (value != null) 
				    {
				    	_database = _connectionString.GetValue(ConnectionProperties._databaseNames);

				    	string timeout = _connectionString.GetValue(ConnectionProperties._timeoutNames);
				    	if (timeout != null)
				    	{
                            // The timeout is parsed with the current culture and throws on
                            // non-numeric text. When it is absent, the current timeout is written
                            // back into the string so that FullString always carries it.
                            _timeout = int.Parse(timeout, NumberFormatInfo.CurrentInfo);

				    	} 
				    	else
				    	{
				    		_connectionString.SetValue(ConnectionProperties._timeoutNames, _timeout.ToString(NumberFormatInfo.CurrentInfo));
				    	}

				    	string namedParam = _connectionString.GetValue(ConnectionProperties._namedParametersNames);
				    	if (namedParam != null)
				    	{
				    		// bool.Parse accepts only "true" or "false" (any case) and throws on
				    		// anything else, unlike GetBooleanProperty, which also accepts "1".
				    		_namedParameters = bool.Parse(namedParam);
				    	}

				    	string lifetime = _connectionString.GetValue(ConnectionProperties._lifetime);
				    	if (lifetime != null)
				    		try
				    		{
				    			// An unparsable lifetime falls back to 0, which turns lifetime
				    			// expiry off.
				    			_lifetime = int.Parse(lifetime);
				    		}
				    		catch
				    		{
				    			_lifetime = 0;
				    		}

				    	_isCmdDisposeOpt = GetBooleanProperty(ConnectionProperties._asecommandDisposeOptional, false);
				    	_pingServer = GetBooleanProperty(ConnectionProperties._pingServerNames, false);
				    	_enlist = GetBooleanProperty(ConnectionProperties._enlist, true);
				    	_enableTracing = GetBooleanProperty(ConnectionProperties._enableTracing, false);
				    	_cleanPooledConnections = GetBooleanProperty(ConnectionProperties._cleanPooledConnections, true);
				    }
				    if (_tracer != null)
				    	_tracer.OnTraceExitEvent(this, "Set: ConnectionString", null);
			}
		}

		/// <summary>
		/// Returns the boolean value of "properties" in the connection string, or "val" if it is not set.
		/// </summary>
		/// <param name="properties"> The property names to look up
		/// </param>
		/// <param name="val"> The default value
		/// </param>
		/// <returns> true if properties = "true" (not case sensitive) or "1", false otherwise.  </returns>
		private bool GetBooleanProperty (string properties, bool val)
		{
			string b = _connectionString.GetValue(properties);
			if (b != null) 
			{
				// Any value other than "true" or "1" counts as false, including an empty string.
				// The default applies only when the property is absent.
				if ( b.ToLower(CultureInfo.CurrentCulture).CompareTo("true") == 0 || b == "1") 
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
		/// Gets a value that indicates the connection timeout in seconds.
		/// </summary>
		/// <value>The connection timeout.</value>
		[
		DefaultValue(AseConnection.DefaultTimeout)
		]
		public int ConnectionTimeout
		{
			get
			{
				if (_tracer != null)
					_tracer.OnTraceEnterEvent(this, "Get: ConnectionTimeout", null);
				if (_disposed)
				{
					throw new ObjectDisposedException("AseConnection");
				}
				if (_tracer != null)
					_tracer.OnTraceExitEvent(this, "Get: ConnectionTimeout", _timeout);
				return _timeout;
			}
		}

		public string Database
		{
			get
			{
				if (_tracer != null)
					_tracer.OnTraceEnterEvent(this, "Get: Database", null);
				if (_disposed)
				{
					throw new ObjectDisposedException("AseConnection");
				}
				// When connected, the current database is read from the session, so a change made
				// by ChangeDatabase or by SQL is reflected.
				if (_impl != null) 
				{
					_database = _impl.GetDatabase();
				}
				if (_tracer != null)
					_tracer.OnTraceExitEvent(this, "Get: Database", _database);
				return _database;
			}
		}

		[Browsable(false)]
		public ConnectionState State 
		{
			get 
			{
				if (_tracer != null)
				{
					_tracer.OnTraceEnterEvent(this, "Get: State", null);
					_tracer.OnTraceExitEvent(this, "Get: State", _state);
				}
				return _state;
            }
		}

		#endregion

		#region DefaultTimeout

		public const int DefaultTimeout = 15;


		#endregion

		#region Public Connection Members

		#region ChangeDatabase

		public void ChangeDatabase(string database)
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "ChangeDatabase", database);
			if (_disposed)
			{
				throw new ObjectDisposedException("AseConnection");
			}
			if (_state != ConnectionState.Open)
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, ThisConnection);
			}
			_impl.ChangeDatabase(database);
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "ChangeDatabase", null);
		}
		#endregion
		#region EnlistDistributedTransaction


		public void EnlistDistributedTransaction(ITransaction transaction)
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "EnlistDistributedTransaction", null);
			// There is no open-state check here; this relies on _impl having been set by Open.
			_impl.EnlistDistributedTransaction(transaction);
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "EnlistDistributedTransaction", null);
		}
		#endregion

		#region Open
		public void Open()
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "Open", null);
			_statObj.SetStartExeTime();

			if (_disposed)
			{
				throw new ObjectDisposedException("AseConnection");
			}

			// OPENING A CONNECTION OBJECT
			if (_state != ConnectionState.Open) // Check to see if the connection is already opened
			{
				if (_connectionString.FullString == null)
				{
					// A connection string must have been assigned before opening; Open throws
					// without one.
					throw new AseException(DriverMsgNumber.ERR_CONNECTION_PROP, ThisConnection);
				}

				CheckPermissions();
				ConnectionState originalState = _state;

				int tryCount = 0; //Counter to see if we tried too many times
				DateTime origTime = DateTime.Now;
				//Should keep trying until _impl is not null!
				while (_impl == null)
				{
					tryCount++;

					bool inPool = false;
					// Must be checked before GetConnection, because only a session that was
					// already sitting in the pool is tested; a newly created one is taken as is.
					inPool = AseConnectionPoolManager.PoolContains(_connectionString);
					_impl = AseConnectionPoolManager.GetConnection(_connectionString, ThisConnection);
					// State is set to Open before the liveness check because IsAlive runs a
					// command through this connection, and that command needs an open connection.
					_state = ConnectionState.Open;

					if (inPool) //Retrieved from the pool, need to check and see if it's still usable
					{
						// The test query runs for every pooled session when PingServer is set, and
						// otherwise only when the pooled session has no native handle.
						if (_pingServer || _impl.ConnectionHandle == IntPtr.Zero)
						{
							if (!IsAlive) //Check to see if we can issue "select 42"
							{ 
								//Connection is no longer alive
								_state = ConnectionState.Closed;
								try 
								{
									_impl.Dispose(); //Get rid of the implementation
								}
								catch (NullReferenceException){}
								_impl = null;
				               
								// Retries stop after 100 discarded sessions or once
								// ConnectionTimeout seconds have passed since Open began,
								// whichever comes first. With the default timeout of 15, a run of
								// dead pooled sessions fails after at most about 15 seconds.
								if(tryCount > 100)
								{ 
									//If my try count is over, bail out with an exception
									throw new AseException(DriverMsgNumber.ERR_CONNECT_FAILED, ThisConnection);
								} 
								else if((DateTime.Now - origTime).TotalSeconds > ConnectionTimeout)
								{ 
									//If it's taking to long, move along
									throw new AseException(DriverMsgNumber.ERR_CONNECT_FAILED, ThisConnection);
								}

								// Collects garbage between retries so that other stale connections
								// are finalized before the pool is asked again.
								GC.Collect(); // Garbage Collect the other stale connections
							} //Connection not alive logic
						} //Ping server enabled
					} //Found in pool
				} //While _impl is null

				_state = ConnectionState.Open;
				_impl._statObj = _statObj;
				if (_statObj.GetStatisticsStatus())
				{
					_statObj.EnableTdsStatStatus(ConnectionHandle);
				}

				// The sort order is looked up only when the session does not already carry one, so
				// a pooled session skips the extra query.
				if (_impl != null)
				{
					SetCaseSensitive();
				}

				// The lifetime clock starts at each Open. Close compares against it to decide
				// whether to return the session to the pool.
				if (_lifetime > 0)
				{
					_startTime = DateTime.Now;
				}

				// The open counter wraps back to 1 instead of overflowing. _connCount copies it,
				// so each open gets a number that commands created later can compare against;
				// Close sets _connCount to -1.
				if (_pConnCount >= long.MaxValue)
				{
					_pConnCount = 1;
				}
				else
				{
					_pConnCount++;
				}
				_connCount = _pConnCount;

				OnStateChange(originalState, _state);	
			}
			_statObj.AddExeTime();

			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "Open", null);
		}

		#region GetSortOrder, SetCaseSensitive,IsCaseSensitive

		private int GetSortOrder()
		{
			// Returns -1 on a server error and -2 on any other failure. Neither value is in the
			// case-insensitive list, so both make IsCaseSensitive return true.
			int sortOrder = 50;
			string sql;
			AseCommand cmd;
			sql = "select value from master.dbo.sysconfigures where name like 'default sortorder id'";
			using (cmd = new AseCommand(sql, ThisConnection))
			{
				try
				{
					sortOrder = (int)cmd.ExecuteScalar();
				}
				catch(AseException e)
				{
					e.ToString();
					sortOrder = -1;
				}
				catch(Exception e)
				{
					e.ToString();
					sortOrder = -2;
				}
			}
			return  sortOrder;
		}

		private void SetCaseSensitive()
		{
			if (_impl == null)
			{
				_sortOrder = GetSortOrder();
				return;
			}
			else
			{
				// Stores the looked-up value back on the session so later opens of the same pooled
				// session reuse it.
				if (_sortOrder == 0 && _impl.SortOrder == 0)
				{
					_sortOrder = GetSortOrder();
					_impl.SortOrder = _sortOrder;
				}
				else
				{
					_sortOrder = _impl.SortOrder;
				}
			}
		}

		/// <summary>
		/// Returns true if server's DB is case sensitive
		/// </summary>
		/// <returns></returns>
		public bool IsCaseSensitive()
		{
			/* Sort orders: 
			 * Case insensitive=(39,42,44,46,48,52,53,54,56,57,59,64,70,71,73,74)
			 * All other are case sensitive.
			 */
			if (_sortOrder == 39 ||
				_sortOrder == 42 ||
				_sortOrder == 44 ||
				_sortOrder == 46 ||
				_sortOrder == 48 ||
				_sortOrder == 52 ||
				_sortOrder == 53 ||
				_sortOrder == 54 ||
				_sortOrder == 56 ||
				_sortOrder == 57 ||
				_sortOrder == 59 ||
				_sortOrder == 64 ||
				_sortOrder == 70 ||
				_sortOrder == 71 ||
				_sortOrder == 73 ||
				_sortOrder == 74
				) _caseSensitive =  false;
			else _caseSensitive =  true;
			return _caseSensitive;
		}
		#endregion

		private void CheckPermissions()
		{
		}
		#endregion
		#endregion

		#region Transaction
		public AseTransaction Transaction
		{
			get
			{
				if (_impl != null)
				{
					return _impl.Transaction;
				}
				return null;
			}
		}
		IDbTransaction IDbConnection.BeginTransaction()
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "IDbConnection.BeginTransaction", null);
			IDbTransaction retVal = _BeginTransaction();
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "IDbConnection.BeginTransaction", retVal);
			return retVal;
		}

		public AseTransaction BeginTransaction()
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "BeginTransaction", null);
			AseTransaction retVal = _BeginTransaction();
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "BeginTransaction", retVal);
			return retVal;
		}

		private AseTransaction _BeginTransaction()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("AseConnection");
			}
			if (_state != ConnectionState.Open)
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, ThisConnection);
			}
			return _impl.BeginTransaction();
		}

		IDbTransaction IDbConnection.BeginTransaction(IsolationLevel isolationLevel)
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "IDbConnection.BeginTransaction", isolationLevel);
			IDbTransaction retVal = _BeginTransaction(isolationLevel);
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "IDbConnection.BeginTransaction", retVal);
			return retVal;
		}

		public AseTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "BeginTransaction", isolationLevel);
			AseTransaction retVal = _BeginTransaction(isolationLevel);
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "BeginTransaction", retVal);
			return retVal;
		}

		private AseTransaction _BeginTransaction(IsolationLevel isolationLevel)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("AseConnection");
			}
			if (_state != ConnectionState.Open)
			{
				throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, ThisConnection);
			}
			return _impl.BeginTransaction(isolationLevel);
		}
		internal void TransactionComplete()
		{
			_impl.TransactionComplete();
		}
		#endregion
		#region CreateCommand

		IDbCommand IDbConnection.CreateCommand()
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "IDbConnection.CreateCommand", null);
			IDbCommand retVal = _CreateCommand();
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "IDbConnection.CreateCommand", retVal);
			return retVal;
		}


		public AseCommand CreateCommand()
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "CreateCommand", null);
			AseCommand retVal = _CreateCommand();
			if (_tracer != null)
				_tracer.OnTraceExitEvent(this, "CreateCommand", retVal);
			return retVal;
		}


		private AseCommand _CreateCommand()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException("AseConnection");
			}
			AseCommand cmd = new AseCommand();
			cmd.Connection = ThisConnection;
			// The command records the current open counter, so it is tied to this particular open
			// of the connection.
			cmd._connCount = _connCount;
			return cmd;
		}
		#endregion

		#region IsAlive

		/// <summary>
		/// Checks to see if we are alive... Used for PingServer and Connection Pooling
		/// Validates the current connection to see if it's still alive by sending
		/// a 'select 42' along the wire. If we do not get a value of 42 returned from the server
		/// this function returns false, indicating that the server is no longer accepting queries
		/// on this connection.
		/// </summary>
		/// <returns> <c>true</c> if this instance is alive; otherwise, <c>false</c>.
		/// </returns>
		internal bool IsAlive 
		{
			get 
			{
				// Any failure, or any result other than 42, reports the connection as dead instead
				// of throwing.
				int check = 0; 
				try 
				{
					using (AseCommand testCMD = new AseCommand("select 42", ThisConnection))
					{
						check = (int) testCMD.ExecuteScalar();
					}
				}
				catch (AseException e) // test if connection is alive - ignore result of test failure
				{ 
					e.ToString();
					check = -1; 
				} 
				catch (Exception e)
				{
					e.ToString();
					check = -2;
				}
				return (check == 42);
			}
		}

		#endregion

		#region CheckResult
		internal void CheckResult(int res, bool forOpen)
		{
			// Error results throw, except that a failover result during Open is allowed through so
			// the open can continue. Outside Open, a failover result raises AseFailoverException.
			if (Unmanaged.IsTdsError(res))
			{
				if (!Unmanaged.IsTdsFailover(res))
				{
					AseErrorCollection errs = AseErrorCollection.GetErrors(_impl);
					for (int i=0; i < errs.errorList.Count; i++)
					{
						AseError err = (AseError) errs.errorList[i];
						// The connection is closed before the exception is thrown when this
						// message number is among the errors, so the caller sees it as Closed
						// afterwards.
						if (err.MessageNumber == 30046)
						{
							Close();
						}
					}
					throw new AseException(errs);
				} 
				else
				{
					if (!forOpen)
					{
						throw new AseFailoverException(
							AseErrorCollection.GetErrors(_impl));
					}
				}
			}
			// Info results raise InfoMessage only when a handler is attached; this avoids
			// collecting messages nobody will read.
			if (Unmanaged.IsTdsInfo(res) && InfoMessage != null)
			{
				OnInfoMessage(
					AseInfoMessageEventArgs.Create(ThisConnection));
			}
		}
		#endregion
		#region CLOSE
		public void Close()
		{
			Close(true);
		}

		private void Close(bool disposing)
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(this, "Close", null);
			foreach (AseCommand cmd in childCommands) 
			{
				cmd.Close(true);
			}

		    bool returnConnection;
		    AseConnectionPool connectionPool;

		    if (_impl != null)
		    {
		    	returnConnection = true;
		    	connectionPool =
		    		AseConnectionPoolManager.GetConnectionPool(
		    		_impl._connectionString);
		    	// With a lifetime set, the session is disposed instead of being pooled if it has
		    	// been open longer than the lifetime or if the pool was closed at or after this
		    	// open began. For example, with a lifetime of 60, a session closed 61 seconds
		    	// after Open is destroyed.
		    	if (_lifetime > 0)
		    	{
		    		TimeSpan elapsedTime = DateTime.Now - _startTime;
		    		if (elapsedTime.TotalSeconds > _lifetime 
		    			//use >= because now returns system time with some resolution errors
		    			|| connectionPool.CloseTime >= _startTime)
		    		{
		    			_impl.Dispose();
		    			returnConnection = false;
		    		}
		    		else
		    		{
		    			_statObj.SetStatisticsStatus(
		    				ConnectionHandle, false);

		    		}
		    	}
		    	else
		    	{
		    		_statObj.SetStatisticsStatus(ConnectionHandle, false);
		    	}
				
		    	// The session goes back to the pool only on a disposing close. Otherwise the
		    	// reference is simply dropped in the next step.
		    	if (returnConnection)
		    	{
					if (disposing)
					{
						AseConnectionPoolManager.ReturnConnection(_impl);
					}
		    	}
		    	
		    	// Clearing _impl is what makes the next Open fetch a new session from the pool.
		    	_impl = null;
		    }
		    ConnectionState originalState = _state;
		    _state = ConnectionState.Closed;
		    _connCount = -1;

		    OnStateChange(originalState, _state);
		    if (_tracer != null)
		    	_tracer.OnTraceExitEvent(this, "Close", null);
		}
		#endregion

		#region STATE CHANGE
		/// <summary>
		/// Event that is fired whenever the state of the connection changes.
		/// </summary>
		/// 
		public event StateChangeEventHandler StateChange;


		public event AseInfoMessageEventHandler InfoMessage;

		public event TraceEnterEventHandler TraceEnter;

		public event TraceExitEventHandler TraceExit;

		#endregion STATE CHANGE

		#region OUTPUT EVENTS
		/// <summary>
		/// Method that is used to trigger a connection event
		/// </summary>
		internal void OnStateChange(ConnectionState originalState, 
			ConnectionState currentState)
		{
			if (StateChange != null) 
			{
				StateChange(this, 
					new StateChangeEventArgs(originalState, currentState));
			}
		}

		internal void OnInfoMessage(AseInfoMessageEventArgs args)
		{
			if (InfoMessage != null)
			{
				InfoMessage(this, args);
			}
		}

		internal void OnTraceEnterEvent(object source, string method, params object[] parameters)
		{
			if (_tracer != null)
				_tracer.OnTraceEnterEvent(source, method, parameters);
		}

		internal void OnTraceExitEvent(object source, string method, object returnValue)
		{
			if (_tracer != null)
				_tracer.OnTraceExitEvent(source, method, returnValue);
		}

		/// <summary>
		/// Method that is used to trigger a connection event. Used to allow
		/// old member variable events to invoke new method functions.
		/// </summary>
		void ITracer.OnTraceEnterEvent(object source, string method, params object[] parameters)
		{
			// _inTrace stops reentry. A trace handler that touches traced members of this
			// connection would otherwise fire events recursively.
			if (TraceEnter != null && !_inTrace)
			{
				_inTrace = true;
				TraceEnter(ThisConnection, source, method, parameters);
				_inTrace = false;
			}
		}

		/// <summary>
		/// Method that is used to trigger a connection event. Used to allow
		/// old member variable events to invoke new method functions.
		/// </summary>
		void ITracer.OnTraceExitEvent(object source, string method, object returnValue)
		{
			if (TraceExit != null && !_inTrace)
			{
				_inTrace = true;
				TraceExit(ThisConnection, source, method, returnValue);
				_inTrace = false;
			}
		}


		#endregion

	}

	#endregion
}
