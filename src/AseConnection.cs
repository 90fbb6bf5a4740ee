using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Represents an open connection to a database server. The behaviour lives in the inner
	/// connection (oldConnection); this class forwards to it and raises the public events with
	/// itself as the sender.
	/// </summary>
	public sealed class AseConnection : DbConnection, ITracer, ICloneable
	{
		internal Sybase.Data.AseClient1.AseConnection oldConnection;

		/// <summary>
		/// Keeps a trace handler that touches traced members of this connection from re-entering
		/// the trace events.
		/// </summary>
		private bool _inTrace;

		/// <summary>
		/// Initializes a new instance of the <see cref="AseConnection"/> class.
		/// </summary>
		public AseConnection()
		{
			oldConnection = new Sybase.Data.AseClient1.AseConnection(this);
			HookEvents();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseConnection"/> class with a connection string.
		/// </summary>
		/// <param name="connectionString">The connection string used to open the connection.</param>
		public AseConnection(string connectionString)
		{
			oldConnection = new Sybase.Data.AseClient1.AseConnection(this, connectionString);
			HookEvents();
		}

		private void HookEvents()
		{
			oldConnection.StateChange += new StateChangeEventHandler(oldConnection_StateChange);
			oldConnection.InfoMessage += new AseInfoMessageEventHandler(oldConnection_InfoMessage);
		}

		object ICloneable.Clone()
		{
			return oldConnection.Clone();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				oldConnection.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Properties

		[Category("Data")]
		[Editor(typeof(ConnectionStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public override string ConnectionString
		{
			get
			{
				return oldConnection.ConnectionString;
			}
			set
			{
				oldConnection.ConnectionString = value;
			}
		}

		public override string Database
		{
			get
			{
				return oldConnection.Database;
			}
		}

		/// <summary>
		/// The server named in the connection string; null when none is given.
		/// </summary>
		public override string DataSource
		{
			get
			{
				return oldConnection._connectionString.GetValue(ConnectionProperties._datasourceNames);
			}
		}

		/// <summary>
		/// The version reported by the server for the open connection.
		/// </summary>
		public override string ServerVersion
		{
			get
			{
				System.Text.StringBuilder version = new System.Text.StringBuilder(256);
				int res = Unmanaged.GetServerVer(ConnectionHandle, version, version.Capacity);
				oldConnection.CheckResult(res, false);
				return version.ToString();
			}
		}

		public override ConnectionState State
		{
			get
			{
				return oldConnection.State;
			}
		}

		internal Sybase.Data.AseClient1.AseConnection OldConnection
		{
			get { return oldConnection; }
		}

		internal AseConnectionImpl ImplConnection
		{
			get { return oldConnection.ImplConnection; }
		}

		internal AseConnectionImpl _impl
		{
			get { return oldConnection._impl; }
		}

		internal ITracer _tracer
		{
			get { return oldConnection._tracer; }
		}

		internal IntPtr ConnectionHandle
		{
			get { return oldConnection.ConnectionHandle; }
		}

		internal AseTransaction Transaction
		{
			get { return oldConnection.Transaction; }
		}

		internal bool NamedParameters
		{
			get { return oldConnection.NamedParameters; }
		}

		internal long _connCount
		{
			get { return oldConnection._connCount; }
		}

		internal bool _disposed
		{
			get { return oldConnection._disposed; }
		}

		internal bool _isCmdDisposeOpt
		{
			get { return oldConnection._isCmdDisposeOpt; }
		}

		#endregion

		#region Methods

		public override void Open()
		{
			oldConnection.Open();
		}

		public override void Close()
		{
			oldConnection.Close();
		}

		internal void CloseWithoutReturningToPool()
		{
			oldConnection.CloseWithoutReturningToPool();
		}

		public override void ChangeDatabase(string database)
		{
			oldConnection.ChangeDatabase(database);
		}

		public new AseTransaction BeginTransaction()
		{
			return oldConnection.BeginTransaction();
		}

		public new AseTransaction BeginTransaction(IsolationLevel isolationLevel)
		{
			return oldConnection.BeginTransaction(isolationLevel);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return BeginTransaction(isolationLevel);
		}

		public new AseCommand CreateCommand()
		{
			return oldConnection.CreateCommand();
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		/// <summary>Entity Framework finds the provider's services through the connection's factory.</summary>
		protected override DbProviderFactory DbProviderFactory
		{
			get { return AseClientFactory.Instance; }
		}

		/// <summary>
		/// Only the "Columns" collection is served, from the current database. Restrictions are
		/// table, owner, catalog and column name, in that order; a null or missing one matches all.
		/// The rows hold TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION
		/// and DATA_TYPE (the type name).
		/// </summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			if (string.Compare(collectionName, "Columns", StringComparison.OrdinalIgnoreCase) != 0)
			{
				return base.GetSchema(collectionName, restrictionValues);
			}

			string sql = "select db_name() as TABLE_CATALOG, user_name(o.uid) as TABLE_SCHEMA, o.name as TABLE_NAME, "
				+ "c.name as COLUMN_NAME, c.colid as ORDINAL_POSITION, t.name as DATA_TYPE "
				+ "from sysobjects o, syscolumns c, systypes t "
				+ "where o.id = c.id and c.usertype = t.usertype and o.type in ('U', 'V', 'S') "
				+ "and (@table_name is null or o.name = @table_name) "
				+ "and (@table_owner is null or user_name(o.uid) = @table_owner) "
				+ "and (@table_catalog is null or db_name() = @table_catalog) "
				+ "and (@column_name is null or c.name = @column_name) "
				+ "order by o.name, c.colid";
			string[] names = new string[] { "@table_name", "@table_owner", "@table_catalog", "@column_name" };

			DataTable table = new DataTable("Columns");
			table.Columns.Add("TABLE_CATALOG", typeof(string));
			table.Columns.Add("TABLE_SCHEMA", typeof(string));
			table.Columns.Add("TABLE_NAME", typeof(string));
			table.Columns.Add("COLUMN_NAME", typeof(string));
			table.Columns.Add("ORDINAL_POSITION", typeof(int));
			table.Columns.Add("DATA_TYPE", typeof(string));

			using (AseCommand command = new AseCommand(sql, this))
			{
				for (int i = 0; i < names.Length; i++)
				{
					string value = (restrictionValues != null && i < restrictionValues.Length) ? restrictionValues[i] : null;
					command.Parameters.Add(names[i], AseDbType.VarChar).Value = (value == null) ? (object)DBNull.Value : value;
				}

				using (AseDataReader reader = command.ExecuteReader())
				{
					object[] values = new object[table.Columns.Count];
					while (reader.Read())
					{
						reader.GetValues(values);
						table.Rows.Add(values);
					}
				}
			}

			return table;
		}

		internal static string GetDefaultLanguage()
		{
			return Sybase.Data.AseClient1.AseConnection.GetDefaultLanguage();
		}

		internal void TransactionComplete()
		{
			oldConnection.TransactionComplete();
		}

		internal void RegisterCommand(AseCommand command)
		{
			oldConnection.RegisterCommand(command);
		}

		internal void UnregisterCommand(AseCommand command)
		{
			oldConnection.UnregisterCommand(command);
		}

		internal AseConnection GetSchemaConnection()
		{
			return oldConnection.GetSchemaConnection();
		}

		internal bool IsCaseSensitive()
		{
			return oldConnection.IsCaseSensitive();
		}

		#endregion

		#region Events

		public event AseInfoMessageEventHandler InfoMessage;

		public event TraceEnterEventHandler TraceEnter;

		public event TraceExitEventHandler TraceExit;

		// The inner connection raises these with itself as the sender; they are raised again here
		// with this connection as the sender.
		private void oldConnection_StateChange(object sender, StateChangeEventArgs e)
		{
			OnStateChange(e);
		}

		private void oldConnection_InfoMessage(object sender, AseInfoMessageEventArgs e)
		{
			OnInfoMessage(e);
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
			oldConnection.OnTraceEnterEvent(source, method, parameters);
		}

		internal void OnTraceExitEvent(object source, string method, object returnValue)
		{
			oldConnection.OnTraceExitEvent(source, method, returnValue);
		}

		// The inner connection hooks these to its own TraceEnter/TraceExit events.
		internal void oldConnection_TraceEnter(AseConnection connection, object source, string method, object[] parameters)
		{
			_tracer.OnTraceEnterEvent(source, method, parameters);
		}

		internal void oldConnection_TraceExit(AseConnection connection, object source, string method, object returnValue)
		{
			_tracer.OnTraceExitEvent(source, method, returnValue);
		}

		// The inner connection's tracer forwards here, so the public events carry this connection.
		void ITracer.OnTraceEnterEvent(object source, string method, params object[] parameters)
		{
			if (TraceEnter != null && !_inTrace)
			{
				_inTrace = true;
				TraceEnter(this, source, method, parameters);
				_inTrace = false;
			}
		}

		void ITracer.OnTraceExitEvent(object source, string method, object returnValue)
		{
			if (TraceExit != null && !_inTrace)
			{
				_inTrace = true;
				TraceExit(this, source, method, returnValue);
				_inTrace = false;
			}
		}

		#endregion
	}
}
