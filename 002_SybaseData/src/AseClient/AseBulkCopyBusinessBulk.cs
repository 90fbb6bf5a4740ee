/*
 * Copies rows from an IDataReader, from a DataTable (optionally only rows in one DataRowState) or
 * from a DataRow array into a server table through the bulk-load path. Each constructor stores one
 * source and builds two parallel arrays: a column mapping (source name, ordinal, optional
 * destination) and a .NET type per sent column. Each Run method walks its source row by row. The
 * first row of every batch calls BulkOperation, which creates a fresh AseBulk and AseBulkManager,
 * loads column metadata with sp_drv_bcpmetadata and starts the bulk. Rows then go through
 * BulkInsert, and when the batch size is reached BulkDone finishes the bulk, consults the owning
 * AseBulkCopy about rollback and commits the internal transaction. Failed rows set the shared
 * _isBatchError flag, which is turned into an exception only after the loop.
 */
using System;
using System.Collections;
using System.Data;

namespace Sybase.Data.AseClient
{
    internal class AseBulkCopyBusinessBulk : AseBulkCopyBusiness
    {

        /// <summary>
        /// One entry per column that is sent; index i lines up with _types[i], and SourceOrdinal
        /// selects the value from the source row.
        /// </summary>
        AseBulkCopyColumnMapping[] _colMaps = null;
        System.Type[]              _types = null;
        /// <summary>
        /// Only the field matching the constructor used is set, and only the matching Run method
        /// reads it.
        /// </summary>
        DataRow[]    		       _rows = null;
        DataTable                  _table = null; 
        IDataReader                _reader = null;

        /// <summary>
        /// Compared with _bulkLoad in BulkOperation; the exception text there ties these values to
        /// enablebulkload 1 and 2.
        /// </summary>
        static int BULK = 1;
        static int FASTBULK = 2;
        /// <summary>
        /// Counts successful rows over all batches and is never reset, so CheckRollback receives
        /// the running total.
        /// </summary>
        int _numOfRowCopied = 0;
        /// <summary>
        /// Read only by RunInsertsRowsCollectionAndRowState to pick which rows to send.
        /// </summary>
        DataRowState _rowState = DataRowState.Unchanged;

        internal AseBulkCopyBusinessBulk(IDataReader reader, AseBulkCopy bulkCopy, int batchSize)
            : base(bulkCopy, batchSize)
        {

            _reader = reader;

            // The schema table holds one row per reader column, so its row count is the column
            // count.
            DataTable schemaTable = reader.GetSchemaTable();
            _colCountreader = schemaTable.Rows.Count;

            // With zero columns the arrays stay null and RunInsertsRowsReader sends nothing.
            if (_colCountreader > 0)
            {
                _colMaps = new AseBulkCopyColumnMapping[_colCountreader];
                _types = new Type[_colCountreader];

            }

            for (int i = 0; i < _colCountreader; i++)
            {

                string columnName = reader.GetName(i);
                int columnOrdinal = reader.GetOrdinal(columnName);
                _colMaps[i] = new AseBulkCopyColumnMapping();
                _colMaps[i].SourceColumn = columnName;
                _colMaps[i].SourceOrdinal = columnOrdinal;

                // Linear search by name; the first schema row with a matching COLUMNNAME gives the
                // type, and if none matches _types[i] stays null.
                foreach (DataRow row in schemaTable.Rows)
                {
                    if ((string)row["COLUMNNAME"] == columnName)
                    {
                        _types[i] = (Type)row["DATATYPE"];
                        break;
                    }

                }
 
            }

        }

        internal AseBulkCopyBusinessBulk(DataTable table, DataRowState rowState, AseBulkCopy bulkCopy, int batchSize)
            : base(bulkCopy, batchSize)
        {

            _table = table;

            _rowState = rowState;

            DataColumnCollection columns = _table.Columns;

            // Without user mappings every table column is sent in ordinal order and
            // DestinationColumn is left unset.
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

                return;
            }

            _colMaps = new AseBulkCopyColumnMapping[bulkCopy._columnsMap.Count];
            _types = new Type[bulkCopy._columnsMap.Count];
            IEnumerator e;

