/*
 * Implements an ADO.NET data reader that walks the results of a command, pulling rows from a
 * native result-set handle through `Unmanaged` calls and a `DataInputStreamBuffer`, and decoding
 * each column into an object array. `SetHasNext` opens the first result. `SetupMetaData` builds a
 * `RowManager` that supplies column metadata and the visible-column index map.
 * `Perform_RetrieveHasNextRow` decides whether another row follows, `Peform_Next` decodes it, and
 * the typed getters read from `_currentRow` and `_isNullOrLen`. `NextResult` first skips leftover
 * rows with `Peform_Skip_Next` before moving to the next handle, while `Close` and `Dispose` drain
 * results, release the handle, drop the command and close the connection when
 * `CommandBehavior.CloseConnection` is set. Every native return code passes through `CheckResult`,
 * which turns errors into exceptions and info codes into InfoMessage events.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient1
{
	/// <summary>
	/// Holds all reading state for a separate `AseClient.AseDataReader` kept in `thisReader`; that
	/// object, not this one, is registered with the command, reported in trace events and passed to
	/// `GC.SuppressFinalize`.
	/// </summary>
	sealed internal class AseDataReader : MarshalByRefObject, IDataReader, IDataRecord, IEnumerable, IListSource {
        private AseClient.AseDataReader thisReader;
        internal bool _trace = false;
        internal bool _isClosed;
        private AseClient.AseCommand _command;
		private CommandBehavior _commandBehavior;
		private bool _disposed = false;
		private bool _bNoResultSet = false;
		internal int _fieldCount = 0;
		private DataTable _schema;
		private bool _hasRows;
		private bool _hasNextResult = false;
		/// <summary>
		/// Per-TDS-column flag written by `Peform_Next` for each row: -1 when the column's data
		/// length was zero (a null), 0 when a value sits in `_currentRow` at the same index.
		/// </summary>
		internal int[] _isNullOrLen;
		/// <summary>
		/// Count of visible columns, which is what ordinals range over; `_numOfTdsCols` counts
		/// every column on the wire, and rows are decoded for all of those.
		/// </summary>
		private int _numOfCols;
		private CTypes[] _cType;
		private object[] _currentRow;
		/// <summary>
		/// Maps a visible ordinal to a TDS column index; when null, ordinals index the TDS columns
		/// directly.
		/// </summary>
		internal int[] _readibleColInx;
		/// <summary>
		/// True once `Perform_RetrieveHasNextRow` has answered for the upcoming row, so a repeated
		/// call returns `_hasNextRow` without touching the stream; `Peform_Next` and
		/// `Peform_Skip_Next` clear it after consuming the row.
		/// </summary>
		private bool _isOnData;
		private DataRow[] _rowMetaData;
		private IntPtr _ursHandle = IntPtr.Zero;
		/// <summary>
		/// Stays -1 until the native layer reports a non-negative update count.
		/// </summary>
		private int _recordsAffected = UninitializedNumericField;
		private int _numOfTdsCols = UninitializedNumericField;
        internal static int UninitializedNumericField = -1;
		private DataInputStreamBuffer _inputStream;
		// The first result's meta type, for a stream built on a later result.
		private int _metaType;
		private bool _hasNextRow = true;
		/// <summary>
		/// Rows answered since the last `RS_EndHasNext` call; that call receives the count and it
		/// is then reset to 0.
		/// </summary>
		private int _numOfRowsFetched = 0;
		internal RowManager _rowManager;
		/// <summary>
		/// Set by the first successful `Read`, and used by `CheckSingleRow` to stop after one row.
		/// </summary>
		private bool _anyRowsReturned = false;
        internal AseDataReader oldReader;

		/// <summary>
		/// Opens the first result; the constructor makes no native call, so until this runs the
		/// handle stays zero and `Read` returns false. `_hasNextResult` becomes true when the
		/// native layer reports `isEnd` as 1.
		/// </summary>
		internal void SetHasNext() {
			_hasNextResult = SetupTdsResultSet();
		}
		
		/// <summary>
		/// Tracing is fixed at construction: it is on only if the connection already has a tracer
		/// at this point.
		/// </summary>
		internal AseDataReader( AseClient.AseDataReader realReader, AseClient.AseCommand command, CommandBehavior commandBehavior )
		{
            thisReader = realReader;
            oldReader = this;
			_command = command;
			_commandBehavior = commandBehavior;
			_command.RegisterReader(thisReader);
			if (_command != null && _command._connection != null
				&& _command._connection._tracer != null) {
				_trace = true;
			}
		}

		/// <summary>
		/// `ResetResultState` releases any previous handle before `CMD_PerformGetResultSet`
		/// supplies a new one. A zero handle means the result carries no rows, for example a plain
		/// update, and `Read` will then return false. The return value feeds `_hasNextResult`: true
		/// when `isEnd` is 1.
		/// </summary>
		private bool SetupTdsResultSet() {
			ResetResultState();
			int isEnd, metaType, isNeedInitReader, curPos_RC;
			byte rmtType;
			int res = Unmanaged.CMD_PerformGetResultSet(
									_command.CommandHandle, 
									out _ursHandle,
									out isEnd,
									out metaType,
									out curPos_RC,
									out isNeedInitReader,
									out rmtType);
			CheckResult(res);
			_metaType = metaType;
			if (_ursHandle == IntPtr.Zero) {
				_bNoResultSet = true;
			}
			if ( !_bNoResultSet ) {
				// The stream is created once and reused for later results, switched to each new
				// handle.
				if ( _inputStream == null ) {
					_inputStream = new DataInputStreamBuffer(_ursHandle, _command, metaType, isNeedInitReader);
				} else {
					_inputStream.SetResultSetHandle(_ursHandle);
				}
				// The PDU must be loaded before `SetupMetaData`, because `RowManager.Read`
				// consumes the row format from this stream.
				res = _inputStream.LoadPdu(false);
				CheckResult(res);

				SetupMetaData(rmtType);
			}
			
			// With `isEnd` 0, no later `NextResult` reaches `GetNextResult`, so output parameters
			// are processed here.
			if (isEnd == 0) {
				_command.ProcessOutParams();
			}
			// Runs whether or not a result set came back, so an update-only batch still reports
			// its count.
			UpdateTotalRecordsAffected();
			return (isEnd == 1);
		}

		~AseDataReader() {
			Dispose(false);
		}
		
		/// <summary>
		/// `RowManager.Read` parses the column format; the counts and the visible-index map come
		/// from it. `_isOnData` is cleared first so the `Perform_RetrieveHasNextRow(true)` call
		/// takes its init path, which sizes the row arrays and sets `_hasRows` for this result.
		/// </summary>
		private void SetupMetaData(byte rmtType) {
			_rowManager = new RowManager(_inputStream, rmtType);
			_rowManager.Read();
			_numOfRowsFetched = 0;
			
			_numOfTdsCols = _rowManager.GetNumOfTdsCols();
			_numOfCols = _rowManager.GetNumCols();
			_fieldCount = _numOfCols;

			_readibleColInx = _rowManager.GetVisibleColInxes();
	
			_hasNextRow = true;
			_isOnData = false;
			Perform_RetrieveHasNextRow(true);
		}

		/// <summary>
		/// Zero is success. Codes at or above `ERR_MIN_CONN_CLT_MSG_NUMBER` become a driver
		/// `AseException`. TDS errors become an `AseException` built from the command's error
		/// collection, or an `AseFailoverException` for failover. Info codes raise InfoMessage and
		/// return normally, and any other nonzero code returns without effect.
		/// </summary>
		private void CheckResult(int res) {
			if ( res != 0 ) {
				if (res>=(int)DriverMsgNumber.ERR_MIN_CONN_CLT_MSG_NUMBER) {
					throw new AseException((DriverMsgNumber)res, _command.Connection);
				} else if (Unmanaged.IsTdsError(res)) {
					if (!Unmanaged.IsTdsFailover(res)) {
						AseErrorCollection errors = AseErrorCollection.GetErrors(_command);
						// Every collected error is inspected; a match on `ERR_INTERRUPTED` closes
						// the connection and marks the reader closed, but the exception is still
						// thrown afterwards.
						for (int i = 0; i < errors.errorList.Count; i++) {
							AseError ex = errors.errorList[i] as AseError;
							if (ex.MessageNumber == (int)DriverMsgNumber.ERR_INTERRUPTED) {
								_command.Connection.Close();
								_isClosed = true;
							}	
						}
						throw new AseException(errors);
					} else {
						throw new AseFailoverException(AseErrorCollection.GetErrors(_command)); //failover
					}
				}
				else if (Unmanaged.IsTdsInfo(res)) {
					_command.Connection.OnInfoMessage(AseInfoMessageEventArgs.Create(_command));
				}
			}
		}

		/// <summary>
		/// Releases the result handle by draining remaining results. Native errors numbered as
		/// canceled, closed, disconnected or function-fail, and access violations from native code,
		/// are absorbed after flagging the connection as bad; any other `AseException` propagates.
		/// The command is then dropped with full unregistration.
		/// </summary>
		public void Close()
		{
			if (_trace) {OnTraceEnterEvent("Close", null);}
			if (HaveUrsHandle()) {
				try {
					CloseUrsHandle();
				} catch (AseException ase) {
                    // Only the first error in the collection decides whether the exception is
                    // absorbed.
                    if (ase.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_CANCELED || 
                                ase.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_CLOSED_CONNECTION ||
                                ase.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_FUNCTION_FAIL ||
                                ase.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_DISCONNECTED ||
                                ase.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_DISCONNECTED_ERR_CLOSED_CONNECTION)
                        MarkBadConnection();
                    else
                        throw ase;
				} catch (AccessViolationException) {
					MarkBadConnection();
				}
			}
			// Exit tracing has to happen before `DropCommand`, because the trace helpers need
			// `_command` and do nothing once it is null.
			if (_trace) {OnTraceExitEvent("Close", null);}
			AseConnection connection  = null;
			if (HaveCommand()) {
				connection = DropCommand(true);
			}
			// `ShouldCloseConnection` is false when there was no live command, since `connection`
			// then stays null.
			if (ShouldCloseConnection(connection)) {
				CloseConnection(connection);
				_isClosed = true;
			}
		}

        /// <summary>
        /// Flags the connection's implementation as bad; a `NullReferenceException` from the chain
        /// of lookups is swallowed so callers inside exception handlers are not interrupted.
        /// </summary>
        internal void MarkBadConnection()
        {
            try
            {
                if (_command != null && _command._connection != null && _command._connection._impl != null)
                {
                    _command._connection._impl._badConnection = true;
                }
            }
            catch (System.NullReferenceException) { }
        }
    
		
		/// <summary>
		/// Variant used when the caller controls unregistration. It drains results through the
		/// public `NextResult`, closes the handle with `RS_Close`, forces `_hasNextResult` false so
		/// later `NextResult` calls return false, then drops the command, closing the TDS command
		/// only when `isNeedUnregCmd` is true.
		/// </summary>
		internal void Close(bool isNeedUnregCmd)
		{
			while( NextResult() ) {};

			if ( HaveUrsHandle() ) {
				Unmanaged.RS_Close( _ursHandle );
				_ursHandle = IntPtr.Zero;
				_isClosed = true;
			}
			//now check if no more results
			_hasNextResult = false;
			//now cleanup..
			if (_trace) {OnTraceExitEvent("Close", null);}
			AseConnection connection  = null;
			if (HaveCommand()) {
				connection = DropCommand(isNeedUnregCmd);
			}
			if (ShouldCloseConnection(connection)) {
				CloseConnection(connection);
				_isClosed = true;
			}
		}

		private void CloseConnection(AseConnection connection) {
			connection.Close();
			_isClosed = true;
		}

		/// <summary>
		/// Tests the `CloseConnection` flag bit, so it also matches when other behavior flags are
		/// combined with it.
		/// </summary>
		private bool ShouldCloseConnection(AseConnection connection) {
			return connection != null && (_commandBehavior & CommandBehavior.CloseConnection) > 0;
		}

		/// <summary>
		/// The connection is captured before `_command` is cleared, since callers need it
		/// afterwards to decide whether to close it.
		/// </summary>
		private AseConnection DropCommand(bool isNeedUnregCmd)
		{
			AseConnection connection = _command.Connection;
			_command.UnregisterReader(thisReader);
			if (isNeedUnregCmd)
			{
				_command.CloseTdsCmd();		
				connection.UnregisterCommand(_command);
			}
			_command = null;
			return connection;
		}

		/// <summary>
		/// A command in the `Disposed` state counts as absent, so `Close` then neither unregisters
		/// it nor closes the connection.
		/// </summary>
		private bool HaveCommand()
		{
			if ( _command != null && _command.GetCommandState() != AseCommandState.Disposed) {
				return true;
			}
			return false;
		}

		private void CloseUrsHandle()
		{
			// Draining results can run `ResetResultState`, which clears both `_bNoResultSet` and
			// `_isClosed`. The flag from before draining is therefore restored, and it decides
			// whether `_isClosed` is set again.
			bool bNoResultSet = _bNoResultSet;
			while (NextResult());
			if (HaveUrsHandle()) {
				Unmanaged.RS_Close(_ursHandle);
				_ursHandle = IntPtr.Zero;
			}
			_bNoResultSet = bNoResultSet;
			if (!_bNoResultSet) {
				// non-cached result set must be closed automatically
				_isClosed = true;
			}
		}

		private bool HaveUrsHandle()
		{
			return _ursHandle != IntPtr.Zero;
		}

		/// <summary>
		/// Finalization is suppressed for `thisReader`; this object's own finalizer still runs
		/// `Dispose(false)`, which then finds the handle already zero.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(thisReader);
		}

		/// <summary>
		/// The disposing path runs the full `Close`. The finalizer path touches no managed objects
		/// and only deletes the native result set. Either way `_disposed` is set, after which
		/// `Read` throws.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			if (disposing) {
				Close();
			}
			else if (HaveUrsHandle()) {
				Unmanaged.RS_DelUResultSet(_ursHandle, 0);
			}
			
			_ursHandle = IntPtr.Zero;
			_disposed = true;
			_isClosed = true;
		}

		/// <summary>
		/// Nested readers are not produced, so depth is 0.
		/// </summary>
		public int Depth
		{
			get {
				if (_trace) {OnTraceEnterEvent("Get: Depth", null);}
				if (_trace) {OnTraceExitEvent("Get: Depth", 0);}			
				return 0;
			}
		}

		public int FieldCount
		{
			get {
				if (_trace) {OnTraceEnterEvent("Get: FieldCount", null);}
				if (_trace) {OnTraceExitEvent("Get: FieldCount", _fieldCount);}			
				return _fieldCount;
			}
		}

		/// <summary>
		/// The schema is built once per result and cached in `_schema`; `ResetResultState` clears
		/// it when the next result starts. It throws `InvalidOperationException` on a closed
		/// reader.
		/// </summary>
		public DataTable GetSchemaTable()
		{
			if (_trace) {OnTraceEnterEvent("GetSchemaTable", null);}
			VerifyReaderIsOpen();
			if (_schema == null) {
				DataTable newSchema = CreateSchemaTable();
				FillSchemaTable(newSchema);
				_schema = newSchema;
			}
			if (_trace) {OnTraceExitEvent("GetSchemaTable", _schema);}
			return _schema;
		}

		/// <summary>
		/// Adds one schema row per visible column, in ordinal order.
		/// </summary>
		private void FillSchemaTable(DataTable schema) {
			for (int i=_fieldCount, j=0; j<i; ++j) {
				DataRow row = CreateRowForColumn(schema, j);
				schema.Rows.Add(row);
			}
		}

		/// <summary>
		/// Builds metadata rows for all visible columns on each call and returns the one at
		/// `columnOrdinal`. `_rowMetaData` is left holding the set from the last call. Each column
		/// is read from the TDS column found through `_readibleColInx` when that map exists.
		/// </summary>
		private DataRow CreateRowForColumn(DataTable schema, int columnOrdinal) {
			_rowMetaData = new DataRow [_numOfCols];
			for (int i = 0; i < _numOfCols; i++) {
				DataRow rowMetaData = schema.NewRow();
				
				int j = i;
				if (_readibleColInx != null) {
					j = _readibleColInx[i];
				}
				ColumnMeta column = _rowManager.GetTdsCol(j);
				rowMetaData["ColumnName"] = column.GetColumnName();
				rowMetaData["ColumnOrdinal"] = i;
				rowMetaData["ColumnSize"] = column.GetMaxColumnLength();
				rowMetaData["NumericPrecision"] = column.GetPrecision();
				rowMetaData["NumericScale"] = column.GetScale();
				rowMetaData["IsUnique"] = column.IsUnique();
				rowMetaData["IsKey"] = column.IsKey();
				rowMetaData["BaseServerName"] = "";
				rowMetaData["BaseCatalogName"] = column.m_Catalog;
				rowMetaData["BaseColumnName"] = column.m_Name;
				rowMetaData["BaseSchemaName"] = column.m_Schema;
				rowMetaData["BaseTableName"] = column.m_Table;
				rowMetaData["DataType"] = CTypeMap.GetTypeFromCType(column.GetDefaultCType());
				rowMetaData["AllowDBNull"] = column.IsNullable();
				// Money and smallmoney columns report `SQL_CODE_DAY` as their provider type; every
				// other column reports its own `m_sqlType`.
				if (column.m_sqlType == SqlTypesDefines.SQL_MONEY ||
						column.m_sqlType == SqlTypesDefines.SQL_SMALLMONEY) {
					rowMetaData["ProviderType"] = SqlTypesDefines.SQL_CODE_DAY;
				} else {
					rowMetaData["ProviderType"] = column.m_sqlType;
				}
				rowMetaData["IsAliased"] = column.IsAliased();
				rowMetaData["IsExpression"] = column.IsExpression();
				rowMetaData["IsIdentity"] = column.IsIdentity();
				rowMetaData["IsAutoIncrement"] = column.IsAutoIncrement();
				rowMetaData["IsRowVersion"] = column.IsRowVersion();
				rowMetaData["IsHidden"] = column.IsHidden();
				rowMetaData["IsLong"] = column.IsDataLong();
				rowMetaData["IsReadOnly"] = column.IsUpdatable() ? false : true;
				_rowMetaData[i] = rowMetaData;
			}
			return _rowMetaData[columnOrdinal];
		}
		
		/// <summary>
		/// Columns added without a type default to string in a `DataTable`.
		/// </summary>
		private DataTable CreateSchemaTable()
		{
			DataTable tableSchema = new DataTable();
			tableSchema.Columns.Add("ColumnName");
			tableSchema.Columns.Add("ColumnOrdinal", typeof (int));
			tableSchema.Columns.Add("ColumnSize", typeof (int));
			tableSchema.Columns.Add("NumericPrecision", typeof (int));
			tableSchema.Columns.Add("NumericScale", typeof (int));
			tableSchema.Columns.Add("IsUnique", typeof (bool));
			tableSchema.Columns.Add("IsKey", typeof (bool));
            tableSchema.Columns.Add("BaseServerName");
			tableSchema.Columns.Add("BaseCatalogName");
			tableSchema.Columns.Add("BaseColumnName");
			tableSchema.Columns.Add("BaseSchemaName");
			tableSchema.Columns.Add("BaseTableName");
			tableSchema.Columns.Add("DataType", typeof (System.Type));
			tableSchema.Columns.Add("AllowDBNull", typeof (bool));
			tableSchema.Columns.Add("ProviderType", typeof (int));
			tableSchema.Columns.Add("IsAliased", typeof (bool));
			tableSchema.Columns.Add("IsExpression", typeof (bool));
			tableSchema.Columns.Add("IsIdentity", typeof (bool));
			tableSchema.Columns.Add("IsAutoIncrement", typeof (bool));
			tableSchema.Columns.Add("IsRowVersion", typeof (bool));
			tableSchema.Columns.Add("IsHidden", typeof (bool));
			tableSchema.Columns.Add("IsLong", typeof (bool));
			tableSchema.Columns.Add("IsReadOnly", typeof (bool));
			return tableSchema;
		}

		private void VerifyReaderIsOpen()
		{
			if (_isClosed) {
				throw new InvalidOperationException();
			}   
		}

		public bool IsClosed
		{
			get {
				if (_trace) {OnTraceEnterEvent("Get: IsClosed", new object [] {_isClosed});}
				return _isClosed;
			}
		}
		
		public object this[int index]
		{
			get {
				if (_trace) {OnTraceEnterEvent("Get: this", new object [] {index});}
				object o = GetValue(index);
				if (_trace) {OnTraceExitEvent("Get: this", o);}				
				return o;
			}
		}

		/// <summary>
		/// Name lookup goes through `GetOrdinal`, so an unknown name throws
		/// `IndexOutOfRangeException`.
		/// </summary>
		public object this[string name]
		{
			get {
				if (_trace) {OnTraceEnterEvent("Get: this", new object [] {name});}
				object o = GetValue(GetOrdinal(name));
				if (_trace) {OnTraceExitEvent("Get: this", o);}
				return o;
			}
		}

		/// <summary>
		/// Holds the last non-negative update count seen across results, or -1 if none was
		/// reported.
		/// </summary>
		public int RecordsAffected
		{
			get {
				if (_trace) {OnTraceEnterEvent("Get: RecordsAffected", null);}
				if (_trace) {OnTraceExitEvent("Get: RecordsAffected", _recordsAffected);}
				return _recordsAffected;
			}
		}

		private int RetrieveUpdateCount() {
			int affected;
			int res = Unmanaged.GetUpdateCount(_command.CommandHandle, out affected);
			CheckResult(res);
			return affected;
		}

		/// <summary>
		/// Negative counts are ignored so an earlier count survives; for example, if one result
		/// reports 5 and the next reports -1, `RecordsAffected` stays 5.
		/// </summary>
		private void UpdateTotalRecordsAffected() {
			int affected = RetrieveUpdateCount();
			if (affected >= 0 ) {
				_recordsAffected = affected;
			}
		}
		

		public IEnumerator GetEnumerator()
		{
			if (_trace) {OnTraceEnterEvent("GetEnumerator", null);}
			IEnumerator ienum = new AseDataReaderEnumerator(thisReader);
			if (_trace) {OnTraceExitEvent("GetEnumerator", ienum);}
			return ienum;
		}

		public string GetDataTypeName(int index)
		{
			if (_trace) {OnTraceEnterEvent("GetDataTypeName", new object [] {index});}
			CheckIndexRange(index);
			int idx = index;
			if (_readibleColInx != null) {
				idx = _readibleColInx[index];
			}
			ColumnMeta tdsCol = _rowManager.GetTdsCol(idx);
			return tdsCol.GetDataTypeName();
		}

		/// <summary>
		/// The type comes from the column's `CTypes` value mapped through `CTypeMap`, the same
		/// mapping used for the schema table's `DataType`.
		/// </summary>
		public Type GetFieldType(int index)
		{
			if (_trace) {OnTraceEnterEvent("GetFieldType", new object [] {index});}
			CheckIndexRange(index);
			int idx = index;
			if (_readibleColInx != null) {
				idx = _readibleColInx[index];
			}
			CTypes cType = RetrieveFieldType(index);
			Type typ = CTypeMap.GetTypeFromCType(cType);
			if (_trace) {OnTraceExitEvent("GetFieldType", typ);}
			return typ;
		}

		private CTypes RetrieveFieldType(int index)
		{
			if (_readibleColInx != null) {
				return _rowManager.GetTdsCol(_readibleColInx[index]).m_cType;
			} else {
				return _rowManager.GetTdsCol(index).m_cType;
			}
		}

		/// <summary>
		/// Valid ordinals run from 0 to `_fieldCount` - 1; with 3 columns, ordinal 3 throws.
		/// </summary>
		private void CheckIndexRange(int ordinal)
		{
			if ( ordinal < 0 || ordinal >= _fieldCount ) {
				string s = String.Format("Column referenced by index ({0}) does not exist",ordinal.ToString());
				throw new IndexOutOfRangeException( s );
			}

		}

		/// <summary>
		/// Typed getters use this to throw an `AseException` with `ERR_WASNULL_COLUMN` on a null,
		/// rather than failing in a cast.
		/// </summary>
		private void CheckForDBNullValue(object obj) {
			if (obj == (object)System.DBNull.Value) {
				throw new AseException(DriverMsgNumber.ERR_WASNULL_COLUMN, _command.Connection);
			}
		}
		
		/// <summary>
		/// Null columns and values that are neither `byte[]` nor string give 0. Strings are
		/// converted to bytes through the stream's `GetMultiBytes`. A null buffer returns the total
		/// length, so callers can size a buffer first.
		/// </summary>
		public long GetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
		{
			if (_trace) {OnTraceEnterEvent("GetBytes", new object [] {ordinal, dataIndex, buffer, bufferIndex, length});}
			if (IsDBNull(ordinal)) {
				return 0;
			}
			
			
			object o = GetValue(ordinal);
			if (o == null) { return 0; }
			byte[] bf = null;
			long bufferSize = 0;
			
			if (o is byte[]){
				bf = (byte[])o;
				bufferSize = bf.Length;
			} else if (o is string && _inputStream != null) {
				bf = _inputStream.GetMultiBytes((string)o);
				if (bf != null) {
					bufferSize = bf.Length;
				} else {
					return 0;
				}
			} else {
				return 0;
			}
			if ( buffer == null ) { return bufferSize; }
			// The copy is cut at the end of the data: with 10 bytes, `dataIndex` 6 and `length` 8,
			// 6+8 >= 10 gives 10-6 = 4 bytes copied.
			long newLength = length;
			if (length + dataIndex >= bufferSize)
				newLength = bufferSize - dataIndex;
			long idx = dataIndex;
			long j = bufferIndex;
			for (long i = 0; i < newLength; i++) {
				buffer[j] = bf[idx];
				j++;
				idx++;
			}

			if (_trace) {OnTraceExitEvent("GetBytes", newLength);}
			return newLength;
		}

		public long GetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
		{
			if (_trace) {OnTraceEnterEvent("GetChars", new object [] {ordinal, dataIndex, buffer, bufferIndex, length});}
			if (IsDBNull(ordinal)) {
				return 0;
			}
			object o = GetValue(ordinal);
			char[] chs = null;
			long strLength = 0;
			if (o is char[]){
				chs = (char[])GetValue(ordinal);
				// `char[]` values carry one trailing element that is not counted, matching
				// `GetString`; a 6-element array yields 5 characters.
				strLength = chs.Length-1;
			} else if (o is string) {
				chs = ((string)o).ToCharArray();
				strLength = chs.Length;
			} else {
				return 0;
			}
			if ( buffer == null ) { return strLength; }
			long newLength = length;
			if (length + dataIndex >= strLength)
				newLength = strLength - dataIndex;
			long idx = dataIndex;
			long j = bufferIndex;
			for (long i = 0; i < newLength; i++) {
				buffer[j] = chs[idx];
				j++;
				idx++;
			}
			if (_trace) {OnTraceExitEvent("GetChars", newLength);}
			return newLength;
		}


		/// <summary>
		/// Each typed getter follows this pattern. A value already of the target type is returned
		/// directly, without an exit trace. Otherwise it is converted through `IConvertible` with
		/// invariant culture, which throws `InvalidCastException` or `OverflowException` for values
		/// that cannot be converted. A non-convertible value gives an `InvalidCastException` naming
		/// the field type.
		/// </summary>
		public bool GetBoolean(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("GetBoolean", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is bool) {
				return (bool)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to bool");
			}
			bool retValue = svalue.ToBoolean(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetBoolean", retValue);}
			return retValue;

		}

		public byte GetByte(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("GetByte", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is byte) {
				return (byte)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Byte");
			}
			byte retValue = svalue.ToByte(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetByte", retValue);}
			return retValue;
		}

		public char GetChar(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("GetChar", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is char) {
				return (char)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Char");
			}
			char retValue = svalue.ToChar(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetChar", retValue);}
			return retValue;
		}

		/// <summary>
		/// Conversions from strings are parsed with the invariant culture's date format.
		/// </summary>
		public DateTime GetDateTime(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("GetDateTime", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is DateTime) {
				return (DateTime)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to DateTime");
			}
			DateTime retValue = svalue.ToDateTime(CultureInfo.InvariantCulture.DateTimeFormat);
			if (_trace) {OnTraceExitEvent("GetDateTime", retValue);}
			return retValue;
		}

		/// <summary>
		/// `GetTimeSpan`, `GetGuid` and `GetData` are not supported and always throw.
		/// </summary>
		public TimeSpan GetTimeSpan(int ordinal) {
			throw new System.NotSupportedException("AseDataReader.GetTimeSpan()");
		}

		public decimal GetDecimal(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetDecimal", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is decimal) {
				return (decimal)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Decimal");
			}
			decimal retValue = svalue.ToDecimal(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetDecimal", retValue);}
			return retValue;
		}

		public double GetDouble(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetDouble", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is double) {
				return (double)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Double");
			}
			double retValue = svalue.ToDouble(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetDouble", retValue);}
			return retValue;
		}

		public float GetFloat(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetFloat", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is float) {
				return (float)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to float");
			}
			float retValue = svalue.ToSingle(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetFloat", retValue);}
			return retValue;
		}

		public Guid GetGuid(int ordinal) {
			throw new NotSupportedException("AseDataReader.GetGuid()");
		}

		public short GetInt16(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetInt16", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is Int16) {
				return (Int16)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Int16");
			}
			Int16 retValue = svalue.ToInt16(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetInt16", retValue);}
			return retValue;
		}

		public int GetInt32(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetInt32", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is Int32) {
				return (Int32)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Int32");
			}
			int retValue = svalue.ToInt32(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetInt32", retValue);}
			return retValue;
		}

		public long GetInt64(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetInt64", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is long) {
				return (long)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to Int64");
			}
			long retValue = svalue.ToInt64(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetInt64", retValue);}
			return retValue;
		}

		public ushort GetUInt16(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetUInt16", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is UInt16) {
				return (UInt16)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to UInt16");
			}
			UInt16 retValue = svalue.ToUInt16(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetUInt16", retValue);}
			return retValue;
		}

		public uint GetUInt32(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetUInt32", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is UInt32) {
				return (UInt32)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to UInt32");
			}
			UInt32 retValue = svalue.ToUInt32(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetUInt32", retValue);}
			return retValue;
		}

		public ulong GetUInt64(int ordinal) {
			if (_trace) {OnTraceEnterEvent("GetUInt64", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is UInt64) {
				return (UInt64)value;
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to UInt64");
			}
			UInt64 retValue = svalue.ToUInt64(CultureInfo.InvariantCulture.NumberFormat);
			if (_trace) {OnTraceExitEvent("GetUInt64", retValue);}
			return retValue;
		}

		/// <summary>
		/// Unlike the other getters, conversion here uses the current culture.
		/// </summary>
		public string GetString(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("GetString", new object [] {ordinal});}
			object value = GetValue(ordinal);
			CheckForDBNullValue(value);
			if (value is string) {
				return (string)value;
			}
			if (value is char[]) {
				// The last element of a `char[]` value is dropped, as in `GetChars`.
				return new String((char[])value, 0, ((char[])value).Length-1);
			}
			IConvertible svalue = (value as IConvertible);
			if (svalue==null) {
				throw new System.InvalidCastException("Cannot convert from "+GetFieldType(ordinal).ToString()+" to String");
			}
			string retValue = svalue.ToString(CultureInfo.CurrentCulture);
			if (_trace) {OnTraceExitEvent("GetString", retValue);}
			return retValue;
		}
		
		/// <summary>
		/// Prefers `RowManager`'s visible-name list, falls back to the regular-name list, and
		/// returns null when neither exists.
		/// </summary>
		public string GetName(int index)
		{
			if (_trace) {OnTraceEnterEvent("GetName", new object [] {index});}
			CheckIndexRange(index);
			string colName = null;
			if (_rowManager._visibleColNames != null) {
				colName = _rowManager._visibleColNames[index];
			} else if (_rowManager._regularColNames != null) {
				colName = _rowManager._regularColNames[index];
			}
			if (_trace) {OnTraceExitEvent("GetName", colName);}
			return colName;
		}

		private bool IsServerCaseSensitive() {
			if (_trace) {OnTraceEnterEvent("IsServerCaseSensitive", new object[0]);}
			return _command._connection.IsCaseSensitive();
		}

		/// <summary>
		/// Linear search over the visible columns, mapped through `_readibleColInx` when present.
		/// The first match wins, so a duplicated name resolves to the lower ordinal. Names are
		/// compared case-insensitively unless the connection reports a case-sensitive server.
		/// </summary>
		public int GetOrdinal(string name)
		{
			if (_trace) {OnTraceEnterEvent("GetOrdinal", new object [] {name});}
			bool isCaseSensitive = IsServerCaseSensitive();
			int index = -1;
			if (_readibleColInx != null) {
				for (int i = 0; i < _numOfCols; i++) {
					ColumnMeta column = _rowManager.GetTdsCol(_readibleColInx[i]);
					string colName = column.GetColumnName();
					if (String.Compare(colName, name, isCaseSensitive?false:true) == 0) {
						index = i;
						break;
					}
				}
			} else {
				for (int i = 0; i < _numOfCols; i++) {
					ColumnMeta column = _rowManager.GetTdsCol(i);
					string colName = column.GetColumnName();
					if (String.Compare(colName, name, isCaseSensitive?false:true) == 0) {
						index = i;
						break;
					}
				}
			}
			if (index < 0) { 
				string s = String.Format("Column referenced ({0}) does not exist",name);
				throw new IndexOutOfRangeException( s );
			}
			if (_trace) {OnTraceExitEvent("GetOrdinal", index);}
			return index; 
		}

		/// <summary>
		/// There is no separate range check here; an out-of-range ordinal makes `IsDBNull` throw
		/// `IndexOutOfRangeException`. Values come from `_currentRow` at the mapped TDS index.
		/// </summary>
		public object GetValue(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("GetValue", new object [] {ordinal});}
			if (_readibleColInx != null) {
				if (IsDBNull(ordinal)) {
					if (_trace) {OnTraceExitEvent("GetValue", System.DBNull.Value);}
					return System.DBNull.Value;
				} else {
					return _currentRow[_readibleColInx[ordinal]];
				}
			} else {
				if (IsDBNull(ordinal)) {
					if (_trace) {OnTraceExitEvent("GetValue", System.DBNull.Value);}
					return System.DBNull.Value;
				} else {
					return _currentRow[ordinal];
				}				
			}
		}

		/// <summary>
		/// Copies at most `min(values.Length, _numOfCols)` values, substituting `DBNull` for
		/// flagged nulls, and returns that count; for example, a 10-slot array against 4 columns
		/// fills 4 and returns 4.
		/// </summary>
		public int GetValues(object[] values)
		{
			if (_trace) {OnTraceEnterEvent("GetValues", null);}
			int counter = values.Length;
			if (counter > _numOfCols) {
				counter = _numOfCols;
			}
			if (counter <=0 ) {
				counter = 0;
			} else if (_readibleColInx != null) {
				for (int i = 0; i < counter; i++) {
					if (_isNullOrLen[_readibleColInx[i]] == -1) {
						values [i] = System.DBNull.Value;
					} else {
						values [i] = _currentRow[_readibleColInx[i]];
					}
				}
			} else {
				for (int i = 0; i < counter; i++) {
					if (_isNullOrLen[i] == -1) {
						values [i] = System.DBNull.Value;
					} else {
						values [i] = _currentRow[i];
					}
				}
			}
			if (_trace) { OnTraceExitEvent("GetValues",counter);}
			return counter;
		}


		/// <summary>
		/// Any failure while indexing, including arrays not yet allocated before the first row, is
		/// rethrown as `IndexOutOfRangeException`.
		/// </summary>
		public bool IsDBNull(int ordinal)
		{
			if (_trace) {OnTraceEnterEvent("IsDBNull", new object [] {ordinal});}
			bool ret;
			try {
				if (_readibleColInx != null) {
					ret = _isNullOrLen[_readibleColInx[ordinal]] == -1;
				} else {
					ret = _isNullOrLen[ordinal] == -1;
				}
			} catch (Exception) {
				string s = String.Format("Column referenced by index ({0}) does not exist",ordinal.ToString());
				throw new IndexOutOfRangeException( s );
			}
			return ret;
		}

		/// <summary>
		/// Once `_hasNextResult` is false it stays false, so further calls return false without
		/// native work.
		/// </summary>
		public bool NextResult()
		{
			if (_trace) {OnTraceEnterEvent("NextResult", null);}
			if (_hasNextResult) {
				_hasNextResult = GetNextResult(true);
			}
			if (_trace) {OnTraceExitEvent("NextResult", _hasNextResult);}
			return _hasNextResult;
		}

		/// <summary>
		/// Lets internal callers advance without processing output parameters when the last result
		/// is passed.
		/// </summary>
		internal bool NextResult(bool isNeedProcessOutParams)
		{
			if (_trace) {OnTraceEnterEvent("NextResult", null);}
			if (_hasNextResult) {
				_hasNextResult = GetNextResult(isNeedProcessOutParams);
			}
			if (_trace) {OnTraceExitEvent("NextResult", _hasNextResult);}
			return _hasNextResult;
		}

		/// <summary>
		/// After `SetupMetaData` has run, `Perform_RetrieveHasNextRow` answers from its cached
		/// state without reading the stream. When no result follows, output parameters are
		/// processed if requested.
		/// </summary>
		private bool GetNextResult(bool isNeedProcessOutParams) {
			bool hasResult = false;
			if (RetrieveNextResult()) {
				if (!_bNoResultSet) {
					Perform_RetrieveHasNextRow(true);
				}
				hasResult = true;
			} else if (isNeedProcessOutParams) {
				_command.ProcessOutParams();
			}
			return hasResult;
		}
		
		private bool RetrieveNextResult() {
			bool res = true;
			int normal = 0;
			// Remaining rows of the current result must be consumed first, so the stream sits past
			// them before the next result is requested.
			do {
				//skip as necessary
			} while(Peform_Skip_Next());
			ResetResultState();
			bool bInitRS = true;
			int isNeedInitReader = 1;
			int curPos_RC = 0;
			byte rmtType = 0;
			if (_command != null && _command.CommandHandle != IntPtr.Zero) {
				int rc = Unmanaged.CMD_PerformGetNextResultSet(_command.CommandHandle,out _ursHandle,out normal,out curPos_RC,out isNeedInitReader,out rmtType);
				CheckResult(rc);
				if (isNeedInitReader == 0) {
					bInitRS = false;
				}
			}
			// `normal` stays 0 when there is no command handle, so that case also ends the
			// results.
			if (normal == 0) {
				_ursHandle = IntPtr.Zero;
				_bNoResultSet = true;
				res = false;
			}
			// A nonzero `normal` with a zero handle is a result without rows: `NextResult` returns
			// true, but `Read` returns false.
			if (_ursHandle == IntPtr.Zero) {
				_bNoResultSet = true;
			} else {
				_bNoResultSet = false;
			}
			if (!_bNoResultSet) {
				// Where no earlier result had rows format, the stream is built here, and the
				// result's PDU is loaded.
				if ( _inputStream == null ) {
					_inputStream = new DataInputStreamBuffer(_ursHandle, _command, _metaType, isNeedInitReader);
					// A freshly built stream has no PDU yet, so it is forced onto the reload path
					// below.
					bInitRS = false;
				} else {
					_inputStream.SetResultSetHandle(_ursHandle);
				}
				// When the native layer says the reader needs no init, the PDU is reloaded;
				// otherwise the stream is repositioned to the offset the native layer computed.
				if (!bInitRS) { //re-read PDU
					int rc = _inputStream.LoadPdu(false);
					CheckResult(rc);
				} else {   //the TDS stream PDU pos has been set in CMP layer
					_inputStream.SetCurrentPos(curPos_RC);
				}
				SetupMetaData(rmtType);
			}
            UpdateTotalRecordsAffected();
			return res;
		}
		
		/// <summary>
		/// Deletes the previous native result set and clears per-result state, including
		/// `_isClosed`. `_rowManager`, `_currentRow` and the index map are kept until
		/// `SetupMetaData` replaces them.
		/// </summary>
		private void ResetResultState() {
			if ( HaveUrsHandle() ) {
				Unmanaged.RS_DelUResultSet(_ursHandle, 1);
			}
			_ursHandle = IntPtr.Zero;
			_bNoResultSet = _isClosed = false;
			_fieldCount = 0;
			_schema = null;
			_hasRows = false;
			_cType = null;
		}

		/// <summary>
		/// Runs when `RS_EndHasNext` reports no further row. After it, `_currentRow` is null and
		/// ordinals no longer go through `_readibleColInx`.
		/// </summary>
		private void ResetBufferedInfo_Perform(bool isUpdateTdsStreamPos) {
			if (_inputStream != null) {
				int res = _inputStream.ResetBuffer(isUpdateTdsStreamPos);			
				CheckResult(res);
			}
			_currentRow = null;
			_isOnData = false;
			_numOfRowsFetched = 0;
			_readibleColInx = null;
		}

		/// <summary>
		/// Applies only when the behavior equals `SingleRow` exactly. The next row has already been
		/// decoded by `Peform_Next` when this turns the answer false, so the first `Read` returns
		/// true and the second returns false.
		/// </summary>
		private bool CheckSingleRow(bool state) {
			bool ret = state;
			if (_anyRowsReturned && _commandBehavior == CommandBehavior.SingleRow) {
				ret = false;
			}
			return ret;
		}

		public bool Read()
		{
			if (_trace) {OnTraceEnterEvent("Read", null);}
			if ( _disposed ) {
				// A disposed reader throws `NullReferenceException` rather than
				// `ObjectDisposedException`.
				throw new NullReferenceException();
			}
			if (	_isClosed ) {
				// A reader without a result set returns false here instead of throwing.
				throw new AseException(DriverMsgNumber.ERR_RESULTSET_DEAD, null);
			}
			bool state = false;
			if (!_bNoResultSet) {
				state = Peform_Next();
				state = CheckSingleRow(state);
			}
			if (_trace) { OnTraceExitEvent("Read", state);}
			if (state) {
				_anyRowsReturned = true;
			}
			return state;
		}

		public IDataReader GetData(int i)
		{
			throw new NotSupportedException("AseDataReader.GetData");
		}

		/// <summary>
		/// Set from the first row check of the current result and cleared by `ResetResultState` for
		/// each new result.
		/// </summary>
		public bool HasRows
		{
			get
			{
                if (_trace) { OnTraceEnterEvent("Get: HasRows", null); }
                if (_trace) { OnTraceExitEvent("Get: HasRows", _hasRows); }
				return _hasRows;
			}
		}

		public bool ContainsListCollection
		{
			get
			{
                if (_trace) { OnTraceEnterEvent("Get: ContainsListCollection", null); }
                if (_trace) { OnTraceExitEvent("Get: ContainsListCollection", false); }
				return false;
			}
		}

		/// <summary>
		/// Consumes every remaining row through `Read` into a `DataTable` typed with `GetFieldType`
		/// and returns a `DataView` over it. It returns null once disposed and throws
		/// `ERR_RESULTSET_NULL` when the result has no columns. `Rows.Add` copies the array into a
		/// new row, so one `values` buffer is reused for all rows.
		/// </summary>
		public IList GetList() {
			if (_trace) { OnTraceEnterEvent("GetList", null); }
			IList retList = null;
			if ( !_disposed ) {
				if (_fieldCount < 1) {
					throw new AseException(DriverMsgNumber.ERR_RESULTSET_NULL, _command.Connection);
				}

				DataTable table = new DataTable("Table");
				int i;
				DataColumn column;
				for (i = 0; i < _fieldCount; ++i) {
					column = table.Columns.Add(GetName(i));
					column.DataType = GetFieldType(i);
				}
				object[] values = new object[_fieldCount];
				while (Read()) {
					GetValues(values);
					table.Rows.Add(values);
				}
				retList = new DataView(table);
			}
			if (_trace) { OnTraceExitEvent("GetList", retList); }
			return retList;
		}

        /// <summary>
        /// Trace helpers do nothing once the command has been dropped.
        /// </summary>
        private void OnTraceEnterEvent(string method, params object[] parameters)
        {
            if (_command != null && _command._connection != null)
            {
                _command._connection.OnTraceEnterEvent(thisReader, method, parameters);
            }
        }

        private void OnTraceExitEvent(string method, object returnValue)
        {
            if (_command != null && _command._connection != null)
            {
                _command._connection.OnTraceExitEvent(thisReader, method, returnValue);
            }
        }

        /// <summary>
        /// Decodes one row across all TDS columns in wire order. For each column it reads any text
        /// or BLOB prefix, then the length field, then the value chosen by `m_sqlType`. The length
        /// is stored on the shared `ColumnMeta`, so column metadata also carries current-row state.
        /// </summary>
        private bool Peform_Next()
		{	
			bool b = Perform_RetrieveHasNextRow(false);
			if (b)
			{
				for (int i = _numOfTdsCols, j = 0; j < i; j++)
				{
					bool isEmptyText = false;
				
					ColumnMeta column = _rowManager.GetTdsCol(j);
					if (column.m_type == TdsTypesDefines.TDS_IMAGE || column.m_type == TdsTypesDefines.TDS_TEXT
										|| column.m_type == TdsTypesDefines.TDS_UNITEXT) {
						// Text, image and unitext columns start with a pointer-length byte. Zero
						// means an empty value with no length field; otherwise the pointer bytes
						// and 8 further bytes are skipped before the length.
						byte tsLen = _inputStream.ReadByte();
						if (tsLen == 0) {
							column.m_ImgTableName = null;	//clear the text/building point
							isEmptyText = true;
						} else {
							_inputStream.ReadBytes(tsLen);
							column.m_ImgTableName = null;	//clear the text/building point
							_inputStream.ReadBytes(8);   //skip the ptrLength
						}
					}
					// BLOB columns carry a serialize-type byte and a class name of `classNameLen`
					// bytes, and always use a 4-byte length.
					if (column.m_type == TdsTypesDefines.TDS_BLOB) {
						column.m_blobSerializeType = _inputStream.ReadByte();
						short classNameLen = _inputStream.ReadShort();
						if (classNameLen != 0) {
							_inputStream.ReadBytes(classNameLen);
							column.m_ClassName = null;		//clear the building point
						}
                        column.m_dataLengthSize = 4;
					}
					// The length field is 1, 2 or 4 bytes wide; width 0 means a fixed-size column
					// whose length is `m_length`.
					if (isEmptyText) {
						column.m_dataLength = 0;
					} else if (column.m_dataLengthSize==1) {
						column.m_dataLength = _inputStream.ReadByte();
					} else if (column.m_dataLengthSize == 2) {
						column.m_dataLength = _inputStream.ReadShort();
					} else if (column.m_dataLengthSize == 4) {
						column.m_dataLength = _inputStream.ReadInt();
					} else if (column.m_dataLengthSize == 0) {
						column.m_dataLength = column.m_length;
					}
				
					// A zero length marks the column null, and no value bytes are read.
					// `_currentRow[j]` keeps the previous row's value, so the null flag must be
					// checked first.
					_isNullOrLen[j] = 0;
					if (column.m_dataLength == 0) {
						_isNullOrLen[j] = -1;
					} else {
						if (column.m_sqlType == SqlTypesDefines.SQL_BIT) {
							_currentRow[j] = _inputStream.ReadBoolean();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_TINYINT) {
							_currentRow[j] = _inputStream.ReadByte();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_CODE_MINUTE
							|| column.m_sqlType == SqlTypesDefines.SQL_USMALLINT) {
								// The 16-, 32- and 64-bit branches read unsigned values when the C
								// type is the matching unsigned one, and signed values otherwise.
								if(column.m_cType == CTypes.SQL_C_USHORT)
                            _currentRow[j] = _inputStream.ReadUInt16();
                            else
							_currentRow[j] = _inputStream.ReadShort();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_CODE_HOUR
							|| column.m_sqlType == SqlTypesDefines.SQL_UINTEGER) {
								if(column.m_cType == CTypes.SQL_C_ULONG)
                            _currentRow[j] = _inputStream.ReadUInt32();
                            else
							_currentRow[j] = _inputStream.ReadInt();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_BIGINT
							|| column.m_sqlType == SqlTypesDefines.SQL_UBIGINT) {
                                if(column.m_cType == CTypes.SQL_C_UBIGINT)
                                    _currentRow[j] = _inputStream.ReadUInt64();
                                else
                                    _currentRow[j] = _inputStream.ReadInt64();

                        } else if (column.m_sqlType == SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH) {
							_currentRow[j] = _inputStream.ReadFloat();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_CODE_SECOND
							|| column.m_sqlType == SqlTypesDefines.SQL_CODE_DAY_TO_HOUR) {
							_currentRow[j] = _inputStream.ReadDouble();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_BINARY
							|| column.m_sqlType == SqlTypesDefines.SQL_VARBINARY
							|| column.m_sqlType == SqlTypesDefines.SQL_LONGVARBINARY
							) {
							_currentRow[j] = _inputStream.ReadBytes(column.m_dataLength);
						} else if (column.m_sqlType == SqlTypesDefines.SQL_CODE_YEAR
							|| column.m_sqlType == SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND) {
							_currentRow[j] = _inputStream.ReadString(column.m_dataLength);
						} else if (column.m_sqlType == SqlTypesDefines.SQL_WCHAR
							|| column.m_sqlType == SqlTypesDefines.SQL_WVARCHAR) {
							_currentRow[j] = _inputStream.ReadUnicodeString(column.m_dataLength);
						} else if (column.m_sqlType == SqlTypesDefines.SQL_CODE_DAY
							|| column.m_sqlType == SqlTypesDefines.SQL_CODE_MONTH) {
							_currentRow[j] = _inputStream.ReadNumeric(column.m_precision, column.m_scale, column.m_dataLength);
						} else if (column.m_sqlType == SqlTypesDefines.SQL_MONEY) {
                            // Money columns with a 4-byte length are read as short money.
                            if (column.m_dataLength == 4)
                            {
                                _currentRow[j] = _inputStream.ReadShortMoney();
                            }
                            else
                            {
                                _currentRow[j] = _inputStream.ReadMoney();
                            }

						} else if (column.m_sqlType == SqlTypesDefines.SQL_SMALLMONEY) {
							_currentRow[j] = _inputStream.ReadShortMoney();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_TYPE_TIMESTAMP) {
							// The timestamp layout is chosen by column length: 4 reads a small
							// datetime, 26 a big datetime, 15 a big time, and any other length a
							// regular datetime.
							if (column.m_length == 4) {
								_currentRow[j] = _inputStream.ReadSmallDateTime();
							} else if (column.m_length == 26) {
								_currentRow[j] = _inputStream.ReadBigDateTime();
							} else if (column.m_length == 15) {
								_currentRow[j] = _inputStream.ReadBigTime();
							} else {
								_currentRow[j] = _inputStream.ReadDateTime();
							}
						} else if (column.m_sqlType == SqlTypesDefines.SQL_SMALLDATETIME) {
							_currentRow[j] = _inputStream.ReadSmallDateTime();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_TYPE_TIME) {
							_currentRow[j] = _inputStream.ReadTime();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_TYPE_DATE) {
							_currentRow[j] = _inputStream.ReadDate();
						} else if (column.m_sqlType == SqlTypesDefines.SQL_LONGVARCHAR
							|| column.m_sqlType == SqlTypesDefines.SQL_WLONGVARCHAR) {
								// The returned chars end with one element that is not part of the
								// value; a null result becomes an empty string.
								char[] bchars = _inputStream.ReadBlobChars(column.m_dataLength,
									(int)column.m_cType, (byte)(int)column.m_type, column.m_userType, column.m_blobType);
								if(bchars == null) {
									_currentRow[j] = "";
								} else {
								_currentRow[j] = new String(bchars,0,bchars.Length-1);
								}
						} else if (column.m_sqlType == SqlTypesDefines.SQL_LONGVARBINARY) {
							_currentRow[j] = _inputStream.ReadBlobBinaries(column.m_dataLength, 
								(int)column.m_cType, (byte)(int)column.m_type, column.m_userType, column.m_blobType);
						} else {
							// Any other type is kept as raw bytes of the column's data length.
							_currentRow[j] = new Byte[column.m_dataLength];
							_inputStream.ReadBufferBytes((byte[])_currentRow[j], column.m_dataLength);
						}
					}
				}
			}
			_isOnData = false;
			return b;
		}

		/// <summary>
		/// Parses the same per-column prefixes as `Peform_Next` but skips the value bytes, so a row
		/// can be passed over without decoding. `RetrieveNextResult` loops on it until no row
		/// remains.
		/// </summary>
		private bool Peform_Skip_Next() {
			bool b = Perform_RetrieveHasNextRow(false);
			if (b) {
				for (int i = 0; i < _numOfTdsCols; i++) {
					ColumnMeta column = _rowManager.GetTdsCol(i);
					if (column.m_type == TdsTypesDefines.TDS_IMAGE || column.m_type == TdsTypesDefines.TDS_TEXT
										|| column.m_type == TdsTypesDefines.TDS_UNITEXT) {
						// An empty text value has no length field, so `continue` moves to the next
						// column.
						byte tsLen = _inputStream.ReadByte();
						if (tsLen == 0) {
							column.m_ImgTableName = null;	//clear the text/building point
							continue;
						} else {
							_inputStream.ReadBytes(tsLen);
							column.m_ImgTableName = null;	//clear the text/building point
							_inputStream.ReadBytes(8);   //skip the ptrLength
						}
					}
					if (column.m_type == TdsTypesDefines.TDS_BLOB) {
						column.m_blobSerializeType = _inputStream.ReadByte();
						short classNameLen = _inputStream.ReadShort();
						if (classNameLen != 0) {
							_inputStream.ReadBytes(classNameLen);
							column.m_ClassName = null;		//clear the building point
						}
						column.m_dataLengthSize = 4;
					}
					if (column.m_dataLengthSize==1) {
						column.m_dataLength = _inputStream.ReadByte();
					} else if (column.m_dataLengthSize == 2) {
						column.m_dataLength = _inputStream.ReadShort();
					} else if (column.m_dataLengthSize == 4) {
						column.m_dataLength = _inputStream.ReadInt();
					}
					if (column.m_dataLength != 0) {
						if (column.m_type == TdsTypesDefines.TDS_BLOB) {
							// The high bit of a BLOB length marks that another chunk follows. For
							// example, 0x80000010 skips 16 bytes, then reads another length;
							// 0x00000008 then skips 8 and ends the loop.
							int dataLen = column.m_dataLength & 0x7FFFFFFF;
							_inputStream.SkipBytes(dataLen);
							while (dataLen != column.m_dataLength) {	//large field packet
								column.m_dataLength = _inputStream.ReadInt();
								dataLen = column.m_dataLength & 0x7FFFFFFF;
								_inputStream.SkipBytes(dataLen);
							}
						} else {
							_inputStream.SkipBytes(column.m_dataLength);
						}
					}
				}
			}
			_isOnData = false;
			return b;
		}
		
		private bool Perform_RetrieveHasNextRow(bool isNeedInit)
		{
			// Repeated calls before the row is consumed return the cached answer, so calling this
			// more than once per row does not advance the stream.
			if (_isOnData) {
				return _hasNextRow;
			}

			// end naturally if no result set is bounded or has no rows remaining
			if ( _ursHandle == IntPtr.Zero || _bNoResultSet || !_hasNextRow) {
				// No handle, no result set, or an earlier end of rows all end reading without a
				// native call.
				return false;
			}

			int hasNext;
			// if first time, then initialize the data reader by RS_InitHasNext
			if (isNeedInit) {
				// The native layer receives the stream's current position and returns a new one,
				// plus whether unread TDS data remains buffered; if none remains, the PDU is
				// reloaded.
				int isUnReadTDS, curPos;
				int rc;
				int cur1 = _inputStream.GetCurrentPos();
				rc = Unmanaged.RS_InitHasNext(_ursHandle,out hasNext, cur1, out curPos, out isUnReadTDS);
				CheckResult(rc);
				_inputStream.SetCurrentPos(curPos);
                if (isUnReadTDS != 1)
                {
                    rc = _inputStream.LoadPdu(false);
                    CheckResult(rc);
                }
				if (hasNext == 1) {
					// Row arrays are sized to all TDS columns and are allocated here only when the
					// result has a first row.
					_currentRow = new object [_numOfTdsCols];
					_isNullOrLen = new int[_numOfTdsCols];
					CheckResult(rc);
				}
			} else {
				// A token byte equal to 209 is taken as another row with no native call. Any other
				// byte is passed to `RS_EndHasNext` together with the number of rows answered so
				// far.
				byte [] tstype = new byte [1];
				//skip all... row format stuffs
				_inputStream.ReadBufferBytes(tstype, 1);
				if (tstype[0] != 209) {
				int curPos_end;
					int cur = _inputStream.GetCurrentPos(); 
					int isUnReadTDS;
					int rc = Unmanaged.RS_EndHasNext(_ursHandle, out hasNext, cur,(byte) tstype[0], _numOfRowsFetched, out isUnReadTDS, out curPos_end);
					CheckResult(rc);
					_numOfRowsFetched = 0;
					if (isUnReadTDS == 1) {
						_inputStream.SetCurrentPos(curPos_end);
					} else { //re-read PDU
						rc = _inputStream.LoadPdu(false);
						CheckResult(rc);
					}
					if (hasNext != 1) {
						// At the end of rows the buffered row state is cleared.
						ResetBufferedInfo_Perform(false);
					}
				} else {
					hasNext = 1;
				}
			}
            // The first answer for a result also sets `_hasRows`; later answers update only
            // `_isOnData` and `_hasNextRow`.
            if (!_hasRows) {
				_hasRows = (hasNext==1);
				_hasNextRow = _hasRows;
				_isOnData = true;
			} else {
				_isOnData = (hasNext==1);
				_hasNextRow = _isOnData;
			}
			// Each positive answer is counted, and the count goes to the next `RS_EndHasNext`
			// call.
			if (_hasNextRow) {
				_numOfRowsFetched++;	//bump up next time count at the time of read/next 
			}
			return _hasNextRow;
		}		
	}
}
