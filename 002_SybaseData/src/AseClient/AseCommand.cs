using System;
using System.ComponentModel;
using System.Xml;
using System.Data;
using System.Data.Common;
using Sybase.Data.AseClient1;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Represents a parameterized query or stored procedure to execute against
	/// a Sybase database.
	/// </summary>
	[DefaultEvent("RecordsAffected")]
	public sealed class AseCommand : DbCommand, ICloneable
    {

        private bool _designTimeVisible;
        internal Sybase.Data.AseClient1.AseCommand oldCommand;
        private AseParameterCollection _Parameters;
        //a delegate for asyncronus calls
        private delegate int ExecuteNonQueryDelegate();
        private ExecuteNonQueryDelegate _nonQueryDelegate;

        private delegate AseDataReader ExecuteReaderDelegate(CommandBehavior cmdBhr);
        private ExecuteReaderDelegate _readerDelegate;

        private delegate System.Xml.XmlReader ExecuteXmlReaderDelegate();
        private ExecuteXmlReaderDelegate _xmlReaderDelegate;

        private IAsyncResult _asynResult;

        private System.Data.DataTable schema;

        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        private int _errorsFetched;

        internal AseConnection _connection;

		/// <summary>
		/// -1 until _connCount is first set.
		/// </summary>
		internal long connCount = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="AseCommand"/> class.
		/// </summary>
		public AseCommand() 
		{ 

			oldCommand = new Sybase.Data.AseClient1.AseCommand(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseCommand"/> class
		/// with the text of the query.
		/// </summary>
		/// <param name="cmdText">The text of the query.</param>
		public AseCommand(string cmdText) 
        {
			oldCommand = new Sybase.Data.AseClient1.AseCommand(this, cmdText);
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="AseCommand"/> class with the text of the
		/// query and a <see cref="AseConnection"/>.
		/// </summary>
		/// <param name="cmdText">The text of the query.</param>
		/// <param name="connection">A <see cref="AseConnection"/> that represents
		/// the connection to an Sybase Server instance. </param>
		public AseCommand(string cmdText, AseConnection connection) 
        {
			oldCommand = new Sybase.Data.AseClient1.AseCommand(this,cmdText, connection);
			// The inner command already received the connection. Assigning through the property
			// also fills _connection, which the getter and the schema lookup read.
			this.Connection = connection;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="AseCommand"/> class with the text of the
		/// query, a <see cref="AseConnection"/>, and the <see cref="Transaction"/> in which the
		/// execution occurs.
		/// </summary>
		/// <param name="cmdText">The text of the query.</param>
		/// <param name="connection">A <see cref="AseConnection"/> that represents
		/// the connection to an Sybase Server instance. </param>
		/// <param name="transaction">An <see cref="Transaction"/> in which the
		/// execution occurs.</param>
		public AseCommand(string cmdText, AseConnection connection, AseTransaction transaction) 
        {
			oldCommand = new Sybase.Data.AseClient1.AseCommand(this,cmdText, connection, transaction);
			this.Connection = connection;
            // The transaction lives only on the inner command, so both transaction properties read
            // and write the same value.
            this.AseTransaction = transaction;
        }

        
        /// <summary>
        /// Gets command state.
        /// </summary>
		internal AseCommandState 
        GetCommandState()
        {
			return oldCommand.GetCommandState();
        }

		/// <summary>
		/// Releases the resources used by the <see cref="AseCommand"/>.
		/// </summary>
		/// <param name="disposing">When true, <see cref="Dispose"/> is being called.</param>
		protected override void Dispose( bool disposing ) 
        {
			// The inner command is disposed before the base component, so its native resources are
			// released first.
			oldCommand.Dispose(disposing);
			base.Dispose(disposing);
        }

        internal void CheckResult(int res)
        {
			oldCommand.CheckResult(res);
        }

        /// <summary>
        /// Closes the command when the associated connection is closed.
        /// </summary>
        /// <param name="connectionClosing">A flag indicating if the method is called
        /// from the associated AseConnection.Close.</param>
		internal void Close(bool connectionClosing)
        {
			oldCommand.Close(connectionClosing);
        }

        /// <summary>
        /// Closes the command. 
        /// </summary>
		internal void Close()
        {
			oldCommand.Close();
        }

        /// <summary>
        /// Close Tds command  
        /// </summary>
        /// <param name="isCmdDisposeOpt"> Is this an dispose operation </param>
		internal void CloseTdsCmd(bool isCmdDisposeOpt)
        {
            oldCommand.CloseTdsCmd(isCmdDisposeOpt);
        }

		internal void ProcessOutParams()
		{
			oldCommand.ProcessOutParams();
		}

		#region Public Properties
        /// <summary>
        /// Gets or sets the number of rows of errors or messages that will be stored 
        /// in the ErrorMessagelist where ErrorsFetched expresses the total of rows 
        /// that will be returned. 
        /// </summary>
        /// <value>
        /// The number of rows of messages that will be stored in the ErrorMessagelist.
        ///  </value>
        public int ErrorsFetched 
        { 
            get { return _errorsFetched; }
            set { _errorsFetched = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the named parameter is send once 
        /// to the server or two times.
        /// </summary>
        /// <value>A value indicating whether the named parameter is send once 
        /// to the server or two times.</value>
        /// <remarks>
        /// <para>When NamedParameters=true, the driver prepares the statement, 
        /// to get the parameters
        /// sended to the server, to execute the query. If false, 
        /// the named parameters are translated to quotation(?).</para>
        /// </remarks>
        public bool NamedParameters
        {
            get { return oldCommand.NamedParameters; }
            set { oldCommand.NamedParameters = value; }
        }
        /// <summary>
		/// Gets or sets the text command to run against the data source.
		/// </summary>
		/// <value>The text command to execute.</value>
		[Editor(typeof(CommandEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[Category("Data")]
		public override string CommandText 
		{ 
			get
			{
				return oldCommand.CommandText;
			}
			set
			{
				oldCommand.CommandText = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the encryption of the command over
		/// the network.
		/// </summary>
		/// <value>
		/// Returns CommandEncryption true when its enabled or false.
		/// </value>
		/// <remarks>
		///	<para>
		///	If this property is enabled, the command passing along the network is 
		///	encryped by the client and decrypted by the gateway.
		///	The encryption is a bit slower when this option is enabled and depends on 
		///	the encryption made by the server.
		///	</para>
		/// </remarks>
		[Category("Data")]
		public bool CommandEncryption
		{
			get 
			{	
				return oldCommand.CommandEncryption;
			}
			set 
			{
				oldCommand.CommandEncryption = value;
			}
		}

		/// <summary>
		/// Gets or sets the wait time before terminating the attempt to 
		/// execute a command and generating an error.
		/// </summary>
		/// <value>The time (in seconds) to wait for the command to execute.
		/// The default is 30 seconds.</value>
		/// <exception cref="ArgumentException">The property value assigned is less than 0.</exception>
		[Category("Behavior")]
		public override int CommandTimeout 
		{ 
			get 
			{
				return oldCommand.CommandTimeout;
			}
			set
			{
				oldCommand.CommandTimeout = value;
			}
		}

		internal void GetCodePage(out int unilibCodePage)
		{
			oldCommand.GetCodePage(out unilibCodePage);
		}

		/// <summary>
		/// Resets the CommandTimeout property to its default value.
		/// </summary>
		public void ResetCommandTimeout() 
		{ 
			oldCommand.ResetCommandTimeout();
		}

		/// <summary>
		/// Gets or sets a value indicating how the 
		/// <see cref="CommandText"/> property is to be interpreted.
		/// </summary>
		/// <value>One of the <see cref="CommandType"/> values.  The default is <b>Text</b>.</value>
		[Category("Data")]
		public override CommandType CommandType 
		{ 
			get
			{
				return oldCommand.CommandType;
			}
			set
			{
				oldCommand.CommandType = value;
			}
		}

        /// <summary>
        /// Gets or sets the <see cref="AseConnection"/> used by this instance of the <see cref="AseCommand"/>.
        /// </summary>
        /// <value>The connection to a data source.</value>
		[Category("Behavior")]
		public new AseConnection Connection
		{ 
			get 
			{
				return _connection;
			}
			set
			{
				// The connection is stored both here and on the inner command so both sides always
				// see the same value.
				_connection = oldCommand.Connection = value;
			}
		}

		/// <summary>
		/// The base class works through this property. A non-AseConnection value makes the cast
		/// throw InvalidCastException.
		/// </summary>
		protected override DbConnection DbConnection
		{
			get
			{
				return Connection;
			}
			set
			{
				Connection = (AseConnection)value;
			}
		}

        /// <summary>
        /// Gets or sets the <see cref="AseTransaction"/> within which the <see cref="AseCommand"/> executes.
        /// </summary>
        /// <value>The transaction.</value>
		[Category("Behavior")]
		public AseTransaction AseTransaction
		{ 
			get 
			{ 
				return oldCommand.Transaction;
			}
			set 
			{ 
				oldCommand.Transaction = value;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="AseTransaction"/> within which the <see cref="AseCommand"/> executes.
		/// </summary>
		/// <value>The transaction.</value>
		[Category("Behavior")]
		public new AseTransaction Transaction
		{ 
			get 
			{ 
				return oldCommand.Transaction;
			}
			set 
			{ 
				oldCommand.Transaction = value;
			}
		}

		/// <summary>
		/// A DbTransaction that is not an AseTransaction makes the cast throw InvalidCastException.
		/// </summary>
		protected override DbTransaction DbTransaction
		{ 
			get 
			{
				return AseTransaction;
			}
			set 
			{ 
				AseTransaction = (AseTransaction)value;
			}
		}

		/// <summary>
		/// Gets or sets a value that represents how results are applied 
		/// to the DataRow when this command is executed
		/// by the <see cref="AseDataAdapter.Update"/> method.
		/// </summary>
		/// <value>One of the <see cref="UpdateRowSource"/> values.</value>
		[Category("Behavior")]
		public override UpdateRowSource UpdatedRowSource
		{ 
			get 
			{
				return oldCommand.UpdatedRowSource;
			}
			set
			{
				oldCommand.UpdatedRowSource = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="AseParameterCollection"/>.
		/// </summary>
		/// <value>The parameters of the SQL statement or stored procedure.</value>
		[Category("Data")]
		new public AseParameterCollection Parameters 
		{ 
			get			
			{					
				// The collection is owned by the inner command. The local field only mirrors the
				// last value returned.
				_Parameters = oldCommand.Parameters;
				return _Parameters;
			}
		}

		protected override DbParameterCollection DbParameterCollection 
		{ 
			get 
			{ 
				return Parameters;
			}
		}
		#endregion

		/// <summary>
		/// Attempts to cancel the execution of a <see cref="AseCommand"/>.
		/// </summary>
		public override void Cancel()
        {
			// The unmanaged handle is cancelled first and its result checked. If that call fails,
			// CheckResult can throw before the managed command's Cancel runs.
			int ret =Unmanaged.CancelCommand(oldCommand.CommandHandle);
			oldCommand.CheckResult(ret);

			oldCommand.Cancel();
        }

		/// <summary>
		/// Creates a new instance of a <see cref="AseParameter"/> object.
		/// </summary>
		/// <returns>A AseParameter object.</returns>
		new public AseParameter CreateParameter() 
		{
			return oldCommand.CreateParameter();
		}

		/// <summary>
		/// Splits "db.owner.table" on '.'. With fewer than three parts, the connection's current
		/// database is used.
		/// </summary>
		private string GetCatalog(string Location)
		{
			string [] sep1 = null;
			string Catalog = " ";
			sep1 = Location.Split(new char []{'.'});
			if (sep1 != null && sep1.Length >= 3)
				Catalog = sep1[0];
			else
				Catalog = _connection.Database;
			return Catalog;
		}

		/// <summary>
		/// Owner from a three-part name; anything shorter, or an empty middle part, gives "dbo".
		/// </summary>
		private string GetDBO(string Location)
		{
			string [] sep1 = null;
			string DBO = "dbo";
			sep1 = Location.Split(new char []{'.'});
			if (sep1 != null && sep1.Length >= 3)
				DBO = sep1[1];

			if (DBO.CompareTo("") == 0)
				DBO = "dbo";
			return DBO;
		}

		/// <summary>
		/// For "a.b.c" this returns "c", for "a.b" it returns "b", and otherwise the whole
		/// location.
		/// </summary>
		private string GetTableName(string Location)
		{
			string [] sep1 = null;
			string TableName = " ";
			sep1 = Location.Split(new char []{'.'});
			if (sep1 != null && sep1.Length >= 3)
				TableName = sep1[2];
			else if (sep1 != null && sep1.Length >= 2)
				TableName = sep1[1];
			else
				TableName = Location;
			return TableName;
		}

		/// <summary>
		/// Returns the word after the first "into" or "from", else the third space-separated word,
		/// else a single space. Runs of several spaces yield empty entries, which shift the word
		/// positions.
		/// </summary>
		private string GetLocation()
		{
			string [] sep = null;
			string Location = " ";
			// Splitting on ' ' alone ignores tabs and newlines, so "insert into\nT" counts as two
			// words.
			sep = this.CommandText.Split(new char[]{' '});
			if (sep != null && sep.Length >= 3)
				Location = sep[2];				
			for (int i = 0; i < sep.Length - 1; i++)
			{
				if (string.Compare(sep[i], "into", true) == 0 || string.Compare(sep[i], "from", true) == 0)
				{
					Location = sep[i + 1];
					break;
				}
			}
			return Location;
		}

		/// <summary>
		/// Runs "use &lt;Catalog&gt;" on a separate command over the same connection. This changes
		/// the current database for every command sharing that connection.
		/// </summary>
		private void SetCatalog(string Catalog)
		{
			string s = "use ";
			s = s + Catalog;
			using (AseCommand dbCmd = new AseCommand(s,this.Connection))
			{
				dbCmd.CommandType = CommandType.Text; 
				dbCmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Splits an owner-qualified name on '.'. Three or more parts give catalog, owner and
		/// table, and extra parts are ignored. An empty owner, as in "db..T", falls back to "dbo".
		/// </summary>
		private void GetData(ref string TableName, ref string Catalog, ref string DBO, string Location)
		{
			string [] sep = null;
			sep = Location.Split(new char []{'.'});
			if (sep != null && sep.Length >= 3)
			{
				Catalog = sep[0];
				DBO = sep[1];
				TableName = sep[2];
			}
			else if (sep != null && sep.Length >= 2)
			{
				Catalog = this.Connection.Database;
				DBO = sep[0];
				TableName = sep[1];
			}
			else
			{
				Catalog = this.Connection.Database;
				TableName = Location;
				DBO = "dbo";
			}
			// The middle part of "db..T" is an empty string. Without this check it would be passed
			// as the owner restriction.
			if (DBO.CompareTo("") == 0)
				DBO = "dbo";
		}

		/// <summary>
		/// True when any parameter value is null or DBNull, which is the condition for a column
		/// type lookup.
		/// </summary>
		private bool IsNullParameter()
		{
			foreach(AseParameter param in Parameters)
			{
				if (param.parameterValue == null || param.parameterValue == DBNull.Value)
					return true;
			}
			return false;
		}

		internal void ParseCommandText()
		{
			// Column types are looked up only for plain SQL text with at least one parameter whose
			// value is null or DBNull. Stored procedures and fully valued parameter lists skip the
			// lookup and its extra round trips.
			if (CommandType == CommandType.Text && IsNullParameter())
			{
				// The table is taken as the word after "into" or "from" in the command text. For
				// "insert into db.dbo.T values (...)" that word is "db.dbo.T".
				string Location = GetLocation();
				string TableName = "";
				string DBO = "dbo";
				string Catalog = "";
                // The current database is saved before any switch so it can be restored after the
                // lookup.
                string oldCatalog = _connection.Database;

				string [] restri = new string[4];

				// For "db.dbo.T" this gives Catalog "db", DBO "dbo" and TableName "T". For
				// "owner.T" the catalog is the connection's database. For a bare "T" the owner is
				// "dbo".
				GetData(ref TableName, ref Catalog, ref DBO, Location);


				// The schema query runs against the current database, so the connection switches
				// with a "use" statement when the table names another one.
				if (oldCatalog.CompareTo(Catalog) != 0)
					SetCatalog(Catalog);

				try
				{
					// The restriction order for the "Columns" schema collection is table, owner,
					// catalog. The fourth slot stays null, so the query matches all column names.
					restri[0] = TableName;
					restri[1] = DBO;
					restri[2] = Catalog;

					// The schema is fetched only on the first call. Later calls reuse the cached
					// table, even if CommandText has changed since.
					if (this.schema == null)
						this.schema = Connection.GetSchema("Columns", restri);

					int columnOrd = schema.Columns["COLUMN_NAME"].Ordinal;
					int typeOrd = schema.Columns ["DATA_TYPE"].Ordinal;

					foreach(AseParameter param in Parameters)
					{
						if (param.parameterValue == null || param.parameterValue == DBNull.Value)
						{
							// SourceColumn takes precedence. Without it, the first character of the
							// parameter name is dropped, so "@price" is matched against column
							// "price".
							string name ="";
							if (param.SourceColumn != null)
								name = param.SourceColumn;
							else 
								name = param.ParameterName.Substring(1);
							foreach(DataRow row in schema.Rows)
							{
								// Every matching row sets the type, so the last match wins. A
								// parameter with no matching column keeps its current AseDbType.
								if (row.ItemArray[columnOrd].Equals(name))
									param.AseDbType = StringToAseDbTypeMap.GetAseDbTypeFromString((string)row.ItemArray[typeOrd]);
							}
						}
					}
				}
				finally
				{
					// The original database is restored also when the schema lookup throws.
					if (oldCatalog.CompareTo(Catalog) != 0)
						SetCatalog(oldCatalog);
				}
			}
		}

		/// <summary>
		/// Executes a SQL statement against the connection and returns the number of rows affected.
		/// </summary>
		/// <returns>The number of rows affected.</returns>
		public override int ExecuteNonQuery()
        {
			CheckStartOpt();
			return oldCommand.ExecuteNonQuery();
        }

		/// <summary>
		/// Executes the <see cref="CommandText"/> against the <see cref="Connection"/> and 
		/// builds an <see cref="AseDataReader"/>.
		/// </summary>
		/// <returns>An <see cref="AseDataReader"/> object.</returns>
		new public AseDataReader ExecuteReader() 
        {
			CheckStartOpt();
			return oldCommand.ExecuteReader();
        }

		/// <summary>
		/// Executes the <see cref="CommandText"/> against the <see cref="Connection"/> and 
		/// builds an <see cref="AseDataReader"/> using one of the <see cref="CommandBehavior"/> values.
		/// </summary>
		/// <param name="commandBehavior">One of the <see cref="CommandBehavior"/> values.</param>
		/// <returns>An <see cref="AseDataReader"/> object.</returns>
		new public AseDataReader ExecuteReader(CommandBehavior commandBehavior) 
		{
			CheckStartOpt();
			return oldCommand.ExecuteReader(commandBehavior);
        }

		/// <summary>
		/// Begins an asynchronous SQL statement against the connection and returns the number of rows affected.
		/// </summary>
		/// <returns>IAsyncResult</returns>
		public IAsyncResult BeginExecuteNonQuery()
        {
			CheckStartOpt();
			_nonQueryDelegate = new ExecuteNonQueryDelegate(oldCommand.ExecuteNonQuery);
			// The delegate runs ExecuteNonQuery on a thread-pool thread. _asynResult is kept so
			// CheckStartOpt can reject overlapping starts.
			_asynResult = _nonQueryDelegate.BeginInvoke(null, null);
            return _asynResult;
        }

		public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, object asyncState)
        {
			CheckStartOpt();
			_nonQueryDelegate = new ExecuteNonQueryDelegate(oldCommand.ExecuteNonQuery);
			_asynResult = _nonQueryDelegate.BeginInvoke(callback, asyncState);
            return _asynResult;
        }

		/// <summary>
		/// Must be paired with a BeginExecuteNonQuery on this command. Without a stored delegate it
		/// throws InvalidOperationException.
		/// </summary>
		public int EndExecuteNonQuery(IAsyncResult asyncResult)
		{
			int result = 0;
			// EndInvoke blocks until the call finishes and rethrows any exception from the worker
			// thread. In that case the fields below are not cleared.
			if(this._nonQueryDelegate != null)
				result = _nonQueryDelegate.EndInvoke(asyncResult);
			else
				throw new InvalidOperationException();

			// Clearing these allows the next synchronous or asynchronous start to pass
			// CheckStartOpt.
			_asynResult = null;
			_nonQueryDelegate = null;
			return result;
		}

		/// <summary>
		/// Executes the <see cref="CommandText"/> asynchronously against the <see cref="Connection"/> and 
		/// builds an <see cref="AseDataReader"/> using one of the <see cref="CommandBehavior"/> values.
		/// </summary>
		/// <returns>IAsyncResult</returns>
		public IAsyncResult BeginExecuteReader()
        {
			CheckStartOpt();
			this._readerDelegate = new ExecuteReaderDelegate(oldCommand.ExecuteReader);
			// The overloads without a behavior argument pass CommandBehavior.Default.
			this._asynResult = _readerDelegate.BeginInvoke(CommandBehavior.Default, null, null);
			return _asynResult;
        }

		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object asyncState)
        {
			CheckStartOpt();
			this._readerDelegate = new ExecuteReaderDelegate(oldCommand.ExecuteReader);
			this._asynResult = this._readerDelegate.BeginInvoke(CommandBehavior.Default, callback, asyncState);
			return _asynResult;
        }

		public IAsyncResult BeginExecuteReader(CommandBehavior behavior)
        {
			CheckStartOpt();
			this._readerDelegate = new ExecuteReaderDelegate(oldCommand.ExecuteReader);
			this._asynResult = _readerDelegate.BeginInvoke(behavior, null, null);
			return _asynResult;
        }

		public IAsyncResult BeginExecuteReader(CommandBehavior behavior, AsyncCallback callback, object asyncState)
        {
			CheckStartOpt();
			this._readerDelegate = new ExecuteReaderDelegate(oldCommand.ExecuteReader);
			this._asynResult = this._readerDelegate.BeginInvoke(behavior, callback, asyncState);
			return _asynResult;
        }

		/// <summary>
		/// Throws InvalidOperationException unless a BeginExecuteReader started on this command is
		/// pending.
		/// </summary>
		public AseDataReader EndExecuteReader(IAsyncResult asyncResult)
		{
			AseDataReader result = null;
			if(this._readerDelegate != null)
				result = _readerDelegate.EndInvoke(asyncResult);
			else
				throw new InvalidOperationException();
			this._asynResult = null;
			this._readerDelegate = null;
			return result;
		}


		/// <summary>
		/// Executes the <see cref="CommandText"/> asynchronously against the <see cref="Connection"/> and 
		/// builds an <see cref="XmlReader"/>.
		/// </summary>
		/// <returns>IAsyncResult</returns>
		public IAsyncResult BeginExecuteXmlReader()
        {
			CheckStartOpt();
			this._xmlReaderDelegate = new ExecuteXmlReaderDelegate(oldCommand.ExecuteXmlReader);
			this._asynResult = _xmlReaderDelegate.BeginInvoke(null, null);
			return _asynResult;
        }

		public IAsyncResult BeginExecuteXmlReader(AsyncCallback callback, object asyncState)
        {
			CheckStartOpt();
			this._xmlReaderDelegate = new ExecuteXmlReaderDelegate(oldCommand.ExecuteXmlReader);
			this._asynResult = _xmlReaderDelegate.BeginInvoke(callback, asyncState);
			return _asynResult;
        }

		/// <summary>
		/// Throws InvalidOperationException unless a BeginExecuteXmlReader started on this command
		/// is pending.
		/// </summary>
		public XmlReader EndExecuteXmlReader(IAsyncResult asyncResult)
		{
			XmlReader result = null;
			if(this._xmlReaderDelegate != null)
				result = _xmlReaderDelegate.EndInvoke(asyncResult);
			else
				throw new InvalidOperationException();
			this._asynResult = null;
			this._xmlReaderDelegate = null;
			return result;
		}





        /// <summary>
        /// Executes the query, and returns the first column of 
        /// the first row in the result set returned by the query. 
        /// Additional columns or rows are ignored.
        /// </summary>
        /// <returns>
        ///	The first column of the first row in the result set, 
        ///	or a <see langword="null"/> reference if the result 
        ///	set is empty.
        /// </returns>
        public override object ExecuteScalar() 
		{
			CheckStartOpt();
			return this.oldCommand.ExecuteScalar();
		}

        /// <summary>
        /// Gets the metadata information about the ColumnIndex
        /// </summary>
        /// <returns>-returned</returns>
        /// <param name="colindex">int is the zero- based index</param>
        public string GetDataTypeName(int colindex)
        {
            // Executes the whole command to read one column's type name. The reader is closed
            // before the call returns.
            AseDataReader myReader = this.ExecuteReader();
            try
            {
                myReader.Read();
                // colindex is zero-based. The check compares it against _fieldCount before
                // GetDataTypeName reads that column.
                if(myReader.oldReader._fieldCount < colindex)
                    throw new AseException(DriverMsgNumber.ERR_COLUMN_METADATA, Connection);
                return myReader.GetDataTypeName(colindex);
            }
            finally
            {
                myReader.Close();
            }
        }

        /// <summary>
        /// Executes the <see cref="CommandText"/> against the <see cref="Connection"/> and returns an <see cref="XmlReader"/> object.
        /// </summary>
        /// <remarks>
        /// The command must use the 'FOR XML AUTO' clause (with optionally the 'ELEMENT') to execute,
        /// see Transact-SQL documentation about the For XML clause in Sybase.
        /// </remarks>
        /// <returns>An <see cref="XmlReader"/> object.</returns>
        public XmlReader ExecuteXmlReader() 
		{
			return this.oldCommand.ExecuteXmlReader();
		}

		/// <summary>
		/// Creates a prepared (or compiled) version of the command on the data source.
		/// </summary>
		public override void Prepare()
		{
			this.oldCommand.Prepare();
		}
        #region Public Internal

        /// <summary>
        /// The setter updates the inner command's count as well as this one. The getter returns
        /// only the local copy, which starts at -1.
        /// </summary>
        internal long _connCount
        {
            get
            {
				return this.connCount;
            }
            set
            {
                this.oldCommand._connCount = value;
				this.connCount = value;
            }
        }

		internal IntPtr CommandHandle 
		{
			get 
			{ 
				return this.oldCommand._cmdHandle;
			}
		}
        #endregion

        #region Internal Methods

        /// <summary>
        /// Registers a datareader.
        /// </summary>
        /// <param name="reader"> The datareader to be registered</param>
        internal void RegisterReader(AseDataReader reader)
        {
			oldCommand.RegisterReader(reader);
        }

        internal void UnregisterReader(AseDataReader reader)
        {
			oldCommand.UnregisterReader(reader);
        }

		internal AseDataReader DataReader
		{
			get
			{
				return oldCommand.DataReader;
			}
		}

        #endregion

		#region ICloneable interface

		/// <summary>
		/// Returns a fresh parameter that is not attached to the Parameters collection.
		/// </summary>
		protected override DbParameter CreateDbParameter()
		{
			return new AseParameter();
		}
		#endregion

		#region Util Methods
		public override bool DesignTimeVisible 
		{
			get { return _designTimeVisible; }
			set { _designTimeVisible = value; }
		}

		/// <summary>
		/// DbCommand.ExecuteReader routes here.
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			CheckStartOpt();
			return oldCommand.ExecuteReader(behavior);
		}


		/// <summary>
		/// Every Begin/Execute entry point calls this. It refuses a new start while a previous
		/// asynchronous call on this command is still running, because the single _asynResult and
		/// delegate fields would otherwise be overwritten.
		/// </summary>
		private void 
        CheckStartOpt()
        {
			// check if the asynchronous read is completed
			if(_asynResult != null && !_asynResult.IsCompleted)
				throw new InvalidOperationException();
        } // private void CheckStartOpt


        /// <summary>
        /// Hides the functionality of AseCommand relating to the Parameters and the 'named parameters'.
        /// Also changes the command to be a stored procedure call that can be used in SELECT statement.
        /// E.g.: Users can now call EXEC GetPersonID @FName, @LName within a SELECT statement.
        /// </summary>
        /// <param name="commandText"> the string to modify</param>
        /// <returns>The string modified to return output parameter as column</returns>
        /// <example>
        /// SelectCommand.CommandText = "AseCommand.ModifyCommandTextForSchemaOnly("EXEC GetPersonID @firstname=?, @lastname=? select @firstname, @lastname");
        /// .Net application can pass input parameters and read output parameters as column. User can then issue select statement.
        /// </example>
        public static string ModifyCommandTextForSchemaOnly(string commandText)
        {
            // The command text is passed unchanged to the inner implementation, which does all the
            // rewriting.
            return Sybase.Data.AseClient1.AseCommand.ModifyCommandTextForSchemaOnly(commandText);
        }
        #endregion // Util Methods

		#region IClonable members
		
		/// <summary>
		/// The copy comes from the inner command, so its type and contents depend on the inner
		/// command's Clone.
		/// </summary>
		public object Clone()
		{
			return oldCommand.Clone();
		}

		#endregion
	} // public sealed class AseCommand : DbCommand, ICloneable
} // namespace Sybase.Data.AseClient
