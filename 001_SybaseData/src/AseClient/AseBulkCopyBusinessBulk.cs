/*
 * Sends rows to the server in bulk batches, taking them from a DataTable (optionally filtered by
 * row state), a DataRow array or an IDataReader. Each constructor fills the parallel _colMaps and
 * _types arrays, one entry per sent column, and the Run methods pass both arrays with every row to
 * the bulk manager. At the first row of each batch, BulkOperation checks the options, builds a new
 * command, AseBulk and AseBulkManager, reads the table's column metadata through
 * sp_drv_bcpmetadata, starts an internal transaction if asked, and starts the bulk send. BulkDone
 * ends a batch, asks the AseBulkCopy whether to stop, and otherwise commits the internal
 * transaction.
 */
using System;
using System.Data;
using System.Collections;


namespace Sybase.Data.AseClient
{
	/// <summary>
	/// perform bulk copy operation
	/// </summary>
	internal class AseBulkCopyBusinessBulk : AseBulkCopyBusiness
	{
        /// <summary>
        /// These are the values of _bulkLoad that BulkOperation treats as bulk and fast bulk; any
        /// other value, such as 0, lets CheckConstraints and FireTriggers through.
        /// </summary>
        static int BULK = 1;
        static int FASTBULK = 2;		
		/// <summary>
		/// Runs parallel to _types: entry i says which source ordinal feeds sent column i and, for
		/// mapped tables, which destination column it goes to.
		/// </summary>
		private AseBulkCopyColumnMapping[] _colMaps;
		private Type[] _types;
		private DataRow[] _rows; 
		private DataTable _table; 
		private System.Data.IDataReader _reader; 
        /// <summary>
        /// Counts rows across all batches, is never reset, and is handed to CheckRollback each time
        /// a batch ends.
        /// </summary>
        private int _numOfRowCopied;
		/// <summary>
		/// Only RunInsertsRowsCollectionAndRowState reads this; rows in any other state are skipped
		/// there.
		/// </summary>
		private DataRowState _rowState = DataRowState.Unchanged;

        /// <summary>
        /// Builds one mapping per reader column in reader order, using the schema table's row count
        /// as the column count. The CLR type comes from the first schema row whose COLUMNNAME
        /// equals the column name; when none matches, _types[i] stays null. With no columns, both
        /// arrays stay null and RunInsertsRowsReader sends nothing.
        /// </summary>
        internal AseBulkCopyBusinessBulk(System.Data.IDataReader reader, AseBulkCopy bulkCopy,int batchSize): base(bulkCopy,batchSize)
		{
            _reader = reader;
            DataTable table = reader.GetSchemaTable();
			_colCountreader = table.Rows.Count;
			if (_colCountreader > 0)
			{
				_colMaps = new AseBulkCopyColumnMapping[_colCountreader];
				_types = new Type[_colCountreader];
			}

			for (int i=0; i<_colCountreader; i++)
			{
				string name = reader.GetName(i);
			    int ord = reader.GetOrdinal(name);
		
				_colMaps[i] = new AseBulkCopyColumnMapping();
				_colMaps[i].SourceColumn = name;
                _colMaps[i].SourceOrdinal = ord;

                foreach (DataRow r in table.Rows)
                {
					if ((string)r["COLUMNNAME"] == name)
					{
                        _types[i] = (Type)r["DATATYPE"];
                        break;
                    }
				}

			}
		}

