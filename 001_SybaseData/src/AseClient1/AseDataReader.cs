/*
 * Pulls the rows of a command's results out of an unmanaged result-set handle through a
 * DataInputStreamBuffer and serves them as IDataReader column values on behalf of the outer
 * Sybase.Data.AseClient.AseDataReader, which is the object registered with the command and named
 * in trace events. SetHasNext loads the first result set; SetupMetaData then picks a row manager
 * for each format token, and Perform_RetrieveHasNextRow decides whether a row follows, so Read,
 * NextResult and closing all pass through it. Each successful Read parses one row into _currentRow
 * and _isNullOrLen, and the getters map visible ordinals through _readibleColInx into those
 * arrays. Moving to another result first drains the rows left in the current one. Closing drains
 * every remaining result, which may process output parameters, and can close the connection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient1
{
	/// <summary>
	/// Holds the parsing state for one command's results. The object passed in as realReader is the
	/// one the command registers, the one trace events name, the one enumeration runs over and the
	/// one that receives _missingKey.
	/// </summary>
	internal sealed class AseDataReader : MarshalByRefObject, IDataReader, IDisposable, IDataRecord, IEnumerable, IListSource
	{
        /// <summary>
        /// Stored procedure name that AddKeyInfoToSchemaTable prefixes with the catalog and runs to
        /// fetch primary key and unique flags per column.
        /// </summary>
        private const String IndexInfoStatement = "sp_oledb_getindexinfo"; //OLE DB Statement

        #region layout
        /// <summary>
        /// The reader object handed to the constructor. Command registration, trace events,
        /// enumeration, finalizer suppression and _missingKey all target it rather than this
        /// instance.
        /// </summary>
        private Sybase.Data.AseClient.AseDataReader thisReader;
		/// <summary>
		/// Set once in the constructor when the connection has a tracer; every trace call below is
		/// guarded by it.
		/// </summary>
		internal bool _trace = false;
		/// <summary>
		/// ResetResultState clears this each time a result set is fetched, so moving to a new
		/// result reopens the reader. While it is set, Read throws AseException and GetSchemaTable
		/// throws InvalidOperationException.
		/// </summary>
		internal bool _isClosed;
		internal Sybase.Data.AseClient.AseCommand _command;
		internal CommandBehavior _commandBehavior;
        /// <summary>
        /// Marker for counts not known yet. _recordsAffected keeps it until the server reports a
        /// non-negative update count.
        /// </summary>
        internal static int UninitializedNumericField = -1;
        private bool _disposed;
        /// <summary>
        /// True when the current result has no rows format, for example after a statement that only
        /// changes data. In that case Read returns false without touching the stream.
        /// </summary>
        private bool _bNoResultSet;
        /// <summary>
        /// Visible column count of the current result. CheckIndexRange and schema building rely on
        /// it, and ResetResultState sets it to zero between results.
        /// </summary>
        internal int _fieldCount;
        /// <summary>
        /// Schema table cache for the current result. GetSchemaTable rebuilds it lazily after
        /// ResetResultState clears it.
        /// </summary>
        private DataTable _schema;
        /// <summary>
        /// Unmanaged result-set handle. Zero means no open result, which HaveUrsHandle, Close and
        /// Perform_RetrieveHasNextRow all test.
        /// </summary>
        private IntPtr _ursHandle = IntPtr.Zero;
        private int _recordsAffected = UninitializedNumericField;
        /// <summary>
        /// Loads the first result set and records whether more may follow. Until it runs,
        /// _ursHandle is zero and Read returns false.
        /// </summary>
        internal void SetHasNext()
        {
            _hasNextResult = SetupTdsResultSet();
        }
        /// <summary>
        /// Count of every column in the row stream, hidden ones included. Row parsing loops over
        /// this many columns, while _numOfCols counts only the visible ones.
        /// </summary>
        private int _numOfTdsCols = UninitializedNumericField;

        /// <summary>
        /// Set by the first row check of each result set and cleared by ResetResultState; HasRows
        /// reports it.
        /// </summary>
        private bool _hasRows;
        /// <summary>
        /// True while NextResult may still fetch another result. It starts from the unmanaged
        /// call's message flag and stays false once it has turned false.
        /// </summary>
        private bool _hasNextResult;
        /// <summary>
        /// False once the stream reports no further row; Perform_RetrieveHasNextRow then returns
        /// false without reading anything.
        /// </summary>
        private bool _hasNextRow = true;
        /// <summary>
        /// One entry per TDS column of the current row. -1 marks null, and 0 marks a value stored
        /// at the same index in _currentRow.
        /// </summary>
        internal int[] _isNullOrLen;

        private int _numOfCols;//should be same as _fieldCount

        /// <summary>
        /// Values of the current row, indexed by TDS column. A slot may hold an Exception captured
        /// while parsing, which GetValue rethrows when the column is read.
        /// </summary>
        private Object[] _currentRow;

        /// <summary>
        /// Maps a visible ordinal to a TDS column index. For example {0, 2, 3} makes ordinal 1 read
        /// TDS column 2. When it is null, ordinals index TDS columns directly.
        /// </summary>
        internal int[] _readibleColInx;
        /// <summary>
        /// When true, a row-availability answer is already known, so Perform_RetrieveHasNextRow
        /// returns _hasNextRow without consuming a token byte. Row parsing and skipping clear it.
        /// </summary>
        private bool _isOnData;
        /// <summary>
        /// Schema rows built by the last CreateRowForColumn call, one per visible column.
        /// </summary>
        private DataRow[] _rowMetaData;

        /// <summary>
        /// Byte stream over the result-set handle. It is created for the first result set with
        /// rows format and re-pointed at each later one.
        /// </summary>
        private DataInputStreamBuffer _inputStream;
        /// <summary>
        /// The PDU buffer size the first result reported, for a stream built on a later result.
        /// </summary>
        private int _ursSize;
        /// <summary>
        /// Rows counted since the last end-of-rows check. The count is passed to RS_EndHasNext and
        /// reset there, and also whenever a new rows format is read.
        /// </summary>
        private int _numOfRowsFetched = 0;


        /// <summary>
        /// Row manager for the main rows format of the current result.
        /// </summary>
        internal RowManager _rowManager;
        /// <summary>
        /// Set whenever Read returns a row and never cleared afterwards; CheckSingleRow relies on
        /// it.
        /// </summary>
        private bool _anyRowsReturned;
        /// <summary>
        /// Manager for alternate rows, picked by the id in the most recent alternate-row token.
        /// </summary>
        private AltRowManager _altManager;

        /// <summary>
        /// Manager whose column metadata every getter and parser uses: _rowManager for ordinary
        /// rows and _altManager for alternate rows.
        /// </summary>
        private RowManager _currentRowManager;
        /// <summary>
        /// Alternate-row managers keyed by their id. The table is created lazily when an alternate
        /// format follows a rows format.
        /// </summary>
        private Hashtable _altTable = null;
        internal AseDataReader oldReader;
        /// <summary>
        /// Id of the alternate format for the current row, read from an alternate-row token; it is
        /// zero for ordinary rows.
        /// </summary>
        short _rowid = 0;
        #endregion

        #region constructor/destructor

		/// <summary>
		/// Constructor for the DataReader object.
		/// This constructor should only be called by an AseCommand object
		/// (through one of it's Execute* methods).
		/// </summary>
		/// <param name="command"></param>
		/// <param name="commandBehavior"></param>
		internal AseDataReader(
            Sybase.Data.AseClient.AseDataReader realReader,
			Sybase.Data.AseClient.AseCommand command, 
			CommandBehavior commandBehavior)
		{
            thisReader = realReader;
            oldReader = this;
			_command = command; // reference to command object that fired this reader

			_commandBehavior = commandBehavior; // save desired command behavior

            // The command is told about the outer reader, not about this instance.
            _command.RegisterReader(thisReader);

			// Tracing is decided once here, so a tracer attached to the connection later is not
			// picked up by this reader.
			if ( _command != null &&
				 _command._connection != null && _command._connection._tracer != null )
				_trace = true;
		}  // AseDataReader()

        /// <summary>
        /// Read the ursHandle
        /// </summary>
        private bool SetupTdsResultSet()
        {
            // Drops any earlier unmanaged result set and resets per-result state before the first
            // result is requested.
            ResetResultState();

            //Try to process the resultset
            int hasMsg;
            int ursSize;
            int newCurPos, lastPos;
            byte rmtType;
            // Fetches the first result set. hasMsg says whether more results may follow, ursSize
            // and lastPos size the stream buffer, and rmtType is the format token that tells
            // SetupMetaData how to read metadata.
            int retCode = Unmanaged.CMD_PerformGetResultSet(
                _command.CommandHandle, out _ursHandle, out hasMsg,
                out ursSize, out newCurPos, out lastPos, out rmtType);

            // Throws for error codes; informational codes raise the connection's info event and
            // execution continues.
            CheckResult(retCode);
            _ursSize = ursSize;

            // A zero handle means the statement produced no rows format, so no stream or metadata
            // is set up and Read returns false.
            if (_ursHandle == IntPtr.Zero)
            {
                this._bNoResultSet = true;
            }

            //Setup metadata informatin
            if (!_bNoResultSet)
            {

                // The stream is built on the first result set only; later results reuse its buffer
                // by swapping the handle.
                if (_inputStream == null)
                {
                    _inputStream = new DataInputStreamBuffer(_ursHandle, _command, ursSize, lastPos);
                }
                else
                {
                    _inputStream.SetResultSetHandle(_ursHandle);
                }

                //First try to directly load the pdu
                retCode = _inputStream.LoadPdu(false);

                CheckResult(retCode);

                // Must run after LoadPdu, because it reads the format tokens from the loaded data.
                SetupMetaData(rmtType);
            }

            // With no further results pending, output parameters are read now, so a procedure that
            // returns no rows still fills them.
            if (hasMsg == 0)
            {
                // need to process params here in case the procedure has no rows
                _command.ProcessOutParams();
            }

            // Only a non-negative count replaces the stored value.
            UpdateTotalRecordsAffected();

            // This becomes _hasNextResult, which gates NextResult.
            return hasMsg == 1;
        }


		// Destructor
		~AseDataReader()
		{
			// The finalizer path only releases the unmanaged result set, because managed objects
			// such as the command may already have been finalized.
			Dispose( false );
		} // ~AseDataReader()



        /// <summary>
        /// Get column metadata information
        /// </summary>
        /// <returns></returns>
        private void SetupMetaData(byte rmtType)
        {
            // A full rows format: a new row manager reads the column descriptions, the counters
            // reset, and the new manager becomes current.
            if (rmtType == (byte)TdsTypesDefines.TDS_ROWFMT2)
            {
                _rowManager = new RowManager(_inputStream, rmtType, _command._connection._impl._useAseDecimal);
                _rowManager.Read();

                _numOfRowsFetched = 0;

                _numOfTdsCols = _rowManager.GetNumOfTdsCols();
                _numOfCols = _rowManager.GetNumCols();
                this._fieldCount = _numOfCols;

                // Ordinal map for this format. It may be null, in which case ordinals index TDS
                // columns directly.
                _readibleColInx = _rowManager.GetVisibleColInxes();

                _hasNextRow = true;
                _isOnData = false;

                _currentRowManager = _rowManager;

                // An alternate format may follow the rows format. The next byte is only peeked, so
                // an ordinary row token stays in place; an alternate-format token is consumed and
                // read.
                byte alt = _inputStream.PeekByte();
                if (alt == (byte)TdsTypesDefines.TDS_ALTFMT)
                {
                    alt = _inputStream.ReadByte();
                    AltRowManager altManager = new AltRowManager(_inputStream, alt);

                    if (this._altTable == null)
                    {
                        _altTable = new Hashtable();
                    }
                    // Hashtable.Add throws ArgumentException if a manager with the same id is
                    // already registered.
                    this._altTable.Add(altManager.GetId(), altManager);
                }

                // Primes the first row check, so HasRows is known before any Read.
                this.Perform_RetrieveHasNextRow(true);
            }
            else if (rmtType == (byte)TdsTypesDefines.TDS_ALTROW)
            {
                // An alternate row in the middle of the result. The code switches to the manager
                // registered for its id and leaves _rowManager untouched for the ordinary rows
                // that follow.
                this._hasNextRow = true;
                // The id selects which alternate format describes this row.
                _rowid = _inputStream.ReadShort();
                if (this._altTable.Contains(_rowid))
                {
                    foreach (DictionaryEntry de in _altTable)
                    {
                        if ((short)de.Key != _rowid)
                        {
                            continue;
                        }
                        else
                        {
                            this._altManager = (AltRowManager)de.Value;
                            break;
                        }

                    }
                }

                // Counts and the ordinal map now come from the alternate format, so FieldCount and
                // the getters describe the alternate row.
                _numOfTdsCols = _altManager.GetNumOfTdsCols();
                _numOfCols = _altManager.GetNumCols();
                this._fieldCount = _numOfCols;
                this._readibleColInx = _altManager.GetVisibleColInxes();
                this._hasNextRow = true;
                this._isOnData = false;
                this._currentRowManager = _altManager;
            }
            else if (rmtType == (byte)TdsTypesDefines.TDS_ROW)
            {
                // Back to ordinary rows after alternate rows: _rowManager and its counts are
                // restored without reading the format again.
                this._hasNextRow = true;
                _rowid = 0;
                this._isOnData = false;

                this._currentRowManager = _rowManager;

                _numOfTdsCols = _rowManager.GetNumOfTdsCols();
                _numOfCols = _rowManager.GetNumCols();
                this._fieldCount = _numOfCols;
                this._readibleColInx = _rowManager.GetVisibleColInxes();
                
            }

        } // SetupMetaData(byte)

        #endregion


        #region public methods and properties

        /// <summary>
        /// Drains and closes the unmanaged result, releases the command and, with
        /// CommandBehavior.CloseConnection, closes the connection.
        /// </summary>
        public void Close()
		{
            if (_trace == true)
            {
                OnTraceEnterEvent("Close", null);
            }

            // CloseUrsHandle reads through every remaining result, which may process output
            // parameters and can fail when the link breaks.
            if (HaveUrsHandle())
            {
                try
                {
                    CloseUrsHandle();
                }
                catch (AseException e)
                {
                    // Only the first error's number is checked. The listed network and connection
                    // failures mark the connection bad and are swallowed so Close can finish; any
                    // other driver error propagates.
                    if (e.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_NETWORK_FAIL ||
                        e.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_MESSAGE_3130 ||
                        e.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_CONNECTION_DEAD ||
                        e.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_TABLE_CORRUPTED ||
                        e.Errors[0].MessageNumber == (int)DriverMsgNumber.ERR_PREMATURE_EOM )
                    {
                        this.MarkBadConnection();
                    }
                    else
                    {
                        throw e;
                    }
                }
                catch(AccessViolationException)
                {
                    // An access violation raised from the unmanaged layer is handled the same way.
                    this.MarkBadConnection();
                }
            }

            // The trace exit runs before DropCommand, because the trace helpers need _command and
            // its connection.
            if (_trace == true)
            {
                OnTraceExitEvent("Close", null);
            }

            Sybase.Data.AseClient.AseConnection connection = null;
            // A disposed command is skipped. Otherwise the command is detached here and its
            // connection is returned, so the connection can still be closed.
            if (HaveCommand())
            {
                connection = this.DropCommand(true);
            }

            if (ShouldCloseConnection(connection))
            {
                CloseConnection(connection);
                // AseConnection.Close() may throw exceptions
                _isClosed = true;
            }
		}  // Close()

        /// <summary>
        /// Sets the bad-connection flag on the connection implementation when the whole reference
        /// chain is present. A NullReferenceException from the chain is ignored so closing can
        /// continue.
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
            catch (NullReferenceException)
            { }
        }

        /// <summary>
        /// Internal close that always drains the results. Through isNeedUnregCmd the caller decides
        /// whether the command's TDS command is closed and the command unregistered from its
        /// connection. Unlike Close(), errors raised while draining are not filtered.
        /// </summary>
        internal void Close(bool isNeedUnregCmd)
        {
            // NextResult skips the leftover rows of each remaining result and may process output
            // parameters once no result remains.
            while (NextResult())
            { /* discard reamining result */ }

           if (HaveUrsHandle())
           {
               Unmanaged.RS_Close(_ursHandle);
               _ursHandle = IntPtr.Zero;
               _isClosed = true;
           }

           // Keeps a later NextResult from fetching anything through the closed handle.
           _hasNextResult = false;

           if (_trace == true)
           {
               OnTraceExitEvent("Close", null);
           }

           Sybase.Data.AseClient.AseConnection connection = null;
           if (HaveCommand())
           {
               connection = this.DropCommand(isNeedUnregCmd);
           }

           if (ShouldCloseConnection(connection))
           {
               CloseConnection(connection);
               // AseConnection.Close() may throw exceptions
               _isClosed = true;
           }
        }

        /// <summary>
        /// Marks the reader closed only after connection.Close returns; if that call throws, the
        /// flag stays unchanged.
        /// </summary>
        private void CloseConnection(Sybase.Data.AseClient.AseConnection connection)
        {
            connection.Close();
            _isClosed = true;
        }

        /// <summary>
        /// A bit test, so CloseConnection counts even when it is combined with other behavior
        /// flags.
        /// </summary>
        private bool ShouldCloseConnection(Sybase.Data.AseClient.AseConnection connection)
        {
            return (connection != null) && ((_commandBehavior & CommandBehavior.CloseConnection) > 0);
        }

        /// <summary>
        /// Unregisters the outer reader from the command and forgets the command. After this, the
        /// trace helpers do nothing.
        /// </summary>
        private Sybase.Data.AseClient.AseConnection DropCommand(bool isNeedUnregCmd)
        {
            Sybase.Data.AseClient.AseConnection connection = _command.Connection;
            _command.UnregisterReader(thisReader);
           
            // Closes the command's TDS command and removes the command from the connection only
            // when the caller asks for it.
            if (isNeedUnregCmd)
            {
                _command.CloseTdsCmd(true);
                connection.UnregisterCommand(_command);
            }
             _command = null;

            return connection;
        }

        /// <summary>
        /// A command in the Disposed state is treated as gone, so closing does not touch it.
        /// </summary>
        private bool HaveCommand()
        {
            if (_command != null && _command.GetCommandState() != AseCommandState.Disposed)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads past every remaining result, closes the handle, and then marks the reader closed
        /// only if the current result had a rows format.
        /// </summary>
        private void CloseUrsHandle()
        {

            // NextResult resets _bNoResultSet through ResetResultState, so the value for the
            // current result is saved here and restored afterwards.
            bool isNoResultSet = _bNoResultSet;
            // Each NextResult skips the leftover rows of the current result before fetching the
            // next, so this loop reads the stream to its end.
            while (NextResult())
            { /* discard reamining result */ }


            if (HaveUrsHandle())
            {
                Unmanaged.RS_Close(_ursHandle);
                _ursHandle = IntPtr.Zero;
            }

            _bNoResultSet = isNoResultSet;
            if (_bNoResultSet == false)
            {
                _isClosed = true;
            }
        }

        private bool HaveUrsHandle()
        {
            return (_ursHandle != IntPtr.Zero);
        }

		/// <summary>
		/// Dispose closed the DataReader object
		/// </summary>
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing)
			// above
			Dispose( true );
            // Suppresses finalization of the outer reader. This instance's own finalizer later
            // finds a zero handle and releases nothing.
            System.GC.SuppressFinalize(thisReader);
		} // Dispose()

		/// <summary>
		/// Private implementation of Dispose.
		/// This method is separated from Dispose() so that it can
		/// be called from a destructor.
		/// </summary>
		/// <param name="disposing"></param>
		internal void Dispose( bool disposing )
		{
			// Managed cleanup goes through Close, which drains the results and may close the
			// connection.
			if (disposing == true)
			{
				Close();
			}
			else
			{
				// From the finalizer, only the unmanaged result set is deleted.
				if (HaveUrsHandle())
					Unmanaged.RS_DelUResultSet( _ursHandle, 0 );
			}

			// either called directly or from the destructor, all unmanaged
			// resources and memory should be taken care of
			_ursHandle = IntPtr.Zero;
			_disposed = true;

			// a DataReader will always be closed as a result of being
			// disposed
			_isClosed = true;
		} // Dispose(bool)

        public int Depth
		{
			get
			{
				if (this._trace == true)
				{
					OnTraceEnterEvent ("Get: Depth", null);
					OnTraceExitEvent ("Get: Depth", 0);
				}
				return 0;
			} // end get
		} // Depth

        public int FieldCount
        {
            get
            {
                if (this._trace == true)
                {
                    OnTraceEnterEvent("Get: FieldCount", null);
                }

                if (this._trace == true)
                {
                    OnTraceExitEvent("Get: FieldCount", _fieldCount);
                }
                // Counts only the visible columns of the current result. It is 0 for results
                // without a rows format.
                return _fieldCount;
            } // end get
        } // FieldCount

        /// <summary>
        /// Turns an unmanaged return code into an exception or an info event. Zero means success;
        /// codes at or above ERR_BASE_NO are driver errors; TDS errors collect the command's server
        /// errors and throw, after closing the connection if a logout is pending; failover codes
        /// throw AseFailoverException; info codes raise InfoMessage and return normally. Any other
        /// nonzero code is ignored.
        /// </summary>
        private void CheckResult(int res)
        {
            if (res != 0)
            {
                if (res >= (int)DriverMsgNumber.ERR_BASE_NO)
                {
                    throw new AseException((DriverMsgNumber)res, _command.Connection);
                }
                else if (Unmanaged.IsTdsError(res))
                {
                    if (!Unmanaged.IsTdsFailover(res))
                    {
                        AseErrorCollection connErrors = AseErrorCollection.GetErrors(_command);

                        for (int i = 0; i < connErrors.errorList.Count; i++)
                        {
                            AseError error = (AseError)connErrors.errorList[i];
                            // When a logout is pending, the connection is closed and the reader is
                            // marked closed before the exception is thrown.
                            if (error.MessageNumber == (int)DriverMsgNumber.ERR_LOGOUT_PENDING)
                            {
                                _command.Connection.Close();
                                _isClosed = true;
                            }
                        }

                        throw new AseException(connErrors);
                    }
                    else
                    {
                        throw new AseFailoverException(AseErrorCollection.GetErrors(_command));
                    }
                }
                else if (Unmanaged.IsTdsInfo(res))
                {
                    _command.Connection.OnInfoMessage(AseInfoMessageEventArgs.Create(_command));
                }
            }
        }

		/// <summary>
		/// Builds the schema once per result set and caches it; ResetResultState drops the cache
		/// when the reader moves on. With CommandBehavior.KeyInfo, the key and unique flags are
		/// then refined from the server's index information.
		/// </summary>
		public DataTable GetSchemaTable()
		{
			if (this._trace == true)
				OnTraceEnterEvent ("GetSchemaTable", null);

			// Throws InvalidOperationException after close, and also after Dispose.
			VerifyReaderIsOpen();

			if (this._schema == null)
			{
				DataTable schemaTable = CreateSchemaTable();
                FillSchemaTable(schemaTable);
                if ((_commandBehavior & CommandBehavior.KeyInfo) == CommandBehavior.KeyInfo)
                {
                    AddKeyInfoToSchemaTable(schemaTable);
                }
                _schema = schemaTable;
			}

			if (this._trace == true)
			{
				OnTraceExitEvent("GetSchemaTable", this._schema);
			}

			return this._schema;

		}

        /// <summary>
        /// Adds one row per visible column, in ordinal order.
        /// </summary>
        private void FillSchemaTable(DataTable schema)
        {
          for (int i=_fieldCount,inx=0; inx < i; inx++)
          {
            DataRow row = CreateRowForColumn(schema, inx);
            schema.Rows.Add(row);
          }
        }



        /// <summary>
        /// Builds a schema row for every visible column into _rowMetaData and returns the one at
        /// columnOrdinal. The rows come from schema.NewRow, so a row becomes part of the table only
        /// when FillSchemaTable adds it.
        /// </summary>
        private DataRow CreateRowForColumn(DataTable schema, int columnOrdinal)
        {
            this._rowMetaData = new DataRow[_numOfCols];

            for (int i = 0; i < _numOfCols; i++)
            {
                DataRow dataRow = schema.NewRow();
                // Visible ordinal i maps to the TDS column that holds its metadata.
                int inx = i;
                if (_readibleColInx != null)
                {
                    inx = this._readibleColInx[i];
                }

                ColumnMetaData col = _currentRowManager.GetTdsCol(inx);


                dataRow["ColumnName"] = col.GetColumnName();
                // ColumnOrdinal is the visible ordinal, matching what GetOrdinal returns and what
                // the getters accept.
                dataRow["ColumnOrdinal"] = i;
                dataRow["ColumnSize"] = col.GetMaxColumnLength();
                dataRow["NumericPrecision"] = col.GetPrecision();
                dataRow["NumericScale"] = col.GetScale();
                dataRow["IsUnique"] = col.IsUnique();
                dataRow["IsKey"] = col.IsKey();
                dataRow["BaseServerName"] = "";

                dataRow["BaseCatalogName"] = col._columnInfo._catalog;
                dataRow["BaseColumnName"] = col._columnInfo._name;
                dataRow["BaseSchemaName"] = col._columnInfo._schema;
                dataRow["BaseTableName"] = col._columnInfo._table;
                // DataType follows the same mapping as GetFieldType, including the switch to
                // AseDecimal when the connection uses AseDecimal.
                Type clrType = CTypeMap.GetTypeFromCType(col.GetDefaultCType());

                if ((col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_DAY || col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_MONTH)
                    && this._command._connection._impl._useAseDecimal
                    && clrType.Equals(typeof(decimal)))
                {
                    clrType = typeof(AseDecimal);
                }

                dataRow["DataType"] = clrType;
                dataRow["AllowDBNull"] = col.IsNullable();

                // Both money types report SQL_CODE_DAY as ProviderType; every other column reports
                // its own SQL type.
                if ((col._columnInfo._sqlType == SqlTypesDefines.SQL_MONEY) || (col._columnInfo._sqlType == SqlTypesDefines.SQL_SMALLMONEY))
                {
                    dataRow["ProviderType"] = SqlTypesDefines.SQL_CODE_DAY;
                }
                else
                {
                    dataRow["ProviderType"] = col._columnInfo._sqlType;
                }

                dataRow["IsAliased"] = col.IsAliased();
                dataRow["IsExpression"] = col.IsExpression();
                dataRow["IsIdentity"] = col.IsIdentity();
                dataRow["IsAutoIncrement"] = col.IsAutoIncrement();
                dataRow["IsRowVersion"] = col.IsRowVersion();

                dataRow["IsHidden"] = col.IsHidden();
                dataRow["IsLong"] = col.IsDataLong();
                // IsReadOnly is the inverse of the column's updatable flag.
                dataRow["IsReadOnly"] = !col.IsUpdatable();

                _rowMetaData[i] = dataRow;
            }

            return _rowMetaData[columnOrdinal];
        } // CreateRowForColumn(...)

        /// <summary>
        /// Columns added without a type argument hold strings. Every name written in
        /// CreateRowForColumn must exist here, or the DataRow indexer throws.
        /// </summary>
        internal static DataTable CreateSchemaTable()
        {
            DataTable schema = new DataTable();
            schema.Columns.Add("ColumnName");
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("ColumnSize", typeof(int));
            schema.Columns.Add("NumericPrecision", typeof(int));
            schema.Columns.Add("NumericScale", typeof(int));
            schema.Columns.Add("IsUnique", typeof(bool));
            schema.Columns.Add("IsKey", typeof(bool));
            schema.Columns.Add("BaseServerName");
            schema.Columns.Add("BaseCatalogName");
            schema.Columns.Add("BaseColumnName");
            schema.Columns.Add("BaseSchemaName");
            schema.Columns.Add("BaseTableName");
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            schema.Columns.Add("ProviderType", typeof(int));
            schema.Columns.Add("IsAliased", typeof(bool));
            schema.Columns.Add("IsExpression", typeof(bool));
            schema.Columns.Add("IsIdentity", typeof(bool));
            schema.Columns.Add("IsAutoIncrement", typeof(bool));
            schema.Columns.Add("IsRowVersion", typeof(bool));
            schema.Columns.Add("IsHidden", typeof(bool));
            schema.Columns.Add("IsLong", typeof(bool));
            schema.Columns.Add("IsReadOnly", typeof(bool));

            return schema;
        } // CreateSchemaTable()

        /// <summary>
        /// Verify that the reader has not been closed
        /// </summary>
        private void VerifyReaderIsOpen()
        {
            if (_isClosed == true)
            {
                throw new InvalidOperationException();
            }
        } // VerifyReaderIsOpen()


        /// <summary>
        /// For a result with 3 visible columns, ordinal 3 throws. For a result without a rows
        /// format _fieldCount is 0, so every ordinal fails.
        /// </summary>
        private void CheckIndexRange(int ordinal)
        {
            // valid columns: 0..(_numColumns - 1)
            if ((ordinal < 0) || (ordinal >= _fieldCount))
            {
                string message = String.Format("Column referenced by index ({0}) does not exist", ordinal.ToString());
                throw new IndexOutOfRangeException(message);
            }
        } // CheckIndexRange(int)

        /// <summary>
        /// IsClosed.
        /// </summary>
        /// <value></value>
		public bool IsClosed
		{
			get
			{
				if (this._trace == true)
				{
					String name = "Get: IsClosed";
                    OnTraceEnterEvent(name, new object[]{ _isClosed });
				}

				return _isClosed;
			}
		} // IsClosed

        /// <summary>
        /// Indexor
        /// </summary>
        /// <value></value>
        /// <param name="index"></param>
		public object this [int index]
		{
			get
			{
				object value;
                if (this._trace == true)
                {
                    OnTraceEnterEvent("Get: this", index);
                }

				// Goes through GetValue, so nulls come back as DBNull.Value and parse errors
				// stored in the row are rethrown.
				value = GetValue (index);

				if (this._trace == true)
				{
					OnTraceExitEvent("Get: this", value);
				}

				return value;
			}
		} // Indexor

        /// <summary>
        /// Indexor
        /// </summary>
        /// <value></value>
        /// <param name="name"></param>
		public object this [String name]
		{
			get
			{
				object value;
                if (this._trace == true)
                {
                    OnTraceEnterEvent("Get: this", name);
                }

				// Name lookup follows the server's case sensitivity, and an unknown name throws
				// IndexOutOfRangeException.
				value = GetValue (GetOrdinal (name));

				if (this._trace == true)
				{
					OnTraceExitEvent("Get: this", value);
				}

				return value;
			}
		} // Indexor

        /// <summary>
        /// RecordsAffected
        /// </summary>
        /// <returns></returns>
        public int RecordsAffected
        {
            get
            {
                if (_trace == true)
                {
                    OnTraceEnterEvent("Get: RecordsAffected", null);
                    OnTraceExitEvent("Get: RecordsAffected", _recordsAffected);
                }
                // Stays -1 until a result reports a non-negative update count, then keeps the
                // latest such count.
                return _recordsAffected;
            }
        } // RecordsAffected

        /// <summary>
        /// Asks the unmanaged command for the update count of the result that was just fetched.
        /// </summary>
        private int RetrieveUpdateCount()
        {
            int updateCount;
            int retCode = Unmanaged.GetUpdateCount(_command.CommandHandle, out updateCount);
            CheckResult(retCode);

            return updateCount;
        }

        /// <summary>
        /// A negative count leaves the previous value in place.
        /// </summary>
        private void UpdateTotalRecordsAffected()
        {
            int updateCount = RetrieveUpdateCount();

            if (updateCount >= 0)
            {
                _recordsAffected = updateCount;
            }
        }

		public IEnumerator GetEnumerator()
		{
			if (this._trace == true)
			{
				this.OnTraceEnterEvent ("GetEnumerator", null);
			}

			// The enumerator is built over the outer reader rather than over this instance.
			IEnumerator enumerator = new AseDataReaderEnumerator (thisReader);

			if (this._trace == true)
			{
				this.OnTraceExitEvent ("GetEnumerator", enumerator);
			}
			return enumerator;
		} // GetEnumerator()

		/// <summary>
		/// The name of the data type corresponding to the specified ordinal.
		/// </summary>
		/// <param name="index"></param>
		public string GetDataTypeName(int index)
		{
            if (this._trace == true)
                OnTraceEnterEvent("GetDataTypeName", index);

			CheckIndexRange(index);

            // The visible ordinal is mapped to its TDS column before the metadata is read.
            int inx = index;
            if (_readibleColInx != null)
            {
                inx = this._readibleColInx[index];
            }

            ColumnMetaData col = _currentRowManager.GetTdsCol(inx);

			return col.GetDataTypeName();
		} // GetDataTypeName(int)


		/// <summary>
		/// The Type that is the data type of the object.
		/// The DataReader must open before calling this function.
		/// </summary>
		/// <param name="index"></param>
		public Type GetFieldType(int index)
		{
		    if (this._trace == true)
                OnTraceEnterEvent("GetFieldType", index);

			CheckIndexRange(index);


            int inx = index;
            if (_readibleColInx != null)
            {
                inx = this._readibleColInx[index];
            }
            CTypes cType = this.RetrieveFieldType(index);
            
            Type clrType = CTypeMap.GetTypeFromCType(cType);

            // With AseDecimal enabled, decimal columns of the two SQL codes that ReadColumnValue
            // reads with ReadAseDecimal report AseDecimal, so the reported type matches the stored
            // value.
            if ( this._command._connection._impl._useAseDecimal
                && clrType.Equals(typeof(decimal)))
            {
                ColumnMetaData col = _currentRowManager.GetTdsCol(inx);

                SqlTypesDefines sqlType = col.GetSQLType();
                if (sqlType == SqlTypesDefines.SQL_CODE_MONTH
                        || sqlType == SqlTypesDefines.SQL_CODE_DAY
                    )
                {
                    clrType = typeof(AseDecimal);
                }
            }

            if (_trace == true)
            {
                OnTraceExitEvent("GetFieldType", clrType);
            }

            return clrType;
		}


        /// <summary>
        /// Maps index through _readibleColInx when that map is present, then returns the column's C
        /// type.
        /// </summary>
        private CTypes RetrieveFieldType(int index)
        {
            if (_readibleColInx != null)
            {
                return _currentRowManager.GetTdsCol(_readibleColInx[index])._columnInfo._cType;
            }
            else
            {
                return _currentRowManager.GetTdsCol(index)._columnInfo._cType;
            }
        }

        /// <summary>
        /// Typed getters call this after GetValue, so a null column raises AseException with
        /// ERR_WASNULL_COLUMN instead of a cast error.
        /// </summary>
        internal void CheckForDBNullValue(Object obj)
        {
            if (obj == DBNull.Value)
            {
                throw new AseException(DriverMsgNumber.ERR_WASNULL_COLUMN, _command.Connection);

            }
        }
		/// <summary>
		/// Get the num of bytes
		/// </summary>
		/// <param name="ordinal"></param>
		/// <param name="dataIndex"></param>
		/// <param name="buffer"></param>
		/// <param name="bufferIndex"></param>
		/// <param name="length"></param>
		public long GetBytes(int ordinal, long dataIndex, byte [] buffer, int bufferIndex, int length)
		{
            if (this._trace == true)
                this.OnTraceEnterEvent("GetBytes", ordinal, dataIndex, buffer,
                        bufferIndex, length);

            // Returns 0 for null columns and for values that are neither byte arrays nor strings.
            // Strings are turned into bytes by the input stream's GetMultiBytes.
            if (this.IsDBNull(ordinal))
            {
                return 0;
            }
			Object value = GetValue(ordinal);
            if (value == null)
            {
                return 0;
            }
            byte[] bytes = null;
            long count = 0;

            if (value is System.Byte[])
            {
                bytes = (byte[])value;
                count = bytes.Length;
            }
            else if (value is String && _inputStream != null)
            {
                bytes = _inputStream.GetMultiBytes((String)value);
                if (bytes != null)
                {
                    count = bytes.Length;
                }
                else
                {
                    return 0;
                }

            }
            else
            {
                return 0;
            }

            // With no buffer, the full length is returned, so callers can size a buffer.
            if (buffer == null)
            {
                return count;
            }

            // Copies at most length bytes starting at dataIndex, clipped to the end of the value.
            // For a 10-byte value with dataIndex 4 and length 8, 4 + 8 = 12 >= 10, so size is 6
            // and bytes 4 to 9 land at buffer[bufferIndex] onward.
            long size = length;
            if (length + dataIndex >= count)
            {
                size = count - dataIndex;
            }

            long srcIndex = dataIndex;
            long destIndex = bufferIndex;
            for (long i = 0; i < size; i++)
            {
                buffer[destIndex] = bytes[srcIndex];
                destIndex++;
                srcIndex++;
            }

            if (_trace == true)
                OnTraceExitEvent("GetBytes", size);

            return size;
		} // GetBytes(...)

		/// <summary>
		/// Get the num of chars
		/// </summary>
		/// <param name="ordinal"></param>
		/// <param name="dataIndex"></param>
		/// <param name="buffer"></param>
		/// <param name="bufferIndex"></param>
		/// <param name="length"></param>
		public long GetChars(int ordinal, long dataIndex, char [] buffer, int bufferIndex, int length)
		{
            if (this._trace == true)
                this.OnTraceEnterEvent("GetChars", ordinal, dataIndex, buffer,
                        bufferIndex, length);

            // Accepts only char arrays and strings. For a char array the last element is not
            // counted, as GetString also leaves it out.
            if (this.IsDBNull(ordinal))
            {
                return 0;
            }

			Object value = GetValue(ordinal);
			
            char[] chars = null;
            long nMaximumChars = 0;
           
           if (value is char[])
            {
                chars = (char[])GetValue(ordinal);
                nMaximumChars = chars.Length-1;
            }
            else if (value is String)
            {
                chars = ((String)value).ToCharArray();
                nMaximumChars = chars.Length;
            }
            else
            {
                return 0;
            }

            if (buffer == null)
            {
                return nMaximumChars;
            }

            // Same clipping as GetBytes. For "hello" (5 chars) with dataIndex 2 and length 10, 10
            // + 2 >= 5, so 5 - 2 = 3 chars are copied.
            long nResultChars = length;
            if (length + dataIndex >= nMaximumChars)
            {
                nResultChars = nMaximumChars - dataIndex;
            }


            long srcChar = dataIndex;
            long destChar = bufferIndex;


            for (long i = 0; i < nResultChars; i++)
            {
                buffer[destChar] = chars[srcChar];
                destChar++;
                srcChar++;
            }

            if (_trace == true)
                OnTraceExitEvent("GetChars", nResultChars);

            return nResultChars;
		} // GetChars(...)


		/// <summary>
		/// Get a bool object
		/// </summary>
		public bool GetBoolean(int ordinal)
		{
			if (this._trace == true)
				this.OnTraceEnterEvent("GetBoolean", ordinal);

			// Every typed getter below follows this pattern: GetValue, then the null check, then
			// direct unboxing when the stored type matches exactly, else an IConvertible
			// conversion with invariant formatting. For example a stored int 0 becomes false and
			// any other int becomes true.
			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
            if (value is bool)
			{
				return (bool)value;
			}
            else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    // Values that are not IConvertible, such as byte arrays, cannot be converted
                    // and raise InvalidCastException naming the field type.
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to bool");
                }

                Boolean boolResult = convertible.ToBoolean(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetBoolean", boolResult);

				return boolResult;
			}
		}



		/// <summary>
		/// Get a byte object
		/// </summary>
		/// <param name="ordinal"></param>
		public byte GetByte(int ordinal)
		{
			if (this._trace == true)
            {
                OnTraceEnterEvent("GetByte", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is byte)
			{
				return (byte)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Byte");
                }

                // Out-of-range values throw OverflowException; for example a stored int 300 cannot
                // become a byte.
                Byte result = convertible.ToByte(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetByte", result);

				return result;
			}
		} // GetByte(int)

		/// <summary>
		/// Charactor object
		/// </summary>
		/// <param name="ordinal"></param>
		public char GetChar(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetChar", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is char)
			{
				return (char)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Char");
                }

                // IConvertible.ToChar works from integer types and from one-character strings;
                // longer strings throw.
                Char result = convertible.ToChar(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetChar", result);

				return result;
			}
		} // GetChar(int)

		/// <summary>
		/// Get a DateTime object
		/// </summary>
		/// <param name="ordinal"></param>
		public DateTime GetDateTime(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetDateTime", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is DateTime)
			{
				return (DateTime)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to DateTime");
                }

                // Strings are parsed with invariant date formats. Numeric stored types make
                // IConvertible throw InvalidCastException.
                DateTime result = convertible.ToDateTime(CultureInfo.InvariantCulture.DateTimeFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetDateTime", result);

				return result;
			}
		} // GetDateTime(int)

        public TimeSpan GetTimeSpan(int ordinal)
        {
            throw new System.NotSupportedException("AseDataReader.GetTimeSpan()");
        } // GetTimeSpan(int)

		/// <summary>
		/// Get a decimal object
		/// </summary>
		/// <param name="ordinal"></param>
		public decimal GetDecimal(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetDecimal", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is decimal)
			{
				return (decimal)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Decimal");
                }

                // A stored string "1.5" converts to 1.5 whatever the current culture is.
                Decimal result = convertible.ToDecimal(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetDecimal", result);

				return result;
			}
		} // GetDecimal(int)

		/// <summary>
		/// Get a double object
		/// </summary>
		/// <param name="ordinal"></param>
		public double GetDouble(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetDouble", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is double)
			{
				return (double)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Double");
                }

                // A stored float widens to double; a string is parsed with invariant formatting.
                Double result = convertible.ToDouble(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetDouble", result);

				return result;
			}
		} // GetDouble(int)

		/// <summary>
		/// Get a float object
		/// </summary>
		/// <param name="ordinal"></param>
		public float GetFloat(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetFloat", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			// The exact match is on float, so a stored double narrows through ToSingle and may
			// lose precision.
			if (value is float)
			{
				return (float)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to float");
                }

                Single result = convertible.ToSingle(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetFloat", result);

				return result;
			}
		} // GetFloat(int)

        public Guid GetGuid(int ordinal)
        {
            throw new System.NotSupportedException("AseDataReader.GetGuid()");
        } // GetGuid(int)

		/// <summary>
		/// Get a short object
		/// </summary>
		/// <param name="ordinal"></param>
		public short GetInt16(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetInt16", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is short)
			{
				return (short)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Int16");
                }

                // A stored int outside the Int16 range, such as 40000, throws OverflowException.
                Int16 result = convertible.ToInt16(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetInt16", result);

				return result;
			}
		} // GetInt16(int)

		/// <summary>
		/// Get an int object
		/// </summary>
		/// <param name="ordinal"></param>
		public int GetInt32(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetInt32", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			// Values from smaller integer columns convert through IConvertible; for example a
			// stored short 7 returns 7.
			if (value is int)
			{
				return (int)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Int32");
                }

                Int32 result = convertible.ToInt32(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetInt32", result);

				return result;
			}
		} // GetInt32(int)

		/// <summary>
		/// Get a long object
		/// </summary>
		/// <param name="ordinal"></param>
		public long GetInt64(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetInt64", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is long)
			{
				return (long)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to Int64");
                }

                // Stored unsigned values above Int64.MaxValue throw OverflowException.
                Int64 result = convertible.ToInt64(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetInt64", result);

				return result;
			}
		} // GetInt64(int)

		/// <summary>
		/// Get an unsigned short object
		/// </summary>
		/// <param name="ordinal"></param>
		public ushort GetUInt16(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetUInt16", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			// A ushort is stored only for columns whose C type is SQL_C_USHORT. Signed stored
			// values convert, and negative ones throw OverflowException.
			if (value is ushort)
			{
				return (ushort)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to UInt16");
                }

                UInt16 result = convertible.ToUInt16(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetUInt16", result);

				return result;
			}
		} // GetUInt16(int)

		/// <summary>
		/// Get an unsigned int object
		/// </summary>
		/// <param name="ordinal"></param>
		public uint GetUInt32(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetUInt32", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			// A uint is stored only for columns whose C type is SQL_C_ULONG. Other values convert,
			// and negative ones throw OverflowException.
			if (value is uint)
			{
				return (uint)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to UInt32");
                }

                UInt32 result = convertible.ToUInt32(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetUInt32", result);

				return result;
			}
		} // GetUInt32(int)

		/// <summary>
		/// Get an unsigned long object
		/// </summary>
		/// <param name="ordinal"></param>
		public ulong GetUInt64(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetUInt64", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			// A ulong is stored only for columns whose C type is SQL_C_UBIGINT. Signed stored
			// values convert, and negative ones throw OverflowException.
			if (value is ulong)
			{
				return (ulong)value;
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to UInt64");
                }

                UInt64 result = convertible.ToUInt64(CultureInfo.InvariantCulture.NumberFormat);

				if (this._trace == true)
					OnTraceExitEvent("GetUInt64", result);

				return result;
			}
		} // GetUInt64(int)

		/// <summary>
		/// Get a string object
		/// </summary>
		/// <param name="ordinal"></param>
		public string GetString(int ordinal)
		{
			if (this._trace == true)
            {
				this.OnTraceEnterEvent("GetString", ordinal);
            }

			object value = GetValue(ordinal);
            CheckForDBNullValue(value);
			if (value is string)
			{
				return (string)value;
			}
			else if (value is char[])
			{
                // The char array's last element is left out, as in GetChars.
                char[] chars = (char[])value;
                return new string(chars, 0, chars.Length - 1);
			}
			else
			{
                IConvertible convertible = value as IConvertible;
                if (convertible == null)
                {
                    throw new InvalidCastException("Cannot convert from " + this.GetFieldType(ordinal).ToString() + " to String");
                }

                // Unlike the other getters, this conversion uses the current culture. A decimal
                // 1.5 becomes "1,5" under a culture whose decimal separator is a comma.
                String result = convertible.ToString(CultureInfo.CurrentCulture);

				if (this._trace == true)
					OnTraceExitEvent("GetString", result);

				return result;
			}
		} // GetString(int)

        /// <summary>
        /// Linear search over the visible columns. The first matching name wins, so with duplicate
        /// names the lower ordinal is returned. Matching ignores case unless the server is
        /// case-sensitive.
        /// </summary>
        public int GetOrdinal(String name)
		{
            if (this._trace == true)
                OnTraceEnterEvent("GetOrdinal", name);

			int nOrdinal = -1;
            bool isServerCaseSensitive = IsServerCaseSensitive();
            if (_readibleColInx != null)
            {
                for (int i = 0; i < _numOfCols; i++)
                {
                    ColumnMetaData col = _currentRowManager.GetTdsCol( _readibleColInx[i]);
                    string colName = col.GetColumnName();
                    // String.Compare with ignoreCase true gives a culture-aware, case-insensitive
                    // match.
                    if (String.Compare(colName, name, !isServerCaseSensitive) == 0)
                    {
                        nOrdinal = i;
                        break;
                    }
                }


            }
            else
            {
                for (int i = 0; i < _numOfCols; i++)
                {
                    ColumnMetaData col = _currentRowManager.GetTdsCol(i);
                    string colName = col.GetColumnName();
                    if (String.Compare(colName, name, !isServerCaseSensitive) == 0)
                    {
                        nOrdinal = i;
                        break;
                    }
                }
            }
       

			if (nOrdinal < 0)
			{

                string message = String.Format("Column referenced ({0}) does not exist", name);
                throw new IndexOutOfRangeException(message);
			}

            if (_trace == true)
                OnTraceExitEvent("GetOrdinal", nOrdinal);


			return nOrdinal;
		} // GetOrdinal(String)


        /// <summary>
        /// Get column name description
        /// </summary>
        /// <param name="index">Zero-based column index</param>
        /// <returns>The name of the column number index or null
        /// if the column index is invalid</returns>
        public string GetName(int index)
        {
            if (this._trace == true)
                OnTraceEnterEvent("GetName", index);

            CheckIndexRange(index);

            String colName = null;


            // Names come from the current manager's visible list when it has one, otherwise from
            // its regular list; if neither list exists, the result is null.
            if (_currentRowManager._visibleColNames != null)
            {
                colName = _currentRowManager._visibleColNames[index];
            }
            else if (_currentRowManager._regularColNames != null)
            {
                colName = _currentRowManager._regularColNames[index];
            }

            if (_trace == true)
                OnTraceExitEvent("GetName", colName);

            return colName;
        } // GetName(int)

       
        /// <summary>
        /// The connection is asked again on every GetOrdinal call.
        /// </summary>
        private bool IsServerCaseSensitive()
        {
            if (_trace == true)
            {
                OnTraceEnterEvent("IsServerCaseSensitive");
            }

            return _command._connection.IsCaseSensitive();
        }



        /// <summary>
        /// The null check comes first. The visible ordinal is then mapped to its TDS slot in
        /// _currentRow, and any exception stored there during parsing is rethrown now, so a bad
        /// column fails only when it is read.
        /// </summary>
        public Object GetValue(int ordinal)
		{
			if (this._trace == true)
            {
				OnTraceEnterEvent("GetValue", ordinal);
            }


            // IsDBNull also does the range check and turns bad ordinals into
            // IndexOutOfRangeException.
            if (this.IsDBNull(ordinal))
            {
                if (this._trace == true)
                {
                    this.OnTraceExitEvent("GetValue", DBNull.Value);
                }
                return DBNull.Value;
            }

            Object value = null;
            if (_readibleColInx != null)
            {
                value = _currentRow[_readibleColInx[ordinal]];
            }
            else
            {
                value = _currentRow[ordinal];
            }

            CheckForValidValue(value);

            return value;
		} // GetValue(int)

        /// <summary>
        /// Null slots pass through; an Exception placed in the slot by Peform_Next is thrown as it
        /// is.
        /// </summary>
        private void CheckForValidValue(Object colValue)
        {
            if (colValue == null)
            {
                return;
            }

            if (colValue is Exception)
            {
                Exception e = (Exception)colValue;
                throw e;
            }
        }

        /// <summary>
        /// Fills min(values.Length, visible column count) entries. With 5 slots and 3 columns, 3
        /// are filled and 3 is returned. Nulls become DBNull.Value, and other values are copied
        /// straight from _currentRow.
        /// </summary>
        public int GetValues(Object[] values)
		{
			if (this._trace == true)
				this.OnTraceEnterEvent("GetValues", null);

			int result = values.Length;
            if (result > _numOfCols)
            {
                result = _numOfCols;
            }

            if (result <= 0)
            {
                result = 0;
            }
            else
            {
                if (_readibleColInx != null)
                {
                    for (int i = 0; i < result; i++)
                    {
                        int inx = _readibleColInx[i];
                        if ((_isNullOrLen[inx]) == -1)
                        {
                            values[i] = DBNull.Value;
                        }
                        else
                        {
                            values[i] = _currentRow[inx];
                        }
                    }

                }
                else
                {
                    for (int i = 0; i < result; i++)
                    {
                        if ((_isNullOrLen[i]) == -1)
                        {
                            values[i] = DBNull.Value;
                        }
                        else
                        {
                            values[i] = _currentRow[i];
                        }
                    }
                }
            }

			if (this._trace == true)
				OnTraceExitEvent("GetValues", result);

			return result;
		} // GetValues(Object[])

		/// <summary>
		/// Reads the null marker for the mapped TDS slot. Any exception raised during the lookup,
		/// for example for an ordinal past the array or for arrays not allocated before the first
		/// row, is reported as IndexOutOfRangeException.
		/// </summary>
		public bool IsDBNull(int ordinal)
		{
            if (this._trace == true)
                this.OnTraceEnterEvent("IsDBNull", ordinal);

            String message;
            bool ret;
            try
            {
                if (_readibleColInx != null)
                {
                    ret = _isNullOrLen[_readibleColInx[ordinal]] == -1;
                }
                else
                {
                    ret = _isNullOrLen[ordinal] == -1;
                }
            }
            catch (Exception)
            {
                message = String.Format("Column referenced by index ({0}) does not exist", ordinal.ToString());
                throw new IndexOutOfRangeException(message);
            }

			return ret;
		} // IsDBNull(int)
		
		/// <summary>
		/// Move to next result set in the DataReader
		/// </summary>
		public bool NextResult()
		{
			if (this._trace == true)
				OnTraceEnterEvent("NextResult", null);

			// Once the flag is false it stays false, and GetNextResult is not called again. Output
			// parameters are processed when no further result is found.
			if (this._hasNextResult == true)
            {
				this._hasNextResult = GetNextResult(true);
            }

			if (this._trace == true)
				OnTraceExitEvent("NextResult", this._hasNextResult);

			return this._hasNextResult;
		} // NextResult()


        /// <param name="isNeedProcessOutParams"></param>
        internal bool NextResult(bool isNeedProcessOutParams)
        {
            if (this._trace == true)
                OnTraceEnterEvent("NextResult", null);

            // Same as NextResult(), but lets internal callers skip output-parameter processing at
            // the end of the results.
            if (this._hasNextResult == true)
            {
                this._hasNextResult = GetNextResult(isNeedProcessOutParams);
            }

            if (this._trace == true)
                OnTraceExitEvent("NextResult", this._hasNextResult);

            return this._hasNextResult;
        } // NextResult(bool)


        /// <summary>
        /// Read the next result set from dataReader
        /// </summary>
        /// <param name="isNeedProcessOutParams">If true, the mehtod will process outparams</param>
        /// <returns>If it has next resultset, return true. Otherwise return false</returns>
        private bool GetNextResult(bool isNeedProcessOutParams)
        {
            // For a result with a rows format, the row check is primed so HasRows is set before
            // Read. When no result follows, output parameters are read if the caller asked for
            // them.
            bool ret = false;

            if (RetrieveNextResult())
            {
                if (_bNoResultSet == false)
                {
                    Perform_RetrieveHasNextRow(true);
                }

                ret = true;
            }
            else
            {
                if (isNeedProcessOutParams == true)
                {
                    _command.ProcessOutParams();
                }
            }

            return ret;
        }

        private bool RetrieveNextResult()
        {
            bool ret = true;

            int hasMsg = 0;
            // Rows still unread in the current result are parsed and discarded first, because the
            // next result starts after them in the stream.
            while (Peform_Skip_Next())
            { /* need to discard all previous ResultSets */ }

            // Releases the old unmanaged result set and resets per-result state, including
            // _isClosed and the schema cache.
            ResetResultState();

            bool staysInLoadedPdu = true;

            int isSamePdu = 1;
            byte rmtType = 0;
            int newCurPos = 0;
            // Without a live command handle, hasMsg stays 0 and the method reports that no result
            // follows.
            if (_command != null && _command.CommandHandle != IntPtr.Zero)
            {

                int retCode = Unmanaged.CMD_PerformGetNextResultSet(
                    _command.CommandHandle, out _ursHandle, out hasMsg,
                    out newCurPos, out isSamePdu, out rmtType);

                CheckResult(retCode);

                // When isSamePdu is 0, a fresh PDU is loaded for the new result; otherwise the
                // stream is moved to newCurPos inside the buffered data.
                if (isSamePdu == 0)
                {
                    staysInLoadedPdu = false;
                }
            }

            // A hasMsg of 0 ends the sequence: the handle is discarded and false is returned, even
            // if the call supplied a handle.
            if (hasMsg == 0)
            {
                // no more result sets
                _ursHandle = IntPtr.Zero;
                _bNoResultSet = true;
                ret = false;
            }

            if (_ursHandle == IntPtr.Zero)
            {
                _bNoResultSet = true;
            }
            else
            {
                _bNoResultSet = false;
            }

            if (_bNoResultSet == false)
            {
                // Where no earlier result had rows format, the stream is built here, and the
                // result's first PDU is loaded.
                if (_inputStream == null)
                {
                    _inputStream = new DataInputStreamBuffer(_ursHandle, _command, _ursSize, _ursSize);
                    staysInLoadedPdu = false;
                }
                else
                {
                    _inputStream.SetResultSetHandle(_ursHandle);
                }

                if (staysInLoadedPdu == false)
                {
                    //First try to directly load the pdu
                    int retCode = _inputStream.LoadPdu(false);
                    CheckResult(retCode);
                }
                else
                {
                    _inputStream.SetCurrentPos(newCurPos);
                }

                // Metadata is read for the new format token only after the stream has been
                // positioned.
                SetupMetaData(rmtType);
            }

            // An update count is taken for every result, including results without rows.
            UpdateTotalRecordsAffected();

            return ret;
        }

        /// <summary>
        /// Deletes the previous unmanaged result set and clears the state that belongs to one
        /// result. _hasNextRow and the managers are left for SetupMetaData to set.
        /// </summary>
        private void ResetResultState()
        {
            if (HaveUrsHandle())
                Unmanaged.RS_DelUResultSet(_ursHandle, 1);

            _ursHandle = IntPtr.Zero;

            _bNoResultSet = _isClosed = false;
            this._fieldCount = 0;
            this._schema = null;
            this._hasRows = false;
        }


        /// <summary>
        /// Runs when a result has no more rows. It resets the stream buffer and clears the current
        /// row, the row count and the ordinal map, so after this, ordinals are used directly.
        /// </summary>
        private void ResetBufferedInfo_Perform(bool isUpdateTdsStreamPos)
        {
            if (_inputStream != null)
            {
                int retCode = _inputStream.ResetBuffer(isUpdateTdsStreamPos);
                CheckResult(retCode);
            }
            _currentRow = null;
            _isOnData = false;
            _numOfRowsFetched = 0;
            _readibleColInx = null;
        }

        /// <summary>
        /// Limits reading to one row only when the behavior is exactly SingleRow; combined flags
        /// such as SingleRow | CloseConnection fail the equality test. Because _anyRowsReturned is
        /// never cleared, the limit applies across all result sets.
        /// </summary>
        private bool CheckSingleRow(bool state)
        {
            bool ret = state;
            if (_anyRowsReturned == true)
            {
                if (_commandBehavior == CommandBehavior.SingleRow)
                {
                    ret = false;
                }
            }

            return ret;
        }

		public bool Read()
		{
			if (this._trace == true)
            {
				OnTraceEnterEvent("Read", null);
            }

			// A disposed reader throws NullReferenceException, and a closed one throws
			// AseException with ERR_RESULTSET_DEAD.
			if (this._disposed == true)
				throw new System.NullReferenceException();

			if (this._isClosed == true)
                throw new AseException(DriverMsgNumber.ERR_RESULTSET_DEAD, (Sybase.Data.AseClient.AseConnection)null);

			bool hasRead = false;
			// A result without a rows format has nothing to read, so false is returned without
			// touching the stream.
			if (this._bNoResultSet == false)
			{
                // Peform_Next advances the stream even when CheckSingleRow then reports false.
                hasRead = Peform_Next();

                hasRead = CheckSingleRow(hasRead);
			}

			if (this._trace == true)
				OnTraceExitEvent("Read", hasRead);

            if (hasRead)
            {
                _anyRowsReturned = true;
            }

			return hasRead;
		} // Read()

        public IDataReader GetData(int i)
        {
            throw new System.NotSupportedException("AseDataReader.GetData");
        } // method GetData

        #region IDataRecord Members

        /// <summary>
        /// Flag is true if the reader contains one ore more rows
        /// </summary>
		public bool HasRows
		{
			get
			{
				if (this._trace == true)
				{
					this.OnTraceEnterEvent ("Get: HasRows", null);
					this.OnTraceExitEvent ("Get: HasRows", this._hasRows);
				}

				// Reflects only the current result set.
				return this._hasRows;
			} // end get
		} // HasRows

        /// <summary>
        /// ContainsListCollection
        /// </summary>
        public bool ContainsListCollection
        {
            get
            {
                if (this._trace == true)
                {
                    this.OnTraceEnterEvent("Get: ContainsListCollection", null);
                    this.OnTraceExitEvent("Get: ContainsListCollection", false);
                }

                return false;
            } // end get
        }

        /// <summary>
        /// The method is used to save the result of Row as an IList
        /// </summary>
        /// <returns>IList</returns>
        public IList GetList()
        {
            // Reads all remaining rows of the current result into a DataTable that uses the
            // reader's column names and field types, and returns a DataView over it. The reader is
            // left at the end of the result. A disposed reader yields null, and a result with no
            // columns throws.
            if (this._trace == true)
            {
                OnTraceEnterEvent("GetList", null);
            }

            IList list = null;

            if (!this._disposed)
            {
                if (_fieldCount < 1)
                {
                    throw new AseException(DriverMsgNumber.ERR_RESULTSET_NULL, _command.Connection);
                }

                DataTable table = new DataTable("Table");
                int i;
                for (i = 0; i < _fieldCount; i++)
                {
                    DataColumn column = table.Columns.Add(GetName(i));
                    column.DataType = GetFieldType(i);
                }

                Object[] data = new Object[_fieldCount];
                while (Read())
                {
                    GetValues(data);
                    // Rows.Add copies the values, so one array is reused for every row.
                    table.Rows.Add(data);
                }

                list = new DataView(table);
            }

            if (_trace == true)
            {
                OnTraceExitEvent("GetList", list);
            }

            return list;
        } // GetList

        /// <param name="method"></param>
        /// <param name="parameters"></param>
        internal void OnTraceEnterEvent(string method, params Object[] parameters)
        {
            // Does nothing once the command or its connection is gone, for example after
            // DropCommand; the event names the outer reader.
            if ((this._command != null) && (this._command._connection != null))
            {
                this._command._connection.OnTraceEnterEvent(thisReader, method, parameters);
            }
        } // OnTraceEnterEvent(string, Object[])



        /// <param name="method"></param>
        /// <param name="returnValue"></param>
        internal void OnTraceExitEvent(string method, Object returnValue)
        {
            if ((this._command != null) && (this._command._connection != null))
            {
                this._command._connection.OnTraceExitEvent(thisReader, method, returnValue);
            }
        } // OnTraceExitEvent(string, Object)

        /// <summary>
        /// Parses the next row into _currentRow and _isNullOrLen, one TDS column at a time, hidden
        /// columns included. The width of each column's length prefix comes from its metadata, and
        /// a length of 0 marks null. A parse error for one column is stored in that column's slot
        /// and later rethrown by GetValue.
        /// </summary>
        private bool Peform_Next()
        {
            bool ret = Perform_RetrieveHasNextRow(false);

            if (ret == true)
            {
                int numOfCols = _numOfTdsCols;
                for (int inx = 0; inx < numOfCols; inx++)
                {
                    bool isNull = false;

                    ColumnMetaData col = _currentRowManager.GetTdsCol(inx);
                    // Text, image and unitext values start with a text pointer. A pointer length
                    // of 0 means the value is null and no data length follows; otherwise the
                    // pointer and the 8 bytes after it are skipped.
                    if (col._columnInfo._type == TdsTypesDefines.TDS_IMAGE ||
                        col._columnInfo._type == TdsTypesDefines.TDS_TEXT ||
                        col._columnInfo._type == TdsTypesDefines.TDS_UNITEXT
                        )
                    {
                        byte textPtrLength = _inputStream.ReadByte();

                        if (textPtrLength == 0)
                        {
                            col._columnInfo._imgTableName = null;
                            isNull = true;

                        }
                        else
                        {
                            _inputStream.ReadBytes((int)textPtrLength);
                            col._columnInfo._imgTableName = null;
                            _inputStream.ReadBytes(8);
                        }

                    }

                    // BLOB values carry a serialization byte and a length-prefixed class name
                    // before a 4-byte data length.
                    if (col._columnInfo._type == TdsTypesDefines.TDS_BLOB)
                    {
                        col._columnInfo._blobSerializeType = _inputStream.ReadByte();
                        short classNameLength = _inputStream.ReadShort();
                        if (classNameLength != 0)
                        {
                            _inputStream.ReadBytes(classNameLength);
                            col._columnInfo._className = null;
                        }
                        col._columnInfo._dataLengthSize = 4;
                    }

                    if (isNull == true)
                    {
                        col._columnInfo._dataLength = 0;
                    }
                    else
                    {
                        // The length prefix is 1, 2 or 4 bytes wide; a width of 0 means a
                        // fixed-length type whose length is m_length.
                        if (col._columnInfo._dataLengthSize == 1)
                        {
                            col._columnInfo._dataLength = _inputStream.ReadByte();
                        }
                        else if (col._columnInfo._dataLengthSize == 2)
                        {
                            col._columnInfo._dataLength = _inputStream.ReadShort();
                        }
                        else if (col._columnInfo._dataLengthSize == 4)
                        {
                            col._columnInfo._dataLength = _inputStream.ReadInt();
                        }
                        else if (col._columnInfo._dataLengthSize == 0)
                        {
                            col._columnInfo._dataLength = col._columnInfo._length;
                        }
                    }

                    if (col._columnInfo._dataLength == 0)
                    {
                        _isNullOrLen[inx] = -1;
                        continue;
                    }
                    else
                    {
                        _isNullOrLen[inx] = 0;


                        try
                        {
                            ReadColumnValue(inx, col);
                        }
                        catch (Exception e)
                        {
                            // The exception is stored instead of thrown, so later columns are
                            // still parsed and only reading this column raises the error.
                            this._currentRow[inx] = e;
                        }


                        continue;
                    }
                }
            }
            _isOnData = false;

            return ret;
        } // Peform_Next()


        /// <param name="i"></param>
        /// <param name="col"></param>
        private void ReadColumnValue(int i, ColumnMetaData col)
        {
            // Dispatches on the column's SQL type to a stream reader. The CLR type chosen here is
            // what GetValue returns and what the typed getters compare against. Integer types use
            // unsigned readers only when the C type is the unsigned one.
            if (col._columnInfo._sqlType == SqlTypesDefines.SQL_BIT)
            {
                this._currentRow[i] = _inputStream.ReadBoolean();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_TINYINT)
            {

                _currentRow[i] = _inputStream.ReadByte();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_MINUTE
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_USMALLINT
                )
            {
               
                if (col._columnInfo._cType == CTypes.SQL_C_USHORT)
                {
                    this._currentRow[i] = _inputStream.ReadUInt16();
                }
                else
                {
                    this._currentRow[i] = _inputStream.ReadShort();
                }

            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_HOUR
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_UINTEGER)
            {
                if (col._columnInfo._cType == CTypes.SQL_C_ULONG)
                {
                    this._currentRow[i] = _inputStream.ReadUInt32();
                }
                else
                {
                    this._currentRow[i] = _inputStream.ReadInt();
                }
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_BIGINT
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_UBIGINT
                )
            {
                if (col._columnInfo._cType == CTypes.SQL_C_UBIGINT)
                {
                    this._currentRow[i] = _inputStream.ReadUInt64();
                }
                else
                {
                    this._currentRow[i] = _inputStream.ReadInt64();
                }

            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH)
            {
                _currentRow[i] = _inputStream.ReadFloat();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_SECOND
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_DAY_TO_HOUR)
            {
                _currentRow[i] = _inputStream.ReadDouble();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_BINARY
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_VARBINARY
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_LONGVARBINARY
                )
            {
                // Binary columns take exactly m_dataLength bytes.
                _currentRow[i] = _inputStream.ReadBytes(col._columnInfo._dataLength);
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_YEAR
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND)
            {
                _currentRow[i] = _inputStream.ReadString(col._columnInfo._dataLength);
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_WCHAR ||
                    col._columnInfo._sqlType == SqlTypesDefines.SQL_WVARCHAR)
            {
                _currentRow[i] = _inputStream.ReadUnicodeString(col._columnInfo._dataLength);
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_DAY || col._columnInfo._sqlType == SqlTypesDefines.SQL_CODE_MONTH)
            {
                // The AseDecimal setting decides the stored type, in step with GetFieldType and
                // the schema's DataType.
                if (_command._connection._impl._useAseDecimal)
                {
                    _currentRow[i] = _inputStream.ReadAseDecimal(col._columnInfo._precision, col._columnInfo._scale, col._columnInfo._dataLength);
                }
                else
                {
                    _currentRow[i] = _inputStream.ReadNumeric(col._columnInfo._precision, col._columnInfo._scale, col._columnInfo._dataLength);
                }
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_MONEY)
            {

                // A 4-byte money value is read in the short money layout, and longer values in the
                // full layout.
                if (col._columnInfo._dataLength == 4)
                {
                    _currentRow[i] = _inputStream.ReadShortMoney();
                }
                else
                {
                    _currentRow[i] = _inputStream.ReadMoney();
                }

            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_SMALLMONEY)
            {
                _currentRow[i] = _inputStream.ReadShortMoney();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_TYPE_TIMESTAMP)
            {

                // Timestamp columns are decoded by their declared length: lengths 4, 26 and 15
                // select their own readers, and any other length uses ReadDateTime. For length 26
                // an extra length byte comes before the value, and a 0 there marks null.
                if (col._columnInfo._length == 4)
                {
                    _currentRow[i] = _inputStream.ReadSmallDateTime();
                }
                else if (col._columnInfo._length == 26)
                {
                    int timeLen = _inputStream.ReadByte();
                    if (timeLen == 0)
                    {
                        _isNullOrLen[i] = -1;
                        return;
                    }
                    else
                        _currentRow[i] = _inputStream.ReadBigDateTime();
                }
                else if (col._columnInfo._length == 15)
                {
                    _currentRow[i] = _inputStream.ReadBigTime();
                }
                else
                {
                    _currentRow[i] = _inputStream.ReadDateTime();
                }

            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_SMALLDATETIME)
            {
                _currentRow[i] = _inputStream.ReadSmallDateTime();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_TYPE_TIME)
            {
                _currentRow[i] = _inputStream.ReadTime();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_TYPE_DATE)
            {
                _currentRow[i] = _inputStream.ReadDate();
            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_LONGVARCHAR
                || col._columnInfo._sqlType == SqlTypesDefines.SQL_WLONGVARCHAR
                )
            {
                // Long text comes back as a char array of which actualLength characters are filled; a null array
                // becomes an empty string.
                char[] chars = _inputStream.ReadBlobChars(col._columnInfo._dataLength, (int)col._columnInfo._cType, (byte)col._columnInfo._type, col._columnInfo._userType, col._columnInfo._blobType, out int actualLength);
                if (chars == null)
                {
                    _currentRow[i] = "";
                }
                else
                {
                    _currentRow[i] = new string(chars, 0, actualLength);
                }

            }
            else if (col._columnInfo._sqlType == SqlTypesDefines.SQL_LONGVARBINARY)
            {
                _currentRow[i] = _inputStream.ReadBlobBinaries(col._columnInfo._dataLength, (int)col._columnInfo._cType, (byte)col._columnInfo._type, col._columnInfo._userType, col._columnInfo._blobType);
            }
            else
            {
                // Any other type is kept as its raw bytes.
                _currentRow[i] = new Byte[col._columnInfo._dataLength];
                _inputStream.ReadBufferBytes((byte[])_currentRow[i], col._columnInfo._dataLength);
            }
        }

        /// <summary>
        /// Walks one row with the same token layout as Peform_Next but skips the values. It is used
        /// to drain leftover rows before the next result.
        /// </summary>
        private bool Peform_Skip_Next()
        {
            bool ret = Perform_RetrieveHasNextRow(false);

            if (ret == true)
            {
                int numOfCols = _numOfTdsCols;

                for (int inx = 0; inx < numOfCols; inx++)
                {
                    ColumnMetaData col = _currentRowManager.GetTdsCol(inx);
                    if (col._columnInfo._type == TdsTypesDefines.TDS_IMAGE ||
                            col._columnInfo._type == TdsTypesDefines.TDS_TEXT ||
                            col._columnInfo._type == TdsTypesDefines.TDS_UNITEXT
                            )
                    {
                        byte textPtrLength = _inputStream.ReadByte();

                        // A null text pointer means nothing more follows for this column.
                        if (textPtrLength == 0)
                        {
                            col._columnInfo._imgTableName = null;
                            continue;
                        }
                        else
                        {
                            _inputStream.ReadBytes((int)textPtrLength);
                            col._columnInfo._imgTableName = null;
                            _inputStream.ReadBytes(8);
                        }
                    }

                    if (col._columnInfo._type == TdsTypesDefines.TDS_BLOB)
                    {
                        col._columnInfo._blobSerializeType = _inputStream.ReadByte();
                        short classNameLength = _inputStream.ReadShort();
                        if (classNameLength != 0)
                        {
                            _inputStream.ReadBytes(classNameLength);
                            col._columnInfo._className = null;
                        }
                        col._columnInfo._dataLengthSize = 4;
                    }


                    if (col._columnInfo._dataLengthSize == 1)
                    {
                        col._columnInfo._dataLength = _inputStream.ReadByte();
                    }
                    else if (col._columnInfo._dataLengthSize == 2)
                    {
                        col._columnInfo._dataLength = _inputStream.ReadShort();
                    }
                    else if (col._columnInfo._dataLengthSize == 4)
                    {
                        col._columnInfo._dataLength = _inputStream.ReadInt();
                    }

                    if (col._columnInfo._dataLength != 0)
                    {
                        // BLOB data comes in chunks, and the high bit of each length says another
                        // chunk follows. A length of 0x80000010 skips 16 bytes and reads the next
                        // length; a following length of 5 skips 5 bytes and stops, because it has
                        // no high bit.
                        if (col._columnInfo._type == TdsTypesDefines.TDS_BLOB)
                        {
                            // 2GB is enough for usual purpose                    
                            int curLen = col._columnInfo._dataLength & Int32.MaxValue;  //2GB
                            _inputStream.SkipBytes(curLen);
                            while (curLen != col._columnInfo._dataLength)
                            {
                                col._columnInfo._dataLength = _inputStream.ReadInt();
                                curLen = col._columnInfo._dataLength & Int32.MaxValue;
                                _inputStream.SkipBytes(curLen);
                            }

                        }
                        else
                        {
                            _inputStream.SkipBytes(col._columnInfo._dataLength);
                        }
                    }

                }
            }
            _isOnData = false;

            return ret;
        } // peform_Skip_Next()


        /// <summary>
        /// Answers whether a row follows and positions the stream at its data. While _isOnData is
        /// set the answer is cached, so repeated calls before a row is parsed consume nothing. With
        /// isNeedInit, used right after a format is read, the unmanaged layer reports whether rows
        /// exist and where the stream stands, and the row arrays are allocated. Otherwise one token
        /// byte is read, and a token that matches the current format means another row.
        /// </summary>
        private bool Perform_RetrieveHasNextRow(bool isNeedInit)
        {
            if (_isOnData)
            {
                return _hasNextRow;
            }

            // Returns false when there is no handle, no rows format, or the rows are already
            // exhausted.
            if (_ursHandle == IntPtr.Zero || _bNoResultSet == true || !_hasNextRow)
            {
                return false;
            }

            int hasMoreRow;
            if (isNeedInit)
            {
                int newCurPos, isSamePdu;

                int currentPos = _inputStream.GetCurrentPos();

                // Returns whether rows follow, the stream position to resume at, and whether the
                // buffered data reaches the end of the stream.
                int retCode = Unmanaged.RS_InitHasNext(
                    _ursHandle, out hasMoreRow,
                    currentPos, out newCurPos,
                    out isSamePdu
                    );

                CheckResult(retCode);

                _inputStream.SetCurrentPos(newCurPos);

                // When the buffer does not reach the end of the stream, more data is loaded before
                // rows are parsed.
                if (isSamePdu != 1)
                {
                    //need to load more data from cursor
                    retCode = _inputStream.LoadPdu(false);
                    CheckResult(retCode);
                }
                // The row buffers are sized by all TDS columns, hidden ones included.
                if (hasMoreRow == 1)
                {
                    _currentRow = new Object[_numOfTdsCols];
                    _isNullOrLen = new int[_numOfTdsCols];
                    CheckResult(retCode);
                }

            }
            else
            {
                int isSamePdu, newCurPos;
                byte[] token = new byte[1];
                // Reads the token that should introduce the next row.
                _inputStream.ReadBufferBytes(token, 1);

                // A token other than the current format's row token ends this run of rows. The
                // unmanaged layer then decides whether more rows exist and where reading resumes.
                if ((_currentRowManager.GetRowType() == TdsTypesDefines.TDS_ROWFMT2 &&
                        token[0] != (byte)TdsTypesDefines.TDS_ROW)
                    ||
                        (_currentRowManager.GetRowType() == TdsTypesDefines.TDS_ALTFMT &&
                        token[0] != (byte)TdsTypesDefines.TDS_ALTROW))
                {
                    //if need to load pdu

                    int currentPos = _inputStream.GetCurrentPos();
                    int retCode = Unmanaged.RS_EndHasNext(
                        _ursHandle, out hasMoreRow, currentPos,
                        token[0], _numOfRowsFetched, out isSamePdu,
                        out newCurPos);
                    CheckResult(retCode);

                    // The fetched-row count has been handed over, so counting starts again.
                    _numOfRowsFetched = 0;

                    // An isSamePdu of 1 repositions within the buffered data; otherwise the next PDU
                    // is loaded.
                    if (isSamePdu == 1)
                    {
                        _inputStream.SetCurrentPos(newCurPos);
                    }
                    else
                    {
                        //need to load more data from cursor
                        retCode = _inputStream.LoadPdu(false);
                        CheckResult(retCode);
                    }
                    // With no more rows, the buffered row and the ordinal map are cleared.
                    if (hasMoreRow != 1)
                    {
                        ResetBufferedInfo_Perform(false);
                    }
                }
                else
                {
                    hasMoreRow = 1;
                }

            }

            // On the first check of a result, HasRows is set and _isOnData is left true, so the
            // next Read uses this answer without reading another token. After that, _isOnData
            // tracks whether a row is waiting.
            if (!_hasRows)
            {
                _hasRows = hasMoreRow == 1;
                _hasNextRow = this._hasRows;
                _isOnData = true;
            }
            else
            {
                _isOnData = hasMoreRow == 1;
                _hasNextRow = _isOnData;
            }

            // Counts the rows handed out since the last end-of-rows check.
            if (_hasNextRow == true)
            {
                _numOfRowsFetched++;
            }

            return _hasNextRow;
        } // Perform_RetrieveHasNextRow(bool)


        /// <summary>
        /// Get primary key and unique for each column
        /// </summary>
        /// <param name="dt"></param>
        private void AddKeyInfoToSchemaTable(DataTable dt)
        {
            // Runs the index-info procedure for the first base table named in the schema and marks
            // matching columns as key and unique. Any failure of that query is swallowed, which
            // leaves the flags that came from the column metadata.
            Sybase.Data.AseClient.AseConnection connection = this._command.Connection.GetSchemaConnection();
            // Cleared first; afterwards it holds the last index column that matched no schema row.
            thisReader._missingKey = null;
            string catalog = null;
            string schema = null;
            string table = null;

            // Keeps the first row whose BaseTableName is non-empty and takes its schema and
            // catalog with it. A result that joins several tables gets key information for that
            // one table only.
            foreach (DataRow row in dt.Rows)
            {
                if ((table == null) || (table.Length == 0))
                {
                    table = row["BaseTableName"] as string;
                    schema = row["BaseSchemaName"] as string;
                    catalog = row["BaseCatalogName"] as string;
                }
            } // for

            // The catalog is concatenated into the command text, so anything other than a plain
            // identifier skips the query. For example "sales_db" passes and "a;b" does not.
            if (!IsPlainCatalogName(catalog))
            {
                return;
            }

            using (DbCommand cmd = connection.CreateCommand())
            {
                // Runs as catalog..procedure, so the procedure is resolved in that catalog.
                cmd.CommandText = catalog + ".." + AseDataReader.IndexInfoStatement;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                DbParameter param = cmd.CreateParameter();
                param.ParameterName = "@table_name";
                param.Value = table;
                cmd.Parameters.Add(param);

                param = cmd.CreateParameter();
                param.ParameterName = "@table_owner";
                param.Value = schema;
                cmd.Parameters.Add(param);

                param = cmd.CreateParameter();
                param.ParameterName = "@table_qualifier";
                param.Value = catalog;
                cmd.Parameters.Add(param);

                try
                {

                    using (IDataReader ir = cmd.ExecuteReader())
                    {
                        while (ir.Read())
                        {
                            bool found = false;

                            foreach (DataRow row in dt.Rows)
                            {
                                // Column names are compared exactly, case included.
                                if (ir["COLUMN_NAME"].ToString() == row["ColumnName"].ToString())
                                {
                                    found = true;

                                    bool isPrimaryKey = (bool)ir["PRIMARY_KEY"];
                                    bool isUnique = (bool)ir["UNIQUE"];

                                    // Primary key columns and unique index columns are treated the
                                    // same: both flags are set.
                                    if (isPrimaryKey)
                                    {
                                        row["IsKey"] = true;
                                        row["IsUnique"] = true;
                                    }

                                    if (isUnique)
                                    {
                                        row["IsKey"] = true;
                                        row["IsUnique"] = true;
                                    }
                                }
                            } // for each row

                            if (!found)
                            {
                                thisReader._missingKey = ir["COLUMN_NAME"].ToString();
                            }
                        } // while
                    } // using ir
                }
                catch
                {
                }
            } // using cmd
        } // AddKeyInfoToSchemaTable

        /// <summary>
        /// Only a plain identifier may be put in front of the procedure name
        /// </summary>
        private static bool IsPlainCatalogName(string catalog)
        {
            if (String.IsNullOrEmpty(catalog))
            {
                return true;
            }

            // Allows letters, digits and the characters _, @, # and $; any other character, such
            // as a dot, a space or a quote, rejects the name.
            foreach (char c in catalog)
            {
                if (!(Char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #endregion
    }// End of class AseDataReader
}
