/*
 * Copies rows into one destination table by one of two routes chosen per call from the connection
 * string's bulk-load setting: it either hands the whole source to AseBulkCopyBusinessBulk, or
 * builds a parameterized insert command from the destination's column schema and runs it once per
 * row. The per-row route shares state across calls: a cached schema, the insert command, a running
 * row counter, the current transaction and a shrinking timeout budget. Transactions may be opened
 * per batch, progress events may abort and roll back, and Close ends all further use. A small
 * struct at the end maps client C types to .NET types.
 */
using System;
using System.Data;
namespace Sybase.Data.AseClient
{
	public class AseBulkCopy : IDisposable
	{
		/// <summary>
		/// Column mappings set by the caller; GetDBColName looks up each source column here and
		/// falls back to a same-named, same-position destination column when none matches.
		/// </summary>
		internal AseBulkCopyColumnMappingCollection _columnsMap = new AseBulkCopyColumnMappingCollection();
		int _batchSize; 
		string _tableName;
		protected string _tableOwner;
		protected string _tableQualifier;
		internal AseConnection _conn;
		bool _isNeedClose;
		AseCommand _insertCmd;
		/// <summary>
		/// Cached rows of the destination's "columns" schema collection (COLUMN_NAME, DATA_TYPE,
		/// ORDINAL_POSITION and the table name parts); it is cleared when DestinationTableName
		/// changes to a different name.
		/// </summary>
		internal DataTable _schema;
		internal int _notifyAfter; 
		/// <summary>
		/// Rows inserted so far by the per-row route; InsertRow uses it to pace batch transactions
		/// and progress events, separately from each WriteToServer's local count.
		/// </summary>
		int _numOfRowCopied;
		internal int _timeout;
		bool _isClosed;
		internal AseBulkCopyOptions _options;
		internal AseTransaction _transaction;
		/// <summary>
		/// Holds NOBULK, BULK or FASTBULK as read by GetBulkProperty at the start of each
		/// WriteToServer.
		/// </summary>
		internal int _bulkLoad = BULK;
		private static int NOBULK   = 0;
		private static int BULK     = 1;
		private static int FASTBULK = 2;
		bool _bulk;
		public event AseRowsCopiedEventHandler AseRowsCopied;
		public AseBulkCopy(AseConnection connection)
		{
			_conn = connection;
		}

		public AseBulkCopy(string connString) 
		{
			createConnection(connString);
		}

		public AseBulkCopy(string connString, AseBulkCopyOptions copyOptions)
		{
			createConnection(connString);
			_options = copyOptions;
		}

		/// <summary>
		/// Combining UseInternalTransaction with an external transaction is rejected; a null
		/// connection in that case raises ArgumentNullException instead of the driver error.
		/// </summary>
		public AseBulkCopy(AseConnection connection, AseBulkCopyOptions copyOptions, AseTransaction externalTransaction)
		{
			if ((copyOptions & AseBulkCopyOptions.UseInternalTransaction) != 0 && externalTransaction != null) 
			{
				if (connection == null) 
				{
					throw new ArgumentNullException();
				}
				throw new AseException(DriverMsgNumber.ERR_BAD_ARGUMENT, connection);
			}
			_conn = connection;
			_options = copyOptions;
			_transaction = externalTransaction;
		}
		