        /// <summary>
        /// With an empty mapping collection, every table column is sent in table order. Otherwise
        /// one entry is built per mapping, in collection order, by finding the table column whose
        /// name equals the mapping's SourceColumn. A mapping that names no table column leaves a
        /// new, empty mapping and a null type at that position. Example: mappings B-&gt;x, A-&gt;y
        /// on table columns A, B give source ordinals 1, 0 and destinations x, y.
        /// </summary>
        internal AseBulkCopyBusinessBulk(DataTable table, DataRowState rowState,AseBulkCopy bulkCopy,int batchSize): base(bulkCopy,batchSize)
		{
            _table    = table;
			_rowState = rowState;
            DataColumnCollection columns = _table.Columns;
            if (bulkCopy._columnsMap.Count == 0)
            {
                _colMaps = new AseBulkCopyColumnMapping[columns.Count];
                _types = new Type[columns.Count];

                for (int i = 0; i < columns.Count; i++)
                {
                    _colMaps[i] = new AseBulkCopyColumnMapping();
                    _colMaps[i].SourceColumn = columns[i].ColumnName;
                    _colMaps[i].SourceOrdinal = columns[i].Ordinal;
                    _types[i] = columns[i].DataType;
                }
            }
            else
            {
                _colMaps = new AseBulkCopyColumnMapping[bulkCopy._columnsMap.Count];
                _types = new Type[bulkCopy._columnsMap.Count];
                // This enumerator advances in step with i, so entry i of the arrays matches the
                // i-th mapping.
                IEnumerator count = bulkCopy._columnsMap.GetEnumerator();

                for (int i = 0; i < bulkCopy._columnsMap.Count; i++)
                {
                    _colMaps[i] = new AseBulkCopyColumnMapping();
                    count.MoveNext();

                    AseBulkCopyColumnMapping col = ((AseBulkCopyColumnMapping)count.Current);


                    for (int j = 0; j < columns.Count; j++)
                    {
                        if (col.SourceColumn == columns[j].ColumnName)
                        {
                            _colMaps[i].SourceColumn = columns[j].ColumnName;
                            _colMaps[i].SourceOrdinal = columns[j].Ordinal;
                            _colMaps[i].DestinationColumn = col.DestinationColumn;
                            _types[i] = columns[j].DataType;
                            break;
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Takes the column list from the first row's table, so the array must hold at least one
        /// row; every row's full ItemArray is later sent against this column list.
        /// </summary>
        internal AseBulkCopyBusinessBulk(DataRow[] rows,AseBulkCopy bulkCopy,int batchSize) : base(bulkCopy,batchSize)
		{
            _rows = rows;

            DataColumnCollection columns = rows[0].Table.Columns;

            _colMaps = new AseBulkCopyColumnMapping[columns.Count];
            _types = new Type[columns.Count];

            for (int i = 0; i < columns.Count; i++)
            {
                _colMaps[i] = new AseBulkCopyColumnMapping();
                _colMaps[i].SourceColumn = columns[i].ColumnName;
                _colMaps[i].SourceOrdinal = columns[i].Ordinal;
                _types[i] = columns[i].DataType;
            }
		}

        /// <summary>
        /// Queues one row with the manager built by the current batch's BulkOperation, so it may
        /// only run after that call.
        /// </summary>
        /// <summary>
        /// The row's values in mapping order: SourceOrdinal picks each value, so the values follow
        /// mapping order rather than table order. With no mappings at all, the whole row is sent
        /// unchanged.
        /// </summary>
        private object[] MappedValues(DataRow row)
        {
            if (_colMaps.Length == 0)
            {
                return row.ItemArray;
            }
            object[] rowValues = new object[_colMaps.Length];
            for (int i = 0; i < _colMaps.Length; i++)
            {
                rowValues[i] = row.ItemArray[_colMaps[i].SourceOrdinal];
            }
            return rowValues;
        }

        private void BulkInsert(object[] rowValues, AseBulkCopyColumnMapping[] colMaps, Type[] types)
        {
            _AseBulkManager.PrepareSendBulk(rowValues, colMaps, types);
            _numOfRowCopied += 1;
        }
		/// <summary>
		/// Commits and forgets the transaction only when UseInternalTransaction is set; otherwise
		/// the transaction taken from the AseBulkCopy is left alone.
		/// </summary>
		private void endInternalTranForBulk()
		{
			if ((_options & AseBulkCopyOptions.UseInternalTransaction ) != 0)
			{
                _transaction.Commit();
                _transaction = null;
			}
		}

        /// <summary>
        /// Closes the current batch with Done, then returns true when the copy should stop: always
        /// when there is no AseBulkCopy, otherwise whatever CheckRollback returns for the running
        /// total. The internal transaction is committed only on a false result.
        /// </summary>
        private bool BulkDone()
        {
			_AseBulkManager.Done();
			if (_bulkCopy == null)
			{
                return true;
            }
			bool res = _bulkCopy.CheckRollback(_numOfRowCopied);
			if (!res)
			{
				endInternalTranForBulk();
			}
			return res;
		}
        /// <summary>
        /// Sends every table row, picking each value by the mapping's source ordinal. Example: with
        /// batchSize 100 and 250 rows, BulkOperation runs before rows 1, 101 and 201, BulkDone runs
        /// after rows 100 and 200, and the trailing BulkDone closes the last 50. A batchSize of 0
        /// puts all rows in one batch, and an empty table starts no batch.
        /// </summary>
        internal void RunInsertsRowsCollection()
        {
            DataRowCollection rows = _table.Rows;
            IEnumerator enumerator = rows.GetEnumerator();
            int currentRow = 0;
            while (enumerator.MoveNext())
            {
                DataRow row = (DataRow)enumerator.Current;
                // A zero count marks the start of a batch, so each batch gets fresh metadata, a
                // new command and, if asked, a new internal transaction.
                if (currentRow == 0)
                {
                    BulkOperation();
                }
                BulkInsert(MappedValues(row), _colMaps, _types);

                currentRow++;
                if (_batchSize != 0 && currentRow >= _batchSize)
                {
                    // A true result stops the loop; resetting currentRow makes the next row open a
                    // new batch.
                    if (BulkDone()) 
                        break;
                    currentRow = 0;
                }
            }
            // Closes a partly filled last batch; when the last batch was full, currentRow is 0 and
            // no extra Done is sent.
            if (currentRow > 0)
                BulkDone();
        }

        /// <summary>
        /// Works like RunInsertsRowsCollection, but counts and sends only rows whose RowState
        /// equals the constructor's state.
        /// </summary>
        internal void RunInsertsRowsCollectionAndRowState()
        {
            DataRowCollection rows = _table.Rows;
            IEnumerator enumerator = rows.GetEnumerator();
            int currentRow = 0;

            while (enumerator.MoveNext())
            {
                if (((DataRow)enumerator.Current).RowState == _rowState)
                {
                    DataRow row = (DataRow)enumerator.Current;
                    if (currentRow == 0)
                    {
                        BulkOperation();
                    }
                    BulkInsert(MappedValues(row), _colMaps, _types);
                    currentRow++;
                    if (_batchSize != 0 && currentRow >= _batchSize)
                    {
                        if (BulkDone())
                            break;
                        currentRow = 0;
                    }
                }
            }
            if (currentRow > 0)
                BulkDone();
        }

        /// <summary>
        /// Reads to the end of the reader, or until a stop, reusing one values array: GetValues
        /// overwrites it for each row before BulkInsert queues it. Nothing is read when the
        /// reader's schema had no columns.
        /// </summary>
        internal void RunInsertsRowsReader() 
        {
            if (_colCountreader > 0)
            {
                object[] values = new object[_colCountreader];
                int currentRow = 0;
                while (_reader.Read())
                {
                    _reader.GetValues(values);
                    if (currentRow == 0)
                    {
                        BulkOperation();
                    }

                    BulkInsert(values, _colMaps, _types);
                    currentRow++;
                    if (_batchSize != 0 && currentRow >= _batchSize)
                    {
                        if (BulkDone())
                            break;
                        currentRow = 0;
                    }
                }
                if (currentRow > 0)
                    BulkDone();
            }
        }

        /// <summary>
        /// Sends each array row's full ItemArray, with the same batch boundaries as the other Run
        /// methods.
        /// </summary>
        internal void RunInsertsRows()
        {
            int currentRow = 0;

            for (int i = 0; i < _rows.Length; i++)
            {
                if (currentRow == 0)
                {
                    BulkOperation();
                }
                BulkInsert(_rows[i].ItemArray, _colMaps, _types);
                currentRow++;
                if (_batchSize != 0 && currentRow >= _batchSize)
                {
                    if (BulkDone())
                        break;
                    currentRow = 0;
                }
            }

            if (currentRow > 0)
                BulkDone();
        }

        /// <summary>
        /// Called once per batch after the metadata has been read; it pairs with
        /// endInternalTranForBulk, which commits at the batch's end.
        /// </summary>
        private void startInternalTranForBulk()
        {
            if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0)
            {
                _transaction = _conn.BeginTransaction();
            }
        }

        /// <summary>
        /// Maps a column's wire type, length and usertype from the metadata to the SQL type code
        /// the manager expects. Usertypes 34 and 35 are first rewritten to TDS_LONGBINARY whatever
        /// the wire type, and 10 and 26 to TDS_NUMN, so the switch sees the rewritten types.
        /// DateTimeLen stays 0 except for TDS_BIGDATETIMEN and TDS_BIGTIMEN. Length-keyed types
        /// throw ERR_BAD_RESPONSE on an unlisted length, and unknown types throw
        /// ERR_UNSUPPORTED_CAPABILITY.
        /// </summary>
        private SqlTypesDefines TdsToAseDBType(TdsTypesDefines type, int len, int usertype, bool IsNullable, out int DateTimeLen)
        {
            DateTimeLen = 0;
            if (usertype == 34 && !IsNullable) // unichar
                type = TdsTypesDefines.TDS_LONGBINARY;
            else if ((usertype == 35) || ((usertype == 34) && (IsNullable == true))) // unichar or unichar null
                type = TdsTypesDefines.TDS_LONGBINARY;

            if (usertype == 10 || usertype == 26)  // udt
                type = TdsTypesDefines.TDS_NUMN;

            switch (type)
            {
                // Variable-length integers are told apart by byte length; for example, len 4 gives
                // SQL_INTEGER and len 8 gives SQL_BIGINT.
                case TdsTypesDefines.TDS_INTN:
                    switch (len)
                    {
                        case 1: return SqlTypesDefines.SQL_TINYINT; 
                        case 2: return SqlTypesDefines.SQL_SMALLINT;
                        case 4: return SqlTypesDefines.SQL_INTEGER; 
                        case 8: return SqlTypesDefines.SQL_BIGINT;
                        default: throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE);
                    }
                // A one-byte unsigned value maps to the same SQL_TINYINT as the signed case.
                case TdsTypesDefines.TDS_UINTN:
                    switch (len)
                    {
                        case 1: return SqlTypesDefines.SQL_TINYINT; 
                        case 2: return SqlTypesDefines.SQL_USMALLINT;
                        case 4: return SqlTypesDefines.SQL_UINTEGER; 
                        case 8: return SqlTypesDefines.SQL_UBIGINT;
                        default: throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE);
                    }
                case TdsTypesDefines.TDS_INT1:
                    return SqlTypesDefines.SQL_TINYINT;
                case TdsTypesDefines.TDS_INT2:
                    return SqlTypesDefines.SQL_SMALLINT;
                case TdsTypesDefines.TDS_UINT2:
                    return SqlTypesDefines.SQL_USMALLINT;
                case TdsTypesDefines.TDS_INT4:
                    return SqlTypesDefines.SQL_INTEGER;
                case TdsTypesDefines.TDS_UINT4:
                    return SqlTypesDefines.SQL_UINTEGER;
                case TdsTypesDefines.TDS_UINT8:
                    return SqlTypesDefines.SQL_UBIGINT;
                case TdsTypesDefines.TDS_FLTN:
                    switch (len)
                    {
                        case 4: return SqlTypesDefines.SQL_REAL;
                        case 8: return SqlTypesDefines.SQL_DOUBLE;
                        default: throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE);
                    }
                case TdsTypesDefines.TDS_FLT4:
                    return SqlTypesDefines.SQL_REAL;
                case TdsTypesDefines.TDS_FLT8:
                    return SqlTypesDefines.SQL_DOUBLE;
                case TdsTypesDefines.TDS_MONEY:
                    return SqlTypesDefines.SQL_MONEY;
                // Length 4 gives SMALLMONEY; any other length gives MONEY.
                case TdsTypesDefines.TDS_MONEYN:
                    if (len == 4)
                        return SqlTypesDefines.SQL_SMALLMONEY;
                    return SqlTypesDefines.SQL_MONEY;
                case TdsTypesDefines.TDS_SHORTMONEY:
                    return SqlTypesDefines.SQL_SMALLMONEY;
                // Usertype 26, rewritten to TDS_NUMN above, comes back as DECIMAL here, while
                // usertype 10 stays NUMERIC.
                case TdsTypesDefines.TDS_NUMN:
                    if (usertype == 26)
                        return SqlTypesDefines.SQL_DECIMAL;

                    return SqlTypesDefines.SQL_NUMERIC;
                case TdsTypesDefines.TDS_DECN:
                    return SqlTypesDefines.SQL_DECIMAL;
                case TdsTypesDefines.TDS_VARCHAR:
                    // Usertypes 1 and 24 turn a variable-length char wire type into SQL_CHAR.
                    if (usertype == 1 || usertype == 24)
                        return SqlTypesDefines.SQL_CHAR;
                    
                    return SqlTypesDefines.SQL_VARCHAR;
                case TdsTypesDefines.TDS_CHAR:
                    return SqlTypesDefines.SQL_CHAR;
                case TdsTypesDefines.TDS_LONGCHAR:
                    if (usertype == 1 || usertype == 24)
                        return SqlTypesDefines.SQL_CHAR;
                    if (usertype == 60)
                        return SqlTypesDefines.SQL_LONGVARCHAR;
                        
                    return SqlTypesDefines.SQL_VARCHAR;
                case TdsTypesDefines.TDS_TEXT:
                    return SqlTypesDefines.SQL_LONGVARCHAR;
                case TdsTypesDefines.TDS_UNITEXT:
                    return SqlTypesDefines.SQL_WLONGVARCHAR;
                // Example: a TDS_DATETIMN column with len 8 gives SQL_TYPE_TIMESTAMP, and one with
                // len 4 gives SQL_SMALLDATETIME.
                case TdsTypesDefines.TDS_DATETIME:
                case TdsTypesDefines.TDS_DATETIMN:
                    if (len == 8)
                        return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                    return SqlTypesDefines.SQL_SMALLDATETIME;
                case TdsTypesDefines.TDS_SHORTDATE:
                    return SqlTypesDefines.SQL_SMALLDATETIME;
                case TdsTypesDefines.TDS_DATE:
                case TdsTypesDefines.TDS_DATEN:
                    return SqlTypesDefines.SQL_TYPE_DATE;
                case TdsTypesDefines.TDS_TIME:
                case TdsTypesDefines.TDS_TIMEN:
                    return SqlTypesDefines.SQL_TYPE_TIME;
                case TdsTypesDefines.TDS_VARBINARY:
                    if (usertype == 3)
                        return SqlTypesDefines.SQL_BINARY;
                    return SqlTypesDefines.SQL_VARBINARY;
                case TdsTypesDefines.TDS_BINARY:
                    if (usertype == 4)
                        return SqlTypesDefines.SQL_VARBINARY;
                    return SqlTypesDefines.SQL_BINARY;
                case TdsTypesDefines.TDS_IMAGE:
                    if (usertype == 36)
                        return SqlTypesDefines.SQL_WLONGVARCHAR;
                    return SqlTypesDefines.SQL_LONGVARBINARY;
                case TdsTypesDefines.TDS_BLOB:
                    return SqlTypesDefines.SQL_LONGVARBINARY;
                case TdsTypesDefines.TDS_BIT:
                    return SqlTypesDefines.SQL_BIT;
                // Usertypes 34 and 35 reach this case through the rewrite at the top; true long
                // binary columns fall to the default.
                case TdsTypesDefines.TDS_LONGBINARY:
                    switch (usertype)
                    {
                        case 34: //UNICHAR
                            //ASE Bulkcopy implemented UNICHAR as CHAR
                            return SqlTypesDefines.SQL_WCHAR;
                        case 35: //UNIVARCHAR
                            //ASE Bulkcopy implemented UNIVARCHAR as VARCHAR
                            return SqlTypesDefines.SQL_WVARCHAR;
                        default:
                            return SqlTypesDefines.SQL_LONGVARBINARY;
                    }
                // Both big time types map to SQL_TYPE_TIMESTAMP and differ only in the DateTimeLen
                // handed back.
                case TdsTypesDefines.TDS_BIGDATETIMEN:
                    DateTimeLen = 26;
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                case TdsTypesDefines.TDS_BIGTIMEN:
                    DateTimeLen = 15;
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                case TdsTypesDefines.TDS_INT8:
                    return SqlTypesDefines.SQL_BIGINT;
                default:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY);
            }
        }