            e = bulkCopy._columnsMap.GetEnumerator();
            // Mappings are taken in enumeration order; the enumerator is advanced once per i, so
            // the i-th user mapping fills entry i.
            for (int i = 0; i < bulkCopy._columnsMap.Count; i++)
            {
                _colMaps[i] = new AseBulkCopyColumnMapping();
                e.MoveNext();
                AseBulkCopyColumnMapping colMap = (AseBulkCopyColumnMapping)e.Current;

                for (int j = 0; j < columns.Count; j++)
                {
                    // Exact, case-sensitive string match. A mapping whose SourceColumn matches no
                    // column leaves a default entry and a null type at that index.
                    if (colMap.SourceColumn == columns[j].ColumnName)
                    {
                        _colMaps[i].SourceColumn = columns[j].ColumnName;
                        _colMaps[i].SourceOrdinal = columns[j].Ordinal;
                        _colMaps[i].DestinationColumn = colMap.DestinationColumn;
                        _types[i] = columns[j].DataType;
                        break;
                    }
                }

            }

        }

        internal AseBulkCopyBusinessBulk(DataRow[] rows, AseBulkCopy bulkCopy, int batchSize) :
            base(bulkCopy, batchSize)
        {

            _rows = rows;

            // Columns come from the first row's table, so the array must hold at least one row and
            // every row is assumed to share that column layout.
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
        /// The row's values in mapping order, picked by SourceOrdinal; with no mappings at all,
        /// the whole row is sent unchanged.
        /// </summary>
        private object[] MappedValues(DataRow row)
        {
            if (_colMaps.Length == 0)
                return row.ItemArray;
            object[] rowValues = new object[_colMaps.Length];
            for (int i = 0; i < _colMaps.Length; i++)
            {
                // Example: mappings on ordinals 2 then 0 applied to a row holding 1, "x", "Ann"
                // give "Ann", 1.
                rowValues[i] = row.ItemArray[_colMaps[i].SourceOrdinal];
            }
            return rowValues;
        }

        private void BulkInsert(object[] rowValues, AseBulkCopyColumnMapping[] colMaps, Type[] types)
        {

            try
            {
                // A return of -1 marks the row as failed without stopping the loop; only rows that
                // did not fail add to _numOfRowCopied.
                if (_AseBulkManager.PrepareSendBulk(rowValues, colMaps, types) == -1)
                    _isBatchError = true;
                else
                    _numOfRowCopied++;
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void endInternalTranForBulk()
        {
            //the batch transaction is only in this case
            if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0)
            {
                _transaction.Commit();
                _transaction = null;

            }

        }

        private bool BulkDone()
        {

            // Always closes the current bulk first; the rollback check and commit follow only when
            // there is an owning AseBulkCopy.
            _AseBulkManager.Done();

            if (_bulkCopy == null)
                return true;

            // True means the batch was rolled back; the internal transaction is committed only
            // when it was not.
            bool isAborted = _bulkCopy.CheckRollback(_numOfRowCopied);
            if (!isAborted)
                endInternalTranForBulk();

            return isAborted;
        }

        /**
         * Run all inserts and call bulk done
         */
        internal void RunInsertsRowsCollection()
        {

            // rowsCopied counts rows in the current batch. Example with batch size 3 and 7 live
            // rows: BulkOperation runs before rows 1, 4 and 7, BulkDone after rows 3 and 6, and
            // the trailing row 7 is closed after the loop. With batch size 0 all rows form one
            // batch; an empty table never starts a bulk.
            IEnumerator e = _table.Rows.GetEnumerator();
            int rowsCopied = 0;

            try
            {

                while (e.MoveNext())
                {
                    DataRow row = (System.Data.DataRow)e.Current;
                    // Deleted rows are skipped and do not count towards the batch.
                    if (row.RowState == DataRowState.Deleted)
                        continue;

                    if (rowsCopied == 0)
                    {
                        // The first row of every batch opens a fresh bulk with its own metadata
                        // and internal transaction.
                        BulkOperation();
                    }


                    BulkInsert(MappedValues(row), _colMaps, _types);

                    rowsCopied++;

                    if (_batchSize != 0 && rowsCopied >= _batchSize)
                    {
                        // Stops sending further rows once the owner reports the batch as aborted.
                        if (BulkDone())
                            break;

                        rowsCopied = 0;
                    }

                }

                if (rowsCopied > 0)
                    BulkDone();


                // Failed rows are reported only when a positive batch size is set; with batch size
                // 0 they are just left out of the count.
                if (_batchSize > 0 && _isBatchError)
                    throw new AseException(DriverMsgNumber.ERR_INVALID_ROW_BATCH, null);

            }
            catch (Exception)
            {
                throw;
            }

        }

        /**
         * Run all inserts and call bulk done
         */
        internal void RunInsertsRowsCollectionAndRowState()
        {

            IEnumerator e = _table.Rows.GetEnumerator();
            int rowsCopied = 0;

            try
            {

                while (e.MoveNext())
                {

                    // Only rows whose state equals the state given to the constructor are sent;
                    // all others are skipped and do not count towards the batch.
                    if (((System.Data.DataRow)e.Current).RowState == _rowState)
                    {
                        DataRow row = (System.Data.DataRow)e.Current;

                        if (rowsCopied == 0)
                        {
                            BulkOperation();
                        }

                        BulkInsert(MappedValues(row), _colMaps, _types);

                        rowsCopied++;

                        if (_batchSize != 0 && rowsCopied >= _batchSize)
                        {
                            if (BulkDone())
                                break;

                            rowsCopied = 0;
                        }
                    }

                }

                if (rowsCopied > 0)
                    BulkDone();

                if (_batchSize > 0 && _isBatchError)
                    throw new AseException(DriverMsgNumber.ERR_INVALID_ROW_BATCH, null);

            }
            catch (Exception)
            {
                throw;
            }

        }

        /**
        * Run all inserts and call bulk done
        */
        internal void RunInsertsRowsReader()
        {
            try
            {

                if (_colCountreader > 0)
                {

                    // One buffer is reused for every row; GetValues overwrites it, and values are
                    // sent in reader column order rather than through MappedValues.
                    object[] rowValues = new object[_colCountreader];
                    int rowsCopied = 0;

                    while (_reader.Read())
                    {

                        //the values represent one row
                        _reader.GetValues(rowValues);

                        if (rowsCopied == 0)
                        {
                            BulkOperation();
                        }

                        BulkInsert(rowValues, _colMaps, _types);

                        rowsCopied++;

                        if (_batchSize != 0 && rowsCopied >= _batchSize)
                        {


                            if (BulkDone())
                                break;

                            rowsCopied = 0;
                        }

                    }

                if (rowsCopied > 0)
                    BulkDone();


            if (_batchSize > 0 && _isBatchError)
                throw new AseException(DriverMsgNumber.ERR_INVALID_ROW_BATCH, null);


                    }

            }
            catch (Exception)
            {
                throw;
            }

        }

        /**
        * Run all inserts and call bulk done
        */
        internal void RunInsertsRows()
        {

            int rowsCopied = 0;

            try
            {

                for (int i = 0; i < _rows.Length; i++)
                {
                    if (_rows[i].RowState == DataRowState.Deleted)
                        continue;

                    if (rowsCopied == 0)
                    {
                        BulkOperation();
                    }


                    // Sends the whole row, matching the all-columns mapping built by the DataRow[]
                    // constructor.
                    BulkInsert(_rows[i].ItemArray, _colMaps, _types);

                    rowsCopied++;
                    if (_batchSize != 0 && rowsCopied >= _batchSize)
                    {

                        if (BulkDone())
                            break;

                        rowsCopied = 0;
                    }

                }

                if (rowsCopied > 0)
                    BulkDone();



                if (_batchSize > 0 && _isBatchError)
                    throw new AseException(DriverMsgNumber.ERR_INVALID_ROW_BATCH, null);


            }
            catch (Exception)
            {
                throw;
            }

        }

        //will start the internal transaction if is not null
        private void startInternalTranForBulk()
        {
            //the batch transaction is only in this case
            if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0)
                _transaction = _conn.BeginTransaction();
        }

        bool IsUserTypeChar(TdsUserTypes userType)
        {
            return (userType == TdsUserTypes.CHAR ||
                userType == TdsUserTypes.NCHAR);
        }

        private TdsTypesDefines TdsUserTypeToTdsTypes(TdsUserTypes userType)
        {

            // NUMERIC and DECIMAL user types force TDS_NUMN, and UNICHAR and UNIVARCHAR force
            // TDS_LONGBINARY; TDS_UNDEFINED tells the caller to keep the wire type.
            switch (userType)
            {

                case TdsUserTypes.NUMERIC: return TdsTypesDefines.TDS_NUMN;
                case TdsUserTypes.DECIMAL: return TdsTypesDefines.TDS_NUMN;

                case TdsUserTypes.UNICHAR: return TdsTypesDefines.TDS_LONGBINARY;
                case TdsUserTypes.UNIVARCHAR: return TdsTypesDefines.TDS_LONGBINARY;

                default: return TdsTypesDefines.TDS_UNDEFINED;
            }
        }

        /// <summary>
        /// Maps the wire type, its length and the user type to a SqlTypesDefines value, which
        /// InitMetadata then casts to AseDbType. Example: TDS_INTN with length 4 gives
        /// SQL_CODE_HOUR, while length 3 throws ERR_BAD_RESPONSE. A UNIVARCHAR user type is first
        /// redirected to TDS_LONGBINARY, whose case then returns SQL_WVARCHAR. DateTimeLen is
        /// nonzero only for the two big datetime types.
        /// </summary>
        private SqlTypesDefines TdsToAseDBType(TdsTypesDefines type, int len,
            TdsUserTypes userType, Boolean IsNullable, out int DateTimeLen)
        {
            DateTimeLen = 0;
            //if is one of these UserTypes the TdsTypes are
            //modified to that
            TdsTypesDefines rType = TdsUserTypeToTdsTypes(userType);

            //the TDS Type
            type = rType != TdsTypesDefines.TDS_UNDEFINED ? rType : type;

            switch (type)
            {

                case TdsTypesDefines.TDS_LONGCHAR:
                    if (IsUserTypeChar(userType))
                    {
                        return SqlTypesDefines.SQL_CODE_YEAR; //CHAR;
                    }
                    else if (userType == TdsUserTypes.LONGCHAR)
                    {
                        return SqlTypesDefines.SQL_LONGVARCHAR;//TEXT
                    }
                    else
                    {
                        return SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND;//CHAR;
                    }

                case TdsTypesDefines.TDS_LONGBINARY:
                    if (userType == TdsUserTypes.UNICHAR)
                        return SqlTypesDefines.SQL_WCHAR;
                    else if (userType == TdsUserTypes.UNIVARCHAR)
                        return SqlTypesDefines.SQL_WVARCHAR;
                    return SqlTypesDefines.SQL_LONGVARBINARY;

                case TdsTypesDefines.TDS_VARCHAR:
                    if (IsUserTypeChar(userType))
                        return SqlTypesDefines.SQL_CODE_YEAR; //CHAR;
                    else
                        return SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND;//CHAR;
                case TdsTypesDefines.TDS_CHAR:
                    return SqlTypesDefines.SQL_CODE_YEAR; //CHAR;
                case TdsTypesDefines.TDS_TEXT:
                    return SqlTypesDefines.SQL_LONGVARCHAR;//TEXT
                case TdsTypesDefines.TDS_INT1:
                    return SqlTypesDefines.SQL_TINYINT;
                case TdsTypesDefines.TDS_INT2:
                    return SqlTypesDefines.SQL_CODE_MINUTE;//SMALLINT
                case TdsTypesDefines.TDS_UINT2:
                    return SqlTypesDefines.SQL_USMALLINT;
                case TdsTypesDefines.TDS_INT4:
                    return SqlTypesDefines.SQL_CODE_HOUR;//INTEGER
                case TdsTypesDefines.TDS_UINT4:
                    return SqlTypesDefines.SQL_UINTEGER;
                case TdsTypesDefines.TDS_INT8:
                    return SqlTypesDefines.SQL_BIGINT;
                case TdsTypesDefines.TDS_UINT8:
                    return SqlTypesDefines.SQL_UBIGINT;
                case TdsTypesDefines.TDS_UNICHAR:
                    return SqlTypesDefines.SQL_WCHAR;//UNICHAR
                case TdsTypesDefines.TDS_UNIVARCHAR:
                    return SqlTypesDefines.SQL_WVARCHAR;// UNIVARCHAR

                case TdsTypesDefines.TDS_UNITEXT:
                    return SqlTypesDefines.SQL_WLONGVARCHAR; //UNITEXT

                case TdsTypesDefines.TDS_BIGDATETIMEN:
                    DateTimeLen = 26;
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP; //DateTime // with microseconds
                case TdsTypesDefines.TDS_BIGTIMEN:
                    DateTimeLen = 15;
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP; //AseDBType.Time with microseconds

                case TdsTypesDefines.TDS_INTN:
                    switch (len)
                    {
                        case 1: return SqlTypesDefines.SQL_TINYINT; ;
                        case 2: return SqlTypesDefines.SQL_CODE_MINUTE;//SMALLINT;
                        case 4: return SqlTypesDefines.SQL_CODE_HOUR;//INTEGER;
                        case 8: return SqlTypesDefines.SQL_BIGINT; ;
                        default:
                            throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, null);
                    }

                case TdsTypesDefines.TDS_UINTN:
                    switch (len)
                    {
                        case 1: return SqlTypesDefines.SQL_TINYINT;
                        case 2: return SqlTypesDefines.SQL_USMALLINT;
                        case 4: return SqlTypesDefines.SQL_UINTEGER;
                        case 8: return SqlTypesDefines.SQL_UBIGINT;
                        default:
                            throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, null);
                    }

                case TdsTypesDefines.TDS_TIMEN:
                case TdsTypesDefines.TDS_TIME:
                    return SqlTypesDefines.SQL_TYPE_TIME;
                case TdsTypesDefines.TDS_DATETIMN:
                // An 8-byte datetime is a timestamp; any other length is treated as smalldatetime.
                case TdsTypesDefines.TDS_DATETIME:
                    if (len == 8)
                        return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                    return SqlTypesDefines.SQL_SMALLDATETIME;
                case TdsTypesDefines.TDS_FLT4:
                    return SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH;//REAL
                case TdsTypesDefines.TDS_FLT8:
                    return SqlTypesDefines.SQL_CODE_DAY_TO_HOUR;//FLOAT
                case TdsTypesDefines.TDS_FLTN:
                    switch (len)
                    {
                        case 4:
                            return SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH;
                        case 8:
                            return SqlTypesDefines.SQL_CODE_DAY_TO_HOUR;
                        default:
                            throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, null);
                    }