        ~AseBulkCopy()
        {
            Dispose();
        }
        /// <summary>
        /// Disposes the insert command and closes the connection only if this object opened it,
        /// then marks the object closed so checkstatus rejects later calls.
        /// </summary>
        public void Close()
        {
			if (_insertCmd != null) 
			{
				_insertCmd.Dispose();
				_insertCmd = null;
			}
			CloseConnection();
			_isClosed = true;
		}
		public void Dispose()
		{
            Close();
		}
		/// <summary>
		/// bulk copy from an array of DataRows.
		/// </summary>
		/// <param name="rows">DataRows to be copied.</param>
		public void WriteToServer(DataRow[] rows)
		{
			checkstatus();
			bool isAbort = false;
			int timeout = _timeout;
			int numOfRowCopied = 0;
			DateTime startTime = DateTime.Now;
			// Empty or null input returns before any schema lookup or transaction starts.
			if (rows == null || rows.Length == 0) return;
			_bulkLoad = GetBulkProperty();
			// The first row's table defines the column layout used to build the insert command for
			// all rows.
			PrepareMetaInfo(rows[0].Table);
			_numOfRowCopied = 0;
			if (_bulk)
			{
				// The bulk route returns here, so the per-row transaction finalizing below does
				// not run.
				new AseBulkCopyBusinessBulk(rows,this,_batchSize).RunInsertsRows();
				return;
			}
			for (int i = 0; i < rows.Length; i++) 
			{
				if (InsertRow(rows[i],timeout)) 
				{
					isAbort = true;
					break;
				}
				timeout = ReCalculateTimeout(startTime);
				numOfRowCopied++;
			}
			// Unlike the other overloads, this commits even when no row was inserted, which has no
			// effect if no internal transaction was started.
			finanlizeTran(isAbort);
		}
		
		/// <summary>
		/// bulk copy from an DataTable .
		/// </summary>
		/// <param name="table">DataTable to be copied.</param>
		public void WriteToServer(DataTable table)
		{
			checkstatus();
			bool isAbort=false;
			int timeout=_timeout;
			DateTime startTime=DateTime.Now;
			DataRowCollection rows=table.Rows;
			System.Collections.IEnumerator myEnumerator=rows.GetEnumerator();
			int numOfRowCopied=_numOfRowCopied=0;

			_bulkLoad = GetBulkProperty();
			PrepareMetaInfo(table);
			if (_bulk)
			{
				// The bulk route is passed DataRowState.Unchanged as its row state.
				new AseBulkCopyBusinessBulk(table, DataRowState.Unchanged, this, _batchSize).RunInsertsRowsCollection();
				return;
			}
			while (myEnumerator.MoveNext())
			{
				if (InsertRow((DataRow)myEnumerator.Current,timeout))
				{
					isAbort = true;
					break;
				}
				timeout = ReCalculateTimeout(startTime);
				numOfRowCopied++;
			}
			if (numOfRowCopied > 0) 
			{
				finanlizeTran(isAbort);
			}
		}
		/// <summary>
		/// bulk copy from an IDataReader .
		/// </summary>
		/// <param name="reader">IDataReader to be copied.</param>
		public void WriteToServer(IDataReader reader)
		{
			checkstatus();
			bool isAbort = false;
			int timeout = _timeout;
			DateTime startTime = DateTime.Now;
			// The destination schema is loaded here because PrepareMetaInfo is not used for
			// readers; the insert command is built from the reader's own schema table instead.
			GetSchema();
			_bulkLoad = GetBulkProperty();
			if (_bulk)
			{
				new AseBulkCopyBusinessBulk(reader,this,_batchSize).RunInsertsRowsReader();
				return;
			}

			DataTable schema = reader.GetSchemaTable();
			GenerateInsertCmdByReaderMetaInfo(schema);
			int numOfCol = schema.Rows.Count;
			// One value buffer, sized to the reader's column count, is reused for every row;
			// InsertRow copies its values into parameters before the next Read.
			object[] dataValues = new object[numOfCol];
			int numOfRowCopied = _numOfRowCopied = 0;

			while (reader.Read()) 
			{
				reader.GetValues(dataValues);
				if (InsertRow(dataValues, timeout)) 
				{
					isAbort = true;
					break;
				}
				timeout = ReCalculateTimeout(startTime);
				numOfRowCopied++;
			}
			if (numOfRowCopied > 0) 
			{
				finanlizeTran(isAbort);
			}
		}
		/// <summary>
		/// Maps the connection string's bulk-load property: "1" gives BULK, "2" gives FASTBULK, and
		/// anything else, including absence, gives NOBULK; the two bulk values also set _bulk.
		/// </summary>
		private int GetBulkProperty()
		{
			int bulkLoad = NOBULK;
			ConnectionProperties properties = new ConnectionProperties();
			properties.FullString = _conn.ConnectionString;
			string bulkLoadProp = (string) properties.GetValue(ConnectionProperties._EnableBulkLoad);
			if(bulkLoadProp  != null && bulkLoadProp.CompareTo("1")==0)
			{
				bulkLoad=BULK;
			}
			else if(bulkLoadProp  != null && bulkLoadProp.CompareTo("2")==0)
			{
				bulkLoad=FASTBULK;
			}
			if(bulkLoad==BULK || bulkLoad==FASTBULK)
				_bulk=true;
			return bulkLoad;

		}
		/// <summary>
		/// bulk copy from an DataTable  with the given rowstate.
		/// </summary>
		/// <param name="table">DataTable to be copied.</param>
		/// <param name="rowState">rowState to be copied.</param>
		public void WriteToServer(DataTable table, DataRowState rowState)
		{
			checkstatus();
			bool isAbort=false;
			int timeout=_timeout;
			DateTime startTime=DateTime.Now;
			DataRowCollection rows=table.Rows;
			System.Collections.IEnumerator myEnumerator=rows.GetEnumerator();
			int numOfRowCopied=_numOfRowCopied=0;

			_bulkLoad = GetBulkProperty();
			PrepareMetaInfo(table);
			if (_bulk)
			{
				AseBulkCopyBusinessBulk aseBulkCopyBusiness = new AseBulkCopyBusinessBulk(table, rowState, this, _batchSize);
				aseBulkCopyBusiness.RunInsertsRowsCollectionAndRowState();
				return;
			}
			
			while (myEnumerator.MoveNext()) 
			{
				// Rows in any other state are skipped and not counted, so a table with no matching
				// rows commits nothing.
				if (((DataRow)myEnumerator.Current).RowState == rowState) 
				{
					if (InsertRow((DataRow)myEnumerator.Current,timeout))
					{
						isAbort = true;
						break;
					}
					timeout = ReCalculateTimeout(startTime);
					numOfRowCopied++;
				}
			}
			if (numOfRowCopied > 0) 
			{
				finanlizeTran(isAbort);
			}
		}
        