        /// <summary>
        /// Returns true for the listed types; InitMetadata calls it with the type of the last
        /// metadata row and sets the manager's last-column flag only on true.
        /// </summary>
        private bool CheckLastColumnDataType(AseDbType cType)
        {
            switch (cType)
            {
                case AseDbType.SmallMoney:
                case AseDbType.Money:
                case AseDbType.Unitext:
                case AseDbType.UniVarChar:
                case AseDbType.TinyInt:
                case AseDbType.BigInt:
                case AseDbType.Image:
                case AseDbType.VarBinary:
                case AseDbType.Binary:
                case AseDbType.Text:
                case AseDbType.Char:
                case AseDbType.Numeric:
                case AseDbType.Decimal:
                case AseDbType.Integer:
                case AseDbType.SmallInt:
                case AseDbType.Real:
                case AseDbType.Double:
                case AseDbType.VarChar:
                case AseDbType.Date:
                case AseDbType.Time:
                case AseDbType.DateTime:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any inner quote, so it's becomes 'it''s'.
        /// Null or empty input comes back unchanged, leaving that argument bare in the command
        /// text.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            return "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Runs sp_drv_bcpmetadata for the target table and makes one InitFmtData call per column,
        /// in result order, with colnum as the zero-based position. cType and first are overwritten
        /// on every row, so after the loop they hold the last column's type and key flag. With no
        /// column rows, cType stays Unsupported and lockSchema stays 0.
        /// </summary>
        private void InitMetadata()
        {
            //send a command for bulk get meta data 

            AseCommand cmd = new AseCommand();
            cmd.Connection = this._conn;
            //GET METADATA
            cmd.CommandText = "sp_drv_bcpmetadata " + QuoteLiteral(_tableName) + "," + QuoteLiteral(_schemaName) + "," + QuoteLiteral(_catalogName);
            bool first = false;
            TdsTypesDefines tds_type = 0;
            SqlTypesDefines sql_type = SqlTypesDefines.SQL_UNKNOWN_TYPE;
            AseDbType cType = AseDbType.Unsupported;
            int len = 0;
            int usertype = 0;
            int DateTimeLen = 0;
            int colnum = 0;
            bool Nullable = false;
            bool Identity = false;
            int prev_null = 0;
            object defValue = null;
            int numericPrecision = 0;
            string colName = "";
            string tmpDef = "";
            string defaultValue = "";

            using ( AseDataReader reader = cmd.ExecuteReader() )
            {
                //first resultset is meta data, should be ignored
                do
                {
                } while (reader.Read());

                // The first result set was read through and discarded; this moves to the
                // per-column set, whose fields are read by fixed ordinal from 1 to 10.
                reader.NextResult();

                while (reader.Read()) //read in other meta data info
                {
                    colName = reader.GetString(1);   //colname[1]
                    tds_type = (TdsTypesDefines)(reader.GetInt32(2));  //columntype[2]
                    usertype = reader.GetInt32(3);  //usertype[3]
                    len = reader.GetInt32(4);    //column length info[4]
                    numericPrecision = reader.GetInt32(5);  //numeric scale
                    prev_null = reader.GetInt32(6); //[6]
                    Nullable = reader.GetBoolean(7); //column isNullable[7]

                    // A single nullable column is enough to turn on the manager's null override
                    // when KeepNulls is set; nothing here turns it off again.
                    if (Nullable && (_options & AseBulkCopyOptions.KeepNulls) == AseBulkCopyOptions.KeepNulls)
                        _AseBulkManager.setOverrideNullValue(true);

                    defValue = reader.GetValue(8);//[8]
                    // A null or DBNull default leaves defaultValue empty, since it is reset after
                    // each column.
                    if (defValue != null && defValue != DBNull.Value) //null is not applicable to the table type select
                    {
                        tmpDef = (String)defValue;
                        if (tmpDef.ToLower().StartsWith("default"))
                        {
                            // For text starting with default, in any letter case, the first nine
                            // characters are dropped.
                            defaultValue = tmpDef.Substring(9);
                        }
                        else if (tmpDef.ToLower().StartsWith("create"))
                        {
                            // For text starting with create, keeps what follows the last as,
                            // skipping one more character; create default d as 5 gives 5.
                            defaultValue = tmpDef.Substring(tmpDef.LastIndexOf("as") + 3);
                        }
                        else
                            defaultValue = tmpDef;
                    }
                    Identity = reader.GetBoolean(9);//[9]

                    // The server's identity flag is kept only when KeepIdentity is set; otherwise
                    // the column is described as not identity.
                    if (Identity && (_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
                        Identity = true;
                    else
                        Identity = false;

                    sql_type = TdsToAseDBType(tds_type, len, usertype, Nullable, out DateTimeLen);

                    // Money precision follows length, 19 for 8 bytes and 10 otherwise, while
                    // SMALLMONEY always gets 10; both types set prev_null to 4.
                    if (sql_type == SqlTypesDefines.SQL_MONEY)
                    {
                        prev_null = 4;
                        if (len == 8)
                        {
                            numericPrecision = 19;
                        }
                        else
                        {
                            numericPrecision = 10;
                        }
                    }
                    if (sql_type == SqlTypesDefines.SQL_SMALLMONEY)
                    {
                        numericPrecision = 10;
                        prev_null = 4;
                    }

                    // The cast keeps the numeric code, so CheckLastColumnDataType compares a
                    // SqlTypesDefines value against AseDbType members.
                    cType = (AseDbType)sql_type;

                    first = reader.GetBoolean(10); //pkey flag [10]

                    _AseBulkManager.InitFmtData((AseDbType)sql_type,
                        Nullable,
                        Identity,
                        len,
                        numericPrecision,
                        prev_null,
                        colnum,
                        defaultValue,
                        DateTimeLen,
                        colName);
                    // Clearing this stops a column with no default from inheriting the previous
                    // column's default.
                    defaultValue = "";
                    colnum++; //for column order
                }
            }

            // Comes from the last column's key flag: 1 if it is set, else 0.
            int lockSchema = 0;
            if (first)
                lockSchema = 1;

            bool check = CheckLastColumnDataType(cType);
            if (check == true)
                _AseBulkManager.SetLastColumn(check);

            _AseBulkManager.SetLockSchema(lockSchema);
            _AseBulkManager.SetBytesForBits();
        }

        /// <summary>
        /// Metadata is read first, then the schema, catalog and table names are passed to the
        /// manager.
        /// </summary>
        private void InitFmtData()
        {
            InitMetadata();
            _AseBulkManager.InitCatalog(_schemaName, _catalogName, _tableName);
        }

        /// <summary>
        /// Starts one batch. The option checks come first and throw before any command exists:
        /// CheckConstraints and FireTriggers need a _bulkLoad other than 1 or 2, and TableLock
        /// always throws. A new command carrying the timeout and current _transaction then backs a
        /// new AseBulk and AseBulkManager. The manager must exist before InitFmtData configures it
        /// column by column, and the internal transaction and AseBulk.Start follow the metadata
        /// read.
        /// </summary>
        private void BulkOperation()
        {

            if ((_options & AseBulkCopyOptions.CheckConstraints) == AseBulkCopyOptions.CheckConstraints)
            {
                if (_bulkLoad == FASTBULK || _bulkLoad == BULK) 
                {
                    //can not use the option of CheckConstraints with the bulkload set to 1 (bulk) or 2 (fast bulk)"
                    throw new AseException("Can not use the CheckConstraints option with bulk or fast bulk (enablebulkload = 1 | 2 ), use enablebulkload=0");
                }
            }
            if ((_options & AseBulkCopyOptions.FireTriggers) == AseBulkCopyOptions.FireTriggers)
            {
                if (_bulkLoad == FASTBULK || _bulkLoad == BULK)
                {
                    //can not use the option of FireTriggers with the bulkload set to 1 (bulk) or 2 (fast bulk)"
                    throw new AseException("Can not use the FireTriggers option with bulk or fast bulk (enablebulkload = 1 | 2 ), use enablebulkload=0");

                }
            }
            if ((_options & AseBulkCopyOptions.TableLock) == AseBulkCopyOptions.TableLock)
            {
                throw new AseException("TableLock is not a supported operation.");

            }

            AseCommand cmd = _conn.CreateCommand();
            cmd.CommandTimeout = _timeout;
            cmd.Transaction = _transaction;
            _AseBulk = new AseBulk(cmd);
            _AseBulkManager = new AseBulkManager(cmd, _AseBulk, _colCount, _collumnsMap);
            _AseBulkManager.InitBulkLoad(_bulkLoad);
            InitFmtData();

            //3.start transaction if required 
            startInternalTranForBulk();

            //4 send sql batch binding data
            _AseBulk.Start();
        }

        #region IDisposable Members
        ~AseBulkCopyBusinessBulk()
        {
        }		
        #endregion

	}//end class
}//end namespace