                case TdsTypesDefines.TDS_MONEY:
                    return SqlTypesDefines.SQL_MONEY;
                case TdsTypesDefines.TDS_MONEYN:
                    // A 4-byte nullable money column is small money; every other length is money.
                    if (len == 4)
                        return SqlTypesDefines.SQL_SMALLMONEY;
                    return SqlTypesDefines.SQL_MONEY;
                case TdsTypesDefines.TDS_SHORTMONEY:
                    return SqlTypesDefines.SQL_SMALLMONEY;
                case TdsTypesDefines.TDS_BINARY:
                    // The user type can turn a fixed binary into varbinary and vice versa.
                    if (userType == TdsUserTypes.VARBINARY)
                        return SqlTypesDefines.SQL_VARBINARY;
                    return SqlTypesDefines.SQL_BINARY;
                case TdsTypesDefines.TDS_VARBINARY:
                    if (userType == TdsUserTypes.BINARY)
                        return SqlTypesDefines.SQL_BINARY;
                    return SqlTypesDefines.SQL_VARBINARY;
                case TdsTypesDefines.TDS_IMAGE:
                    if (userType == TdsUserTypes.UNITEXT)
                        return SqlTypesDefines.SQL_WLONGVARCHAR;
                    else
                        return SqlTypesDefines.SQL_LONGVARBINARY;
                case TdsTypesDefines.TDS_BLOB:
                    return SqlTypesDefines.SQL_LONGVARBINARY;
                case TdsTypesDefines.TDS_DECN:
                    return SqlTypesDefines.SQL_CODE_DAY; //DECIMAL
                case TdsTypesDefines.TDS_BIT:
                    return SqlTypesDefines.SQL_BIT;
                case TdsTypesDefines.TDS_DATE:
                case TdsTypesDefines.TDS_DATEN:
                    return SqlTypesDefines.SQL_TYPE_DATE;
                case TdsTypesDefines.TDS_NUMN:
                case TdsTypesDefines.TDS_NUMERIC:
                    // The same numeric wire type becomes decimal or numeric depending on the user
                    // type.
                    if (userType == TdsUserTypes.DECIMAL)
                        return SqlTypesDefines.SQL_CODE_DAY;
                    return SqlTypesDefines.SQL_CODE_MONTH; //NUMERIC
                case TdsTypesDefines.TDS_DECIMAL:
                    return SqlTypesDefines.SQL_CODE_DAY;
                case TdsTypesDefines.TDS_SHORTDATE:
                    return SqlTypesDefines.SQL_SMALLDATETIME;
                // Any wire type not listed here aborts metadata loading with
                // ERR_UNSUPPORTED_CAPABILITY.
                default:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, null);
            }
        }

        //If last column is unitext or text type bulk will fail, due to this error
        //Attempt to insert NULL value into column 'notes', table 'pubs2.guest.blurbs'; column does not allow nulls. UPDATE fails.
        //-> it looks like a bug of bulk
        private bool CheckLastColumnDataType(AseDbType cType)
        {

            // InitMetadata passes only the last metadata row's type here; true is forwarded to
            // SetLastColumn, false leaves the manager unchanged.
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

        private void InitMetadata()
        {

            AseCommand metaData = new AseCommand();
            metaData.Connection = _conn;

            // Example: catalog db, table t and schema dbo give "db..sp_drv_bcpmetadata t,dbo,db".
            metaData.CommandText = _catalogName + ".." + "sp_drv_bcpmetadata" + " " + _tableName + ","
            + _schemaName + "," + _catalogName;

            //Data to gather
            Boolean isIdentity = false;
            TdsTypesDefines TDSType = TdsTypesDefines.TDS_UNDEFINED;
            SqlTypesDefines SQLType = SqlTypesDefines.SQL_UNKNOWN_TYPE;
            AseDbType DbType = AseDbType.Unsupported;
            int ColSize = 0;
            TdsUserTypes userType = TdsUserTypes.UNICHAR;
            int ColOn = 0;
            Boolean IsNullable = false, isDataOnlyLocked = false;
            int Precision = 0, Scale = 0;
            object value;

            string columnName = "";
            string valueConvertString = "";
            int DateTimeLen;

            using (AseDataReader reader = metaData.ExecuteReader())
            {

                //the first unnocesary result set
                while (reader.Read()) { }

                reader.NextResult();

                while (reader.Read())
                {

                    columnName = reader.GetString(1);

                    TDSType = (TdsTypesDefines)reader.GetInt32(2);

                    userType = (TdsUserTypes)reader.GetInt32(3);

                    ColSize = reader.GetInt32(4);

                    Precision = reader.GetInt32(5);

                    Scale = reader.GetInt32(6);

                    IsNullable = reader.GetBoolean(7);

                    // Once any nullable column is seen with KeepNulls set, the override stays on
                    // for the whole bulk; it is never switched back off here.
                    if (IsNullable == true && (_options & AseBulkCopyOptions.KeepNulls) == AseBulkCopyOptions.KeepNulls)
                        _AseBulkManager.setOverrideNullValue(true);

                    value = reader.GetValue(8);
                    if (value != null && value != System.DBNull.Value)
                    {

                        valueConvertString = (string)value;

                        // A "default" prefix (any case) drops the first nine characters; for
                        // "create" text, everything after the last "as" and one following
                        // character is kept, e.g. "create default d as 5" yields "5".
                        if (valueConvertString.ToLower().StartsWith("default"))
                            valueConvertString = valueConvertString.Substring(9);
                        else if (valueConvertString.ToLower().StartsWith("create"))
                            valueConvertString = valueConvertString.Substring(valueConvertString.LastIndexOf("as") + 3);
                    }

                    isIdentity = reader.GetBoolean(9);
                    // The identity flag reaches the manager only when KeepIdentity is set;
                    // otherwise every column is described as non-identity.
                    if (isIdentity == true && (_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
                        isIdentity = true;
                    else
                        isIdentity = false;

                    SQLType = TdsToAseDBType(TDSType, ColSize, userType, IsNullable, out DateTimeLen);

                    // Money columns get scale 4 and precision 19 when 8 bytes wide, otherwise 10;
                    // small money always gets precision 10 and scale 4.
                    if (SQLType == SqlTypesDefines.SQL_MONEY)
                    {

                        Scale = 4;
                        if (ColSize == 8)
                        {
                            Precision = 19;
                        }
                        else
                        {
                            Precision = 10;
                        }
                    }
                    if (SQLType == SqlTypesDefines.SQL_SMALLMONEY)
                    {
                        Precision = 10;
                        Scale = 4;
                    }

                    // The SqlTypesDefines value is reinterpreted by number as an AseDbType.
                    DbType = (AseDbType)SQLType;

                    isDataOnlyLocked = reader.GetBoolean(10);

                    //Send Metadataa in here inside Send Columns Format
                    _AseBulkManager.InitFmtData(DbType, IsNullable, isIdentity, ColSize, Precision, Scale, ColOn,
                        valueConvertString, DateTimeLen, columnName);
                    // Reset so a column without a default does not inherit the previous column's
                    // text.
                    valueConvertString = "";
                    // ColOn is the 0-based position of the column in metadata order.
                    ColOn++;

                }

            }

            // DbType and isDataOnlyLocked still hold the last column's values; with no metadata
            // rows they keep their initial values.
            Boolean val = CheckLastColumnDataType(DbType);

            if (val)
                _AseBulkManager.SetLastColumn(val);

            _AseBulkManager.SetLockSchema(isDataOnlyLocked == false ? 0 : 1);
            _AseBulkManager.SetBytesForBits();
        }

        /**
         * Function that gather the metadata or table, creates a AseBulkColumFmtdata
         * and manages the row data
         */
        private void InitFmtData()
        {
            InitMetadata();
            _AseBulkManager.InitCatalog(_schemaName, _catalogName, _tableName);
        }

        private void BulkOperation()
        {

            // CheckConstraints and FireTriggers are rejected in both bulk modes, and TableLock is
            // rejected in every mode, before any command is created.
            if ((_options & AseBulkCopyOptions.CheckConstraints) == AseBulkCopyOptions.CheckConstraints)
            {
                if (this._bulkLoad == FASTBULK || this._bulkLoad == BULK)
                {
                    throw new AseException("Can not use the CheckConstraints option with bulk or fast bulk (enablebulkload = 1 | 2 ), use enablebulkload=0");
                }
            }

            if ((_options & AseBulkCopyOptions.FireTriggers) == AseBulkCopyOptions.FireTriggers)
            {
                if (this._bulkLoad == FASTBULK || this._bulkLoad == BULK)
                {
                    throw new AseException("Can not use the FireTriggers option with bulk or fast bulk (enablebulkload = 1 | 2 ), use enablebulkload=0");
                }
            }

            if ((_options & AseBulkCopyOptions.TableLock) == AseBulkCopyOptions.TableLock)
            {
                throw new AseException("TableLock is not a supported operation.");
            }

            AseCommand cmd = _conn.CreateCommand();
            cmd.CommandTimeout = _timeout;
            // The command takes whatever transaction is current at this point, which is before
            // startInternalTranForBulk runs below.
            cmd.Transaction = _transaction;

            _AseBulk = new AseBulk(cmd);

            // A new bulk and manager are built for every batch, so the metadata query below also
            // runs once per batch.
            _AseBulkManager = new AseBulkManager(cmd, _AseBulk, _colCount, _collumnsMap, _batchSize);

            _AseBulkManager.InitBulkLoad(_bulkLoad);

            InitFmtData();

            startInternalTranForBulk();

            // Metadata and the internal transaction must be set up before the bulk starts, because
            // BulkInsert sends rows through this manager right after.
            _AseBulk.Start();



        }

        //finalize
        ~AseBulkCopyBusinessBulk()
        {

        }
    }
}