		/// <summary>
		/// Raises the progress event once the given count reaches at least NotifyAfter; an abort
		/// rolls back only when a transaction exists, and checkstatus afterwards stops the copy if
		/// the handler closed this object.
		/// </summary>
		internal bool CheckRollback(int numOfRowCopied)
		{
			bool isAbort = false;
			if (_notifyAfter != 0) 
			{
				if(numOfRowCopied >= _notifyAfter && AseRowsCopied != null)
				{
					AseRowsCopiedEventArgs e = new AseRowsCopiedEventArgs(numOfRowCopied);
					AseRowsCopied(this,e);
					if( e.Abort && _transaction != null)
					{
						_transaction.Rollback();
						isAbort = true;
					}
					checkstatus();
				}
			}
			return isAbort;
		}

		private bool InsertRow(DataRow curRow, int tmpTO)
		{
			object[] rowValues=curRow.ItemArray;
			return InsertRow(rowValues, tmpTO);
		}
		private bool InsertRow(object[] rowValues, int tmpTO) 
		{
			bool isAbort = false;
			// The internal transaction is opened before the timeout check and the insert, so a
			// batch's first row runs inside it.
			startInternalTran(_numOfRowCopied);
			// A nonzero timeout whose remaining budget has reached exactly zero is treated as
			// expired before the row is sent.
			if (_timeout != 0 && tmpTO == 0) 
			{
				throw new AseException(DriverMsgNumber.ERR_COMMAND_TIMEOUT, _conn);
			}
			for(int i=0;i < rowValues.Length; i++) 
			{
				// Values are assigned by position, so the source's column order must match the
				// parameter order built by GenerateInsertCmd.
				_insertCmd.Parameters[i].Value = rowValues[i];
			}
			_insertCmd.CommandTimeout = tmpTO;
			_insertCmd.Transaction = _transaction;
			try
			{
				_insertCmd.ExecuteNonQuery();
			}
			catch
			{
				if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0 && _transaction != null)
				{
					_transaction.Rollback();
					_transaction = null;
				}
				throw;
			}
			_numOfRowCopied++;
			if (_notifyAfter != 0) 
			{
				// Fires after every NotifyAfter-th row; with NotifyAfter 100 the event sees counts
				// 100, 200, 300, and so on.
				if (_numOfRowCopied % _notifyAfter == 0 && AseRowsCopied != null) 
				{
					AseRowsCopiedEventArgs e = new AseRowsCopiedEventArgs(_numOfRowCopied);
					AseRowsCopied(this,e);
					if( e.Abort)
					{
						if (_transaction != null)
						{
							_transaction.Rollback();
						}
						isAbort = true;
					}
					checkstatus();
				}
			}
			// After an abort and rollback the batch commit is skipped, and the caller stops the
			// loop.
			if (!isAbort) {
				endInternalTran(_numOfRowCopied);
			}
			return isAbort;
		}

		/// <summary>
		/// Returns the seconds left of BulkCopyTimeout, rounding elapsed time to the nearest
		/// second; with a 30 s timeout and 12.6 s elapsed, (12600 + 500) / 1000 gives 13, leaving
		/// 17. A timeout of 0 means no limit and stays 0.
		/// </summary>
		private int ReCalculateTimeout(DateTime startTime)
		{
			int timeout = 0;
			if (_timeout != 0) 
			{
				timeout = _timeout - (int) ((DateTime.Now.Subtract(startTime).TotalMilliseconds+500) / 1000);
				if (timeout < 0) 
				{
					throw new AseException(DriverMsgNumber.ERR_COMMAND_TIMEOUT, _conn);
				}
			}
			return timeout;
		}
		private void CloseConnection() 
		{
			if (_isNeedClose) 
			{
				_isNeedClose = false;
				_conn.Close();
			}
		}

		private void GenerateInsertCmd(DataTable rowFmt) 
		{
			if (_tableName == null) 
			{
				throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, _conn);
			}
			string insertStr = "insert into " + _tableName + " (";
			if (_insertCmd != null)
			{
				_insertCmd.Dispose();
			}
			_insertCmd = new AseCommand();
			_insertCmd.Connection = _conn;
			string parmStr = " values (";
			int paraCnt = 0;
			foreach (DataColumn column in rowFmt.Columns) 
			{
				string colName = column.ColumnName;
				int colInx = column.Ordinal;
				DataRow schemaInfo = GetDBColName(colName, colInx);
				string columnName = (string)schemaInfo["COLUMN_NAME"];
				string paraName = "@" + columnName;
				if (paraCnt != 0) 
				{
					insertStr+=",";
					parmStr+=",";
				}
				paraCnt++;
				insertStr+=columnName;
				parmStr+=paraName;

				AseDbType paraType = SQLName2AseDbType((string)schemaInfo["DATA_TYPE"]);
				AseParameter parm = new AseParameter(paraName, paraType);
				_insertCmd.Parameters.Add(parm);
			}
			insertStr = insertStr + ")" + parmStr + ")";
            _insertCmd.CommandText = insertStr;
			if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity) 
			{
				EnableIdentityInsert();
			}
		}
		private void EnableIdentityInsert()
		{
			string tableOwner=_schema.Rows[0]["TABLE_SCHEMA"] as string;
			string tableCatalog=_schema.Rows[0]["TABLE_CATALOG"] as string;
			string tableName =_schema.Rows[0]["TABLE_NAME"] as string;
			using (AseCommand tmpCmd = _conn.CreateCommand())
			{
				tmpCmd.CommandText = "set identity_insert " + tableCatalog + "." + tableOwner + "." + tableName + " on";
				tmpCmd.CommandTimeout = _timeout;
				tmpCmd.Transaction = _transaction;
				tmpCmd.CommandType = System.Data.CommandType.Text;
				try
				{
					tmpCmd.ExecuteNonQuery();
				}
				catch (AseException)
				{
					throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, null);
				}
			}
		}
		private void GenerateInsertCmdByReaderMetaInfo(DataTable rowFmt) 
		{
			if (_tableName == null) 
			{
				throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, _conn);
			}
			string insertStr = "insert into " + _tableName + " (";
			if (_insertCmd != null)
			{
				_insertCmd.Dispose();
			}
			_insertCmd = new AseCommand();
			_insertCmd.Connection = _conn;
			string parmStr = " values (";
			int paraCnt = 0;
            foreach (DataRow row in rowFmt.Rows) 
			{
                string colName = (string)row["ColumnName"];
                int colInx = (int)row["ColumnOrdinal"];

				DataRow schemaInfo = GetDBColName(colName, colInx);
				string columnName = (string)schemaInfo["COLUMN_NAME"];
				string paraName = "@" + columnName;
				if (paraCnt != 0) 
				{
					insertStr+=",";
					parmStr+=",";
				}
				paraCnt++;
				insertStr+=columnName;
				parmStr+=paraName;

				AseDbType paraType = SQLName2AseDbType((string)schemaInfo["DATA_TYPE"]);
				AseParameter parm = new AseParameter(paraName, paraType);
				_insertCmd.Parameters.Add(parm);
			}
			insertStr = insertStr + ")" + parmStr + ")";
			_insertCmd.CommandText = insertStr;

			// With KeepIdentity, explicit identity values are enabled for the table, using the
			// name parts from the first schema row; any server error is rethrown as an
			// internal-error exception.
			if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity) 
			{
				EnableIdentityInsert();
			}
		}

		/// <summary>
		/// Resolves a source column to its destination schema row; an explicit mapping without a
		/// destination name is resolved by ORDINAL_POSITION, otherwise by exact name match. For
		/// example, unmapped source column "id" at position 0 matches the schema row whose
		/// COLUMN_NAME is "id".
		/// </summary>
		DataRow GetDBColName(string clientColName, int clientColInx) 
		{
			AseBulkCopyColumnMapping colMap = new AseBulkCopyColumnMapping();
			colMap.SourceColumn = clientColName;
			colMap.SourceOrdinal = clientColInx;
			int index = _columnsMap.IndexOf(colMap);
			AseBulkCopyColumnMapping curColMap = null;
			if (index != -1) {
				curColMap = _columnsMap[index];
			} else {
				curColMap = colMap;
				curColMap.DestinationColumn = clientColName;
				curColMap.DestinationOrdinal = clientColInx;
			}

			if (curColMap.DestinationColumn == null) 
			{
				// A mapping with neither destination name nor ordinal cannot be resolved.
				if (curColMap.DestinationOrdinal == -1) 
				{
					throw new ArgumentException();
				}
				foreach (DataRow row in _schema.Rows) 
				{
					if ((int)row["ORDINAL_POSITION"] == curColMap.DestinationOrdinal) 
					{
						curColMap.DestinationColumn = (string)row["COLUMN_NAME"];
						return row;
					}
				}
				if (curColMap.DestinationColumn == null) 
				{
					throw new ArgumentException();
				}
			} 
			else 
			{
				foreach (DataRow row in _schema.Rows) 
				{
					if (((string)row["COLUMN_NAME"]).CompareTo(curColMap.DestinationColumn) == 0) 
					{
						curColMap.DestinationOrdinal = (int)row["ORDINAL_POSITION"];
						return row;
					}
				}
				throw new ArgumentException("Unable to map columns. Check to ensure correct number of column mappings and that all columns exist.");
			}

			return null;
		}
		/// <summary>
		/// Loads the destination columns once per table name; if the qualifying database differs
		/// from the current one, it switches to that database for the lookup and then switches
		/// back.
		/// </summary>
		void GetSchema() 
		{
			if (_schema == null) 
			{
				string previousDatabase = null;
				string collectionName = "columns";
				string[] restrictions = new string[3];
				restrictions[0] = _tableName;
				restrictions[1] = _tableOwner;
				restrictions[2] = _tableQualifier;
				if (_tableQualifier != null && _tableQualifier != _conn.Database) 
				{
					previousDatabase = _conn.Database;
					_conn.ChangeDatabase(_tableQualifier);
				}

				_schema = _conn.GetSchema(collectionName, restrictions);
				if (_tableQualifier != null && previousDatabase != null) 
				{
					_conn.ChangeDatabase(previousDatabase);
				}
			}
		}

		private void PrepareMetaInfo(DataTable clientTableFmt) 
		{
			GetSchema();
			// The bulk route builds its own statements, so the insert command is only needed for
			// per-row copying.
			if (!_bulk)
			{
				GenerateInsertCmd(clientTableFmt);
			}
		}
		private void checkstatus() 
		{
			if (_isClosed) 
			{
				throw new InvalidOperationException();
			}
		}
		public int BatchSize 
		{
			get{return _batchSize;}
			set{_batchSize = value;}
		}
		public AseBulkCopyColumnMappingCollection ColumnMappings 
		{
			get{return _columnsMap;}
		}
		public string DestinationTableName 
		{
			get{return _tableName;}
			set {
				if (_tableName != null && _tableName.CompareTo(value) != 0) 
				{
					_schema = null;
				}
                // "t" means table t in the current database, "o.t" means owner o and table t, and
                // "d.o.t" sets all three parts; an empty owner, as in "d..t", becomes null.
                string[] nameVector = value.Split('.');
                if (nameVector.Length == 1) 
				{
                    _tableName = nameVector[0];
                    _tableOwner = null;
                    _tableQualifier = this._conn.Database;
                } 
				else if (nameVector.Length == 2) 
				{
                    _tableOwner = nameVector[0];
                    _tableName = nameVector[1];
                    _tableQualifier = this._conn.Database;
                }
				else if (nameVector.Length == 3) 
				{
                    _tableQualifier = nameVector[0];
					if(nameVector[1] == "")
						nameVector[1] = null;
                    _tableOwner = nameVector[1];
                    _tableName = nameVector[2];
                }
            }
		}
		public int NotifyAfter 
		{
			get{return _notifyAfter;}
			set{_notifyAfter = value;}
		}
		public int BulkCopyTimeout 
		{
			get{return _timeout;}
			set{_timeout = value;}
		}
		/// <summary>
		/// Matches the first space-separated word, or the first two words, of the lowercased type
		/// name, and the first table entry that matches wins; for example, "INT identity" yields Integer. An unknown
		/// type throws ArgumentOutOfRangeException.
		/// </summary>
		private static AseDbType SQLName2AseDbType(string sqlName) 
		{
			if (sqlName == null) 
			{
				throw new ArgumentNullException();
			}
			char[] seperators = new char[1];
			seperators[0] = ' ';
			foreach (SQLStrAseEnuMap map in Name2TypeMap) 
			{
				string[] nameVector=sqlName.ToLower().Split(seperators);
				if (map.sqlString.Equals(nameVector[0]) ||
					(nameVector.Length > 1 && map.sqlString.Equals(nameVector[0] + " " + nameVector[1]))) 
				{
					return map.aseDbType;
				}
			}
			throw new ArgumentOutOfRangeException();
		}
		/// <summary>
		/// Opens a connection owned by this object and flags it so CloseConnection closes it later;
		/// any previously owned connection is closed first.
		/// </summary>
		private void createConnection(string connString) 
		{
			if (connString == null) 
			{
				throw new ArgumentNullException();
			}
			if (connString.Length == 0) 
			{
				throw new ArgumentException();
			}
			CloseConnection();
			_conn = new AseConnection(connString);
			_conn.Open();
			_isNeedClose = true;
		}
		/// <summary>
		/// Under UseInternalTransaction, begins a transaction at row 0 when BatchSize is 0, which
		/// makes one transaction for the whole copy, or whenever the row count is a multiple of
		/// BatchSize.
		/// </summary>
		private void startInternalTran(int numOfRows) 
		{
			if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0 ) 
			{
				if (numOfRows == 0 && _batchSize == 0 || 
					(_batchSize != 0 && (numOfRows) % _batchSize == 0 )) 
				{
					_transaction = _conn.BeginTransaction();
				}
			}
		}
		/// <summary>
		/// Commits and clears the internal transaction when the batch condition holds, so the next
		/// startInternalTran can begin a new one.
		/// </summary>
		private void endInternalTran(int numOfRows) 
		{
			if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0 ) 
			{
				if (_batchSize != 0 && numOfRows % _batchSize == 0) 
				{
					_transaction.Commit();
					_transaction = null;
				}
			}
		}


		/// <summary>
		/// Commits any internal transaction still open at the end of a copy unless it was aborted,
		/// which would have rolled it back already.
		/// </summary>
		private void finanlizeTran(bool isAbort) 
		{
			if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0 ) 
			{
				if (_transaction != null && !isAbort) 
				{
					_transaction.Commit();
					_transaction = null;
				}
			}
		}
        #region SQLName2TypeMap
        struct SQLStrAseEnuMap{
            public string sqlString;
            public AseDbType aseDbType;
            public SQLStrAseEnuMap(string sqlString, AseDbType aseDbType){
                this.sqlString = sqlString;
                this.aseDbType = aseDbType;
            }
        }
        private static SQLStrAseEnuMap[] Name2TypeMap = 
			{new SQLStrAseEnuMap("char", AseDbType.Char),
            new SQLStrAseEnuMap("varchar", AseDbType.VarChar),
            new SQLStrAseEnuMap("unichar", AseDbType.UniChar),
            new SQLStrAseEnuMap("univarchar", AseDbType.UniVarChar),
            new SQLStrAseEnuMap("nchar", AseDbType.NChar),
            new SQLStrAseEnuMap("nvarchar", AseDbType.NVarChar),
            new SQLStrAseEnuMap("binary", AseDbType.Binary),
            new SQLStrAseEnuMap("bit", AseDbType.Bit),
            new SQLStrAseEnuMap("money", AseDbType.Money),
            new SQLStrAseEnuMap("date", AseDbType.Date),
            new SQLStrAseEnuMap("datetime", AseDbType.DateTime),
            new SQLStrAseEnuMap("decimal", AseDbType.Decimal),
            new SQLStrAseEnuMap("double", AseDbType.Double),
            new SQLStrAseEnuMap("float", AseDbType.Double),
            new SQLStrAseEnuMap("smallint", AseDbType.SmallInt),
            new SQLStrAseEnuMap("int", AseDbType.Integer),
            new SQLStrAseEnuMap("binary", AseDbType.Binary),
            new SQLStrAseEnuMap("tinyint", AseDbType.TinyInt),
            new SQLStrAseEnuMap("time", AseDbType.Time),
            new SQLStrAseEnuMap("unsigned smallint", AseDbType.UnsignedSmallInt),
            new SQLStrAseEnuMap("unsigned int", AseDbType.UnsignedInt),
            new SQLStrAseEnuMap("bigint", AseDbType.BigInt),
            new SQLStrAseEnuMap("unsigned bigint", AseDbType.UnsignedBigInt),
            new SQLStrAseEnuMap("numeric", AseDbType.Numeric),
            new SQLStrAseEnuMap("image", AseDbType.Image),
            new SQLStrAseEnuMap("real", AseDbType.Real),
            new SQLStrAseEnuMap("smallmoney", AseDbType.SmallMoney),
            new SQLStrAseEnuMap("smalldatetime", AseDbType.SmallDateTime),
            new SQLStrAseEnuMap("bigdatetime", AseDbType.DateTime),
            new SQLStrAseEnuMap("text", AseDbType.Text),
            new SQLStrAseEnuMap("unitext", AseDbType.Unitext),
            new SQLStrAseEnuMap("timestamp", AseDbType.TimeStamp),
            new SQLStrAseEnuMap("varbinary", AseDbType.VarBinary)
            };
        #endregion
    }
    #region CType2TypeMap
    /// <summary>
    /// Pairs a client C type code with the .NET type used for its values; GetTypeFromCType returns
    /// the first pair whose code matches and throws NotSupportedException naming the code when none
    /// does.
    /// </summary>
    internal struct CTypeMap
    {
        public CTypes cType;
        public Type type;
        public CTypeMap(CTypes cType, Type type)
        {
            this.cType = cType;
            this.type = type;
        }

        internal static Type GetTypeFromCType(CTypes cType)
        {
            foreach (CTypeMap map in CType2TypeMap)
            {
                if (map.cType == cType)
                    return map.type;
            }

            throw new NotSupportedException("AseDataReader.GetDataTypeName: " + Enum.GetName(typeof(CTypes), cType));
        }

        private static CTypeMap[] CType2TypeMap =
		{
			new CTypeMap(CTypes.SQL_C_SLONG,		typeof(System.Int32)),		/* SLONG */
			new CTypeMap(CTypes.SQL_C_LONG,			typeof(System.Int32)),		/* LONG */
			new CTypeMap(CTypes.SQL_C_ULONG,		typeof(UInt32)),		/* ULONG */
			new CTypeMap(CTypes.SQL_C_SSHORT,		typeof(Int16)),			/* SSHORT */
			new CTypeMap(CTypes.SQL_C_SHORT,		typeof(Int16)),	    	/* SHORT */
			new CTypeMap(CTypes.SQL_C_USHORT,		typeof(UInt16)),		/* USHORT */
            new CTypeMap(CTypes.SQL_C_SBIGINT,      typeof(Int64)),
            new CTypeMap(CTypes.SQL_C_UBIGINT,      typeof(UInt64)),
			new CTypeMap(CTypes.SQL_C_TINYINT,		typeof(byte)),			/* TINYINT */
			new CTypeMap(CTypes.SQL_C_STINYINT,		typeof(sbyte)),			/* STINYINT */
			new CTypeMap(CTypes.SQL_C_UTINYINT,		typeof(byte)),			/* UTINYINT */
			new CTypeMap(CTypes.SQL_C_BIT,			typeof(bool)),			/* BIT */
			new CTypeMap(CTypes.SQL_C_FLOAT,		typeof(Single)),		/* REAL */
			new CTypeMap(CTypes.SQL_C_DOUBLE,		typeof(Double)),		/* DOUBLE */
			new CTypeMap(CTypes.SQL_C_CHAR,			typeof(String)),		/* CHAR */
			new CTypeMap(CTypes.SQL_C_NUMERIC,		typeof(Decimal)),		/* NUMERIC */
			new CTypeMap(CTypes.SQL_C_DATE,			typeof(DateTime)),		/* DATE */
			new CTypeMap(CTypes.SQL_C_TIME,			typeof(DateTime)),		/* TIME */
			new CTypeMap(CTypes.SQL_C_TYPE_DATE,    typeof(DateTime)),            
			new CTypeMap(CTypes.SQL_C_TYPE_TIME,    typeof(DateTime)),        
			new CTypeMap(CTypes.SQL_C_TIMESTAMP,	typeof(DateTime)),		/* TIMESTAMP */ 
            new CTypeMap(CTypes.SQL_C_TYPE_TIMESTAMP, typeof(DateTime)),
			new CTypeMap(CTypes.SQL_C_BINARY,		typeof(byte[])),		/* BINARY */ 
			new CTypeMap(CTypes.SQL_C_WCHAR,		typeof(string)),		
		};
    }

    #endregion
}
