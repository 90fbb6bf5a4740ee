/*
 * Copies client rows into a server table, taking them from a DataRow array, a DataTable
 * (optionally filtered by row state) or an IDataReader. Each WriteToServer call checks the
 * connection charset and the closed flag and reads the bulk-load mode from the options or the
 * connection string. It then either hands the rows to AseBulkCopyBusinessBulk or inserts them one
 * at a time through a parameterized INSERT, built from the cached destination column schema and
 * the column mappings. The row-by-row path shares a copied-row counter, a whole-call timeout
 * budget and an optional internal transaction that is begun and committed every BatchSize rows.
 * DestinationTableName must be set before writing, and after Close every write throws.
 */
using System;
using System.Data;
using System.Collections;

namespace Sybase.Data.AseClient
{
    public class AseBulkCopy : IDisposable
    {
        /// <summary>
        /// Source-to-destination column mappings consulted by GetDestinationSchemaRow; a source
        /// column with no mapping goes to the destination column of the same name.
        /// </summary>
        internal AseBulkCopyColumnMappingCollection _columnsMap = new AseBulkCopyColumnMappingCollection();
        /// <summary>
        /// Rows per internal transaction when UseInternalTransaction is set; 0 keeps the whole
        /// write in one transaction that finanlizeTran commits at the end.
        /// </summary>
        private int _batchSize;

        #region Private Data
        /// <summary>
        /// Parts of DestinationTableName; _tableQualifier is the database, which defaults to the
        /// connection's current database when the name has fewer than three parts.
        /// </summary>
        private string _tableName;
        private string _tableOwner;
        private string _tableQualifier;
        /// <summary>
        /// Either supplied by the caller or opened by createConnection; _isNeedClose records which,
        /// so Close shuts only a connection this object opened.
        /// </summary>
        internal AseConnection _conn;
        private bool _isNeedClose = false;
        /// <summary>
        /// Parameterized INSERT rebuilt by each row-by-row write and disposed by Close.
        /// </summary>
        private AseCommand _insertCmd = null;
        /// <summary>
        /// Destination column rows from the connection's "columns" schema collection, cached until
        /// the destination table name changes.
        /// </summary>
        internal DataTable _schema = null;
        /// <summary>
        /// 0 turns off the AseRowsCopied event.
        /// </summary>
        internal int _notifyAfter = 0;
        /// <summary>
        /// Rows inserted by the current row-by-row write; reset at the start of each write and used
        /// for the batch and notification boundaries.
        /// </summary>
        private int _numOfRowCopied = 0;
        /// <summary>
        /// Budget in seconds shared by all rows of one write, not per insert; 0 means no budget is
        /// enforced here.
        /// </summary>
        internal int _timeout = 0;

        private bool _isClosed = false;
        internal AseBulkCopyOptions _options = AseBulkCopyOptions.Default;
        /// <summary>
        /// External transaction from the constructor, or the current internal batch transaction;
        /// every insert and identity_insert command is run in it.
        /// </summary>
        internal AseTransaction _transaction = null;
        /// <summary>
        /// Set to true by GetBulkProperty for BULK or FASTBULK, which selects the
        /// AseBulkCopyBusinessBulk branch in each WriteToServer.
        /// </summary>
        private bool _bulk = false;

        /// <summary>
        /// Mode code from GetBulkProperty, one of the three constants below; refreshed at the start
        /// of every write.
        /// </summary>
        internal int _bulkLoad = BULK;
        
        private static int NOBULK = 0;
        private static int BULK = 1;
        private static int FASTBULK = 2;
        #endregion

        /// <summary>
        /// Raised from the row-by-row path each time the copied count reaches a multiple of
        /// NotifyAfter; setting Abort in the handler stops the copy.
        /// </summary>
        public event AseRowsCopiedEventHandler AseRowsCopied;

        /// <summary>
        /// Searched in order by SQLName2AseDbType, so the first matching entry wins; float and
        /// double both give Double, and bigdatetime gives DateTime.
        /// </summary>
        private static SQLStrAseEnuMap[] Name2TypeMap = new SQLStrAseEnuMap[] {
                new SQLStrAseEnuMap("char",AseDbType.Char),
                new SQLStrAseEnuMap("varchar",AseDbType.VarChar),
                new SQLStrAseEnuMap("unichar",AseDbType.UniChar),
                new SQLStrAseEnuMap("univarchar",AseDbType.UniVarChar),
                new SQLStrAseEnuMap("nchar",AseDbType.NChar),
                new SQLStrAseEnuMap("nvarchar",AseDbType.NVarChar),
                
                new SQLStrAseEnuMap("binary",AseDbType.Binary),
                new SQLStrAseEnuMap("bit",AseDbType.Bit),
                
                new SQLStrAseEnuMap("money",AseDbType.Money),
                
                new SQLStrAseEnuMap("date",AseDbType.Date),
                new SQLStrAseEnuMap("datetime",AseDbType.DateTime),
                
                new SQLStrAseEnuMap("decimal",AseDbType.Decimal),
                new SQLStrAseEnuMap("double",AseDbType.Double),
                new SQLStrAseEnuMap("float",AseDbType.Double),
                new SQLStrAseEnuMap("smallint",AseDbType.SmallInt),
                new SQLStrAseEnuMap("int",AseDbType.Integer),
                new SQLStrAseEnuMap("binary",AseDbType.Binary),
                new SQLStrAseEnuMap("tinyint",AseDbType.TinyInt),
                new SQLStrAseEnuMap("time",AseDbType.Time),
                new SQLStrAseEnuMap("unsigned smallint",AseDbType.UnsignedSmallInt),
                new SQLStrAseEnuMap("unsigned int",AseDbType.UnsignedInt),
                new SQLStrAseEnuMap("bigint",AseDbType.BigInt),
                new SQLStrAseEnuMap("unsigned bigint",AseDbType.UnsignedBigInt),
                new SQLStrAseEnuMap("numeric",AseDbType.Numeric),
                
                new SQLStrAseEnuMap("image",AseDbType.Image),
                new SQLStrAseEnuMap("real",AseDbType.Real),
                
                new SQLStrAseEnuMap("smallmoney",AseDbType.SmallMoney),
                new SQLStrAseEnuMap("smalldatetime",AseDbType.SmallDateTime),
                new SQLStrAseEnuMap("bigdatetime",AseDbType.DateTime),
                new SQLStrAseEnuMap("text",AseDbType.Text),
                new SQLStrAseEnuMap("unitext",AseDbType.Unitext),
                new SQLStrAseEnuMap("timestamp",AseDbType.TimeStamp),
                new SQLStrAseEnuMap("varbinary",AseDbType.VarBinary),
        };

        /// <summary>
        /// transform user's sql type string into ase DB type object.
        /// </summary>
        private static AseDbType SQLName2AseDbType(string sqlName)
        {
            if(sqlName == null)
                throw new ArgumentNullException();

            char[] delimiters = new char[] { ' ' };
            // Matching uses the lower-cased whole type name or its first space-separated word. A name
            // with no entry in the table throws ArgumentOutOfRangeException.
            string[] ss = sqlName.ToLower().Split(delimiters);

            foreach (SQLStrAseEnuMap map in Name2TypeMap)
            {
                // For "unsigned smallint" the first word "unsigned" matches no entry, so the whole
                // name selects UnsignedSmallInt; for "int identity" the first word alone selects
                // Integer.
                if (map.sqlString.Equals(ss[0]) || map.sqlString.Equals(sqlName.ToLower()))
                {
                    return map.aseDbType;
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Returns true when two or more of the three EnableBulkLoad flags are set, e.g.
        /// EnableBulkLoad_0 together with EnableBulkLoad_2; a single flag or none gives false.
        /// </summary>
        private static bool ContainsMultipleBulkLoads(AseBulkCopyOptions options)
        {
            bool l1 = ((options & AseBulkCopyOptions.EnableBulkLoad_0) != 0);
            bool l2 = ((options & AseBulkCopyOptions.EnableBulkLoad_1) != 0);
            bool l3 = ((options & AseBulkCopyOptions.EnableBulkLoad_2) != 0);
            if (l1 && (l2 || l3))
                return true;
            if (l2 && (l1 || l3))
                return true;
            if (l3 && (l1 || l2))
                return true;

            return false;
        }

        public int BatchSize
        {
            get
            {
                return _batchSize;
            }
            set
            {
                _batchSize = value;
            }
        }

        public AseBulkCopyColumnMappingCollection ColumnMappings
        {
            get
            {
                return _columnsMap;
            }
        }

        public String DestinationTableName
        {
            get
            {
                return _tableName;
            }
            // The one- and two-part forms read _conn.Database, so a connection must already be
            // assigned before this setter runs.
            set
            {
                //if table name changed, then invalidate cached schema
                if (_tableName != null && _tableName.CompareTo(value) != 0)
                    _schema = null;

                string newTable = value;

                //...db.tableOwner.tableName...or tableOwner.tableName or tableName
                char[] delimiter = new char[] {'.'};
                // Examples: "t" gives table t in the current database; "dbo.t" adds owner dbo;
                // "db..t" gives database db, a null owner and table t. A name with four or more
                // parts changes none of the three fields.
                string[] split=newTable.Split(delimiter);
                if(split.Length == 1)//only table name
                {
                    _tableName = split[0];
                    _tableOwner = null;
                    _tableQualifier = _conn.Database;
                }
                else if(split.Length == 2)//only table name and table owner
                {
                    _tableOwner = split[0];
                    _tableName = split[1];
                    _tableQualifier = _conn.Database;
                }
                else if (split.Length == 3)//db,table owner and table name are all available
                {
                    _tableQualifier = split[0];
                    if (split[1] == "")
                    {
                        split[1] = null;
                    }
                    _tableOwner = split[1];
                    _tableName = split[2];
                }
            }
        }

        public int NotifyAfter
        {
            get
            {
                return _notifyAfter;
            }
            set
            {
                _notifyAfter = value;
            }
        }

        public int BulkCopyTimeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// The caller keeps ownership of this connection; Close does not close it.
        /// </summary>
        public AseBulkCopy(AseConnection connection)
        {
            _conn = connection;
        }

        public AseBulkCopy(string connString)
        {
            // Opens a new connection that this object owns and closes again in Close.
            createConnection(connString);
        }

        public AseBulkCopy(string connString, AseBulkCopyOptions copyOptions)
        {
            // Conflicting bulk-load flags are rejected before any connection is opened.
            if (ContainsMultipleBulkLoads(copyOptions))
            {
                throw new AseException(DriverMsgNumber.ERR_MULTIPLE_BULK_LOAD_OPTIONS,(AseConnection)null);
            }
            createConnection(connString);
            _options = copyOptions;
        }

        public AseBulkCopy(AseConnection connection, AseBulkCopyOptions copyOptions, AseTransaction externalTransaction)
        {
            if (ContainsMultipleBulkLoads(copyOptions))
            {
                throw new AseException(DriverMsgNumber.ERR_MULTIPLE_BULK_LOAD_OPTIONS,connection);
            }
            // An internal transaction cannot be combined with an external one; when the connection
            // is also null, the conflict is reported as ArgumentNullException instead.
            if (((copyOptions & AseBulkCopyOptions.UseInternalTransaction) != 0) && externalTransaction != null)
            {
                if (connection == null)
                {
                    throw new ArgumentNullException();
                }
                throw new AseException(DriverMsgNumber.ERR_BAD_ARGUMENT,connection);
            }
            _conn = connection;
            _options = copyOptions;
            _transaction = externalTransaction;
        }

        ~AseBulkCopy()
        {
            // Finalization takes the same Close path as Dispose.
            Dispose();
        }

        /// <summary>
        /// Safe to call repeatedly: the command and the owned connection are released only once,
        /// and the closed flag makes later writes, and checks after AseRowsCopied handlers, throw
        /// InvalidOperationException.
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
        /// bulk copy data represented by DataRows into server
        /// </summary>
        public void WriteToServer(DataRow[] rows)
        {
            // Both checks run before anything else; a null or empty array then does nothing at
            // all.
            checkvalidcharset();
            checkstatus();
            bool isAbort = false;
            // remainingTimeout starts at the full budget and is recomputed from startTime after
            // each row, so the budget covers the whole call.
            int remainingTimeout = _timeout;
            int numOfRowsInserted = 0;
            System.DateTime startTime = System.DateTime.Now;

            if (rows != null && rows.Length > 0)
            {
                _bulkLoad = GetBulkProperty();
                // The column layout of rows[0].Table builds the INSERT for every row, since each
                // row's values are bound to its parameters by position.
                PrepareMetaInfo(rows[0].Table);

                _numOfRowCopied = 0;

                // The bulk branch returns straight after AseBulkCopyBusinessBulk runs, so none of
                // the transaction or identity steps below apply to it.
                if (_bulk) //BULK INSERT
                {
                    AseBulkCopyBusinessBulk hostBulk = new AseBulkCopyBusinessBulk(rows, this,_batchSize);
                    hostBulk.RunInsertsRows();
                    return;
                }
                else
                {
                    try
                    {
                        for (int i = 0; i < rows.Length; ++i)
                        {
                            // InsertRow returns true when an AseRowsCopied handler aborts; the
                            // loop stops, and the abort flag keeps finanlizeTran from committing.
                            if (InsertRow(rows[i], remainingTimeout))
                            {
                                isAbort = true;
                                break;
                            }

                            remainingTimeout  = ReCalculateTimeout(startTime);
                            numOfRowsInserted++;
                        } //for
                        //set transaction status
                        finanlizeTran(isAbort);
                    }
                    finally
                    {
                        // Turns off the identity_insert that GenerateInsertCmd switched on, even
                        // when an insert threw.
                        if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
                        {
                            SetIdentity(false);
                        }
                    }
                }//else
            }//if
        }

        /// <summary>
        /// bulk copy all rows in table into server
        /// </summary>
        public void WriteToServer(DataTable table)
        {
            checkvalidcharset();
            checkstatus();
            bool isAbort = false;
            int remainingTimeout = _timeout;
            System.DateTime startTime = System.DateTime.Now;

            DataRowCollection rows = table.Rows;
            IEnumerator enmerator = rows.GetEnumerator();

            // Unlike the array overload, an empty table still reaches PrepareMetaInfo, so the
            // schema is fetched and the INSERT built, with identity_insert switched on and off
            // again under KeepIdentity.
            int numOfRowsInserted = _numOfRowCopied = 0;

            _bulkLoad = GetBulkProperty();
            PrepareMetaInfo(table);

            if (_bulk) //BULK INSERT
            {
                // This overload passes Unchanged as the row state to the bulk path.
                DataRowState rowState = DataRowState.Unchanged;
                AseBulkCopyBusinessBulk hostBulk = new AseBulkCopyBusinessBulk(table, rowState, this,_batchSize);
                hostBulk.RunInsertsRowsCollection();
                return;
            }
            else
            {
                // Here finanlizeTran runs after the finally block, and only when at least one row
                // was counted.
                try
                {
                    while (enmerator.MoveNext())
                    {
                        if (InsertRow((DataRow)(enmerator.Current), remainingTimeout))
                        {
                            isAbort = true;
                            break;
                        }

                        remainingTimeout = ReCalculateTimeout(startTime);
                        numOfRowsInserted++;
                    } //while
                }
                finally
                {
                    if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
                    {
                        SetIdentity(false);
                    }
                }
            }
            //set transaction status
            if(numOfRowsInserted > 0)
                finanlizeTran(isAbort);
        }

        /// <summary>
        /// bulk copy all rows from a IDataReader into server
        /// </summary>
        public void WriteToServer(IDataReader reader)
        {
            checkvalidcharset();
            checkstatus();
            bool isAbort = false;
            int remainingTimeout = _timeout;
            System.DateTime startTime = System.DateTime.Now;

            // The schema is fetched before the bulk mode is read, and the INSERT is built inside
            // the try from the reader's schema table instead of from a DataTable.
            GetSchema();
            _bulkLoad = GetBulkProperty();

            if (_bulk) //BULK INSERT
            {
                AseBulkCopyBusinessBulk hostBulk = new AseBulkCopyBusinessBulk(reader, this,_batchSize);
                hostBulk.RunInsertsRowsReader();
                return;
            }
            else
            {
                try
                {
                    DataTable readerSchema = reader.GetSchemaTable();
                    GenerateInsertCmdByReaderMetaInfo(readerSchema); //reader schema

                    int numOfColCopied = readerSchema.Rows.Count;
                    // One value buffer, sized by the reader's column count, is refilled by
                    // GetValues for every row and bound by position to the INSERT parameters.
                    object[] vals = new object[numOfColCopied];

                    int numOfRowsInserted = _numOfRowCopied = 0;
                    while (reader.Read())
                    {
                        //read all cols in current row
                        reader.GetValues(vals);
                        if (InsertRow(vals, remainingTimeout))
                        {
                            isAbort = true;
                            break;
                        }
                        remainingTimeout = ReCalculateTimeout(startTime);
                        numOfRowsInserted++;
                    }
                    //set transaction status
                    if (numOfRowsInserted > 0)
                        finanlizeTran(isAbort);
                }
                finally
                {
                    if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
                    {
                        SetIdentity(false);
                    }
                }
            }
        }

        /// <summary>
        /// set identity_insert in sql
        /// </summary>
        private void SetIdentity(bool IdentityInsert)
        {
            // Builds db.owner.table from the first cached schema row, so _schema must be loaded
            // and non-empty; the statement runs in the current transaction with the full _timeout.
            string tmp = IdentityInsert ? "ON" : "OFF";
            string dbownwer = _schema.Rows[0]["TABLE_SCHEMA"] as string;
            string dbname = _schema.Rows[0]["TABLE_CATALOG"] as string;
            string tablename = _schema.Rows[0]["TABLE_NAME"] as string;

            string sqlstring = "set identity_insert " + dbname + "." + dbownwer + "." + tablename + " " + tmp;
            using (AseCommand cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sqlstring;
                cmd.CommandTimeout = _timeout;
                cmd.Transaction = _transaction;
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }


        private int GetBulkProperty()
        {
            // Explicit flags win in the order _0, _1, _2, so EnableBulkLoad_0 forces NOBULK even
            // if the connection string asks for bulk. Only when no flag is set is the connection
            // string's EnableBulkLoad value read: "1" gives BULK, "2" gives FASTBULK and anything
            // else, or no value, NOBULK.
            int t_bulkLoad = NOBULK;
            if ((_options & AseBulkCopyOptions.EnableBulkLoad_0) != 0)
            {
                t_bulkLoad = NOBULK;
            }
            else if ((_options & AseBulkCopyOptions.EnableBulkLoad_1) != 0)
            {
                t_bulkLoad = BULK;
            }
            else if ((_options & AseBulkCopyOptions.EnableBulkLoad_2) != 0)
            {
                t_bulkLoad = FASTBULK;
            }
            else
            {
                //get the information from connection properity for other ado.net applications(DTS,SSIS or BCP) usage..
                ConnectionProperties connpro = new ConnectionProperties();
                connpro.FullString = _conn.ConnectionString;
                string bulk = connpro.GetValue(ConnectionProperties._EnableBulkLoad);
                if (bulk != null && bulk.CompareTo("1") == 0)
                {
                    t_bulkLoad = BULK;
                }
                else if (bulk != null && bulk.CompareTo("2") == 0)
                {
                    t_bulkLoad = FASTBULK;
                }
            }

            // Either bulk mode routes the write to AseBulkCopyBusinessBulk through _bulk.
            if (t_bulkLoad == BULK || t_bulkLoad == FASTBULK)
            { 
                _bulk = true;
            }
            return t_bulkLoad;
        }

        public void WriteToServer(DataTable table, DataRowState rowState)
        {
            checkvalidcharset();
            checkstatus();
            bool isAbort = false;
            int remainingTimeout = _timeout;
            System.DateTime startTime = System.DateTime.Now;

            DataRowCollection rows = table.Rows;
            IEnumerator enmerator = rows.GetEnumerator();

            int numOfRowsInserted = _numOfRowCopied = 0;

            _bulkLoad = GetBulkProperty();
            PrepareMetaInfo(table);

            if (_bulk) //BULK INSERT
            {
                AseBulkCopyBusinessBulk hostBulk = new AseBulkCopyBusinessBulk(table, rowState, this, _batchSize);
                hostBulk.RunInsertsRowsCollectionAndRowState();
                return;
            }
            else
            {
                try
                {
                    while (enmerator.MoveNext())
                    {
                        // On the row-by-row path only rows whose RowState equals rowState are
                        // inserted and counted; all others are passed over.
                        if (((DataRow)(enmerator.Current)).RowState == rowState)
                        {
                            //insert into table(cols...) values(?,?,?...) where RowState = X
                            //this means we only care about the row that has specified RowState--X
                            if (InsertRow((DataRow)(enmerator.Current), remainingTimeout))
                            {
                                isAbort = true;
                                break;
                            }
                            remainingTimeout = ReCalculateTimeout(startTime);
                            numOfRowsInserted++;
                        } //if
                    } //while
                }
                finally
                {
                    if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
                    {
                        SetIdentity(false);
                    }
                }
            }
            //set transaction status
            if (numOfRowsInserted > 0)
                finanlizeTran(isAbort);
        }

        /// <summary>
        /// Raises AseRowsCopied once numOfRowCopied has reached NotifyAfter (a threshold test,
        /// unlike the multiple test in InsertRow). Returns true only when the handler set Abort and
        /// a transaction existed to roll back; checkstatus then throws if the handler closed this
        /// object.
        /// </summary>
        internal bool CheckRollback(int numOfRowCopied)
        {
            bool isAbort = false;
            if (_notifyAfter != 0 && numOfRowCopied >= _notifyAfter && AseRowsCopied != null)
            {
                AseRowsCopiedEventArgs parameter = new AseRowsCopiedEventArgs(numOfRowCopied);
                AseRowsCopied(this, parameter);

                if ((parameter.Abort) && (_transaction != null))
                {
                     _transaction.Rollback();
                    isAbort = true;
                }
                checkstatus();
            }
            return isAbort;
        }

        /// <summary>
        /// Deleted rows are skipped and reported as not aborted, since a deleted DataRow's
        /// ItemArray cannot be read.
        /// </summary>
        private bool InsertRow(DataRow curRow, int remainingTimeout)
        {
            if (curRow.RowState == DataRowState.Deleted)
            {
                return false;
            }
            object[] rowValues = curRow.ItemArray;

            return InsertRow(rowValues, remainingTimeout);
        }

        /// <summary>
        /// Values are bound by position: rowValues[i] goes to the i-th INSERT parameter, whose
        /// order follows the source columns used to build the command.
        /// </summary>
        private bool InsertRow(object[] rowValues, int remainingTimeout)
        {
            //start internal transaction for each batchSize rows...
            bool isAbort = false;

            // The check uses the count before this row, so with BatchSize 100 a new internal
            // transaction begins before rows 0, 100, 200 and so on.
            startInternalTran(_numOfRowCopied);

            // A budget that has run down to exactly 0 seconds stops the copy here; a negative one
            // has already thrown in ReCalculateTimeout.
            if (_timeout != 0 && remainingTimeout == 0)
            {
                throw new AseException(DriverMsgNumber.ERR_COMMAND_TIMEOUT, _conn);
            }

            //set parametrs for each row...
            for (int i = 0; i < rowValues.Length ; ++i)
            {
                _insertCmd.Parameters[i].Value = rowValues[i];
            }

            //set timeout...
            _insertCmd.CommandTimeout = remainingTimeout;
            _insertCmd.Transaction = _transaction;
            try
            {
                _insertCmd.ExecuteNonQuery(); //do insertion...
            }
            catch
            {
                // A failed insert rolls back and drops only an internal transaction; an external
                // one is left to the caller, and the error is rethrown either way.
                if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0 && _transaction != null)
                {
                    _transaction.Rollback();
                    _transaction = null;
                }
                throw;
            }
            // Counted only after a successful insert, so batch commits and notifications follow
            // rows actually written.
            _numOfRowCopied++;
            // The handler runs on exact multiples of NotifyAfter, e.g. NotifyAfter 50 fires at 50,
            // 100 and 150. Abort stops the copy and rolls back an open transaction. checkstatus runs
            // afterwards so that a handler which closed this object stops the copy.
            if (_notifyAfter != 0 && _numOfRowCopied % _notifyAfter == 0 && AseRowsCopied != null)
            {
                AseRowsCopiedEventArgs parameter = new AseRowsCopiedEventArgs(_numOfRowCopied);
                AseRowsCopied(this, parameter);
                if (parameter.Abort)
                {
                    if (_transaction != null)
                        _transaction.Rollback();
                    isAbort = true;
                }
                checkstatus();
            }
            //end of internal transaction for each batchSize rows...
            if (!isAbort)
            {
                // Skipped after an abort, because the transaction, if any, has already been rolled
                // back.
                endInternalTran(_numOfRowCopied);
            }

            return isAbort;
        }

        /// <summary>
        /// Elapsed time is rounded to the nearest second: with a 30-second budget and 12.6 s
        /// elapsed, (12600 + 500) / 1000 = 13.1 truncates to 13, leaving 17. With _timeout 0 it
        /// returns 0, which InsertRow then sets as the command timeout.
        /// </summary>
        private int ReCalculateTimeout(System.DateTime startTime)
        {
            int remainingTimeout = 0;
            if (_timeout != 0 )
            {
                System.TimeSpan span = System.DateTime.Now.Subtract(startTime);
                remainingTimeout = _timeout - (int)(((span.TotalMilliseconds + 500) / 1000));
                if (remainingTimeout < 0)
                {
                    throw new AseException(DriverMsgNumber.ERR_COMMAND_TIMEOUT, _conn);
                }
            }
            return remainingTimeout;
        }

        /// <summary>
        /// Omits the database when it is the current one, giving "owner.table" or just "table" with
        /// no owner. For another database with a null owner the result is "db..table", since
        /// concatenating null adds nothing.
        /// </summary>
        private string QualifiedTableName()
        {
            if (_tableQualifier == null || _tableQualifier == _conn.Database)
            {
                return _tableOwner == null ? _tableName : _tableOwner + "." + _tableName;
            }
            return _tableQualifier + "." + _tableOwner + "." + _tableName;
        }

        /// <summary>
        /// Closes only a connection this object opened, and clears the flag so a second call does
        /// nothing.
        /// </summary>
        private void CloseConnection()
        {
            if (_isNeedClose)
            {
                _isNeedClose = false;
                _conn.Close();
            }
        }

        /// <summary>
        /// generate insert command
        /// </summary>
        private void GenerateInsertCmd(DataTable rowFmt)
        {
            // Needs _schema loaded by GetSchema. Each source column resolves to a destination
            // schema row and adds one column name and one typed parameter, e.g. source columns id
            // and name give "insert into t (id,name) values (@id,@name)".
            if (_tableName == null)
            {
                //throw exception
                throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, _conn);
            }

            //1.get sql
            string sql = "insert into " + QualifiedTableName() + " (";

            // A command left from an earlier write is disposed before being replaced.
            if (_insertCmd != null)
            {
                _insertCmd.Dispose();
            }
            _insertCmd = new AseCommand();
            _insertCmd.Connection = _conn;

            string sqlAfter = " values (";
            int j = 0;
            foreach (DataColumn col in rowFmt.Columns)
            {
                string clientColName = col.ColumnName; //from client side...
                int clientColInx = col.Ordinal;//from client side...
                DataRow curCol = GetDestinationSchemaRow(clientColName, clientColInx);
                //for sql string generation...
                string dbColName = (string)curCol["COLUMN_NAME"]; 

                string paraName = "@" + dbColName;
                if (j++ != 0)
                {
                    sql = sql + ",";
                    sqlAfter = sqlAfter + ",";
                }
                sql = sql + dbColName;
                sqlAfter = sqlAfter + paraName;

                //2.get db types for each param
                //transform user's sql type string into Ase DB type object.
                AseDbType t= SQLName2AseDbType((string)curCol["DATA_TYPE"]);
                // The parameter type comes from the destination column's DATA_TYPE, so a type name
                // missing from Name2TypeMap throws ArgumentOutOfRangeException here.
                AseParameter aseParam = new AseParameter(paraName, t);
                
                _insertCmd.Parameters.Add(aseParam);                
            }

            sql = sql + ")" + sqlAfter + ")";
            _insertCmd.CommandText = sql;            

            // identity_insert is switched on after the command is built; each row-by-row write's
            // finally block turns it off again.
            if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
            {
                SetIdentity(true);
            }
        }

        /// <summary>
        /// generate insert command
        /// </summary>
        private void GenerateInsertCmdByReaderMetaInfo(DataTable rowFmt)
        {
            // Same construction as GenerateInsertCmd, but each source column is a row of the
            // reader's schema table, read through its ColumnName and ColumnOrdinal fields.
            if (_tableName == null)
            {
                //throw exception
                throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR, _conn);
            }

            //1.get sql
            string sql = "insert into " + QualifiedTableName() + " (";

            if (_insertCmd != null)
            {
                _insertCmd.Dispose();
            }
            _insertCmd = new AseCommand();
            _insertCmd.Connection = _conn;

            string sqlAfter = " values (";
            int j = 0;
            foreach (DataRow col in rowFmt.Rows)
            {
                string clientColName = (string)col["ColumnName"]; //from client side...
                int clientColInx = (int)col["ColumnOrdinal"];//from client side...
                DataRow curCol = GetDestinationSchemaRow(clientColName, clientColInx);
                //for sql string generation...
                string dbColName = (string)curCol["COLUMN_NAME"];

                string paraName = "@" + dbColName;
                if (j++ != 0)
                {
                    sql = sql + ",";
                    sqlAfter = sqlAfter + ",";
                }
                sql = sql + dbColName;
                sqlAfter = sqlAfter + paraName;

                //2.get db types for each param
                //transform user's sql type string into Ase DB type object.
                AseDbType t = SQLName2AseDbType((string)curCol["DATA_TYPE"]);
                AseParameter aseParam = new AseParameter(paraName, t);

                _insertCmd.Parameters.Add(aseParam);
            }

            sql = sql + ")" + sqlAfter + ")";
            _insertCmd.CommandText = sql;

            //do identity insertion for reader copy
            if ((_options & AseBulkCopyOptions.KeepIdentity) == AseBulkCopyOptions.KeepIdentity)
            {
                SetIdentity(true);
            }
        }

        private DataRow GetDestinationSchemaRow(string clientColName, int clientColInx)
        {
            // The lookup key is a new mapping holding the source name and ordinal; how IndexOf
            // matches it depends on AseBulkCopyColumnMapping's equality.
            AseBulkCopyColumnMapping matchMap = new AseBulkCopyColumnMapping();
            matchMap.SourceColumn = clientColName;
            matchMap.SourceOrdinal = clientColInx;
            int index = _columnsMap.IndexOf(matchMap);

            AseBulkCopyColumnMapping map = null;
            if (index != -1)
            { //mapping exists...use it
                map = _columnsMap[index];
            }
            else
            { //mapping doesnt exost...use DB name as client...
                // With no mapping, the source name and ordinal become the destination name and
                // ordinal.
                map = matchMap;
                map.DestinationColumn = clientColName;
                map.DestinationOrdinal = clientColInx;
            }

            // A mapping with only a destination ordinal is resolved against ORDINAL_POSITION; an
            // ordinal of -1, or one that matches no position, throws ArgumentException.
            if (map.DestinationColumn == null)
            { //use destinational ordinal to match db name from schema
                if (map.DestinationOrdinal == -1)
                { //no destinational ordinal? throw exceptrion...
                    throw new ArgumentException();
                }
                foreach (DataRow col in _schema.Rows)
                {
                    if ((int)col["ORDINAL_POSITION"] == map.DestinationOrdinal)
                    {
                        map.DestinationColumn = (string)col["COLUMN_NAME"];
                        return col;
                    }
                }//foreach
                if (map.DestinationColumn == null)
                {
                    throw new ArgumentException();
                }
            }
            else
            { //use destinational name to match db name from schema
                // Name matching uses CompareTo, which is case-sensitive. The matched column's
                // ordinal is written back into the mapping, so a mapping found in the collection
                // is updated in place.
                foreach (DataRow col in _schema.Rows)
                {
                    if (((string)col["COLUMN_NAME"]).CompareTo(map.DestinationColumn) == 0)
                    {
                        map.DestinationOrdinal = (int)col["ORDINAL_POSITION"];
                        return col;
                    }
                }//foreach
                //have a destinational column defined and is wrong..
                throw new ArgumentException("Unable to map columns. Check to ensure correct number of column mappings and that all columns exist.");
            }
            return null;
        }

        private void GetSchema()
        {
            // Fetched once and reused until DestinationTableName is set to a different name.
            if (_schema == null)
            {
                string database = null;
                string type = "columns";
                // Restrictions are passed in the order table, owner, database.
                string[] restriction = new string[] { _tableName, _tableOwner, _tableQualifier };
                // The schema query runs in the destination database: the connection switches to it
                // and afterwards back to the database it was on.
                if (_tableQualifier != null && _tableQualifier != _conn.Database)
                {
                    database = _conn.Database;
                    _conn.ChangeDatabase(_tableQualifier); //change database
                }
                _schema = _conn.GetSchema(type, restriction);
                if (_tableQualifier != null && database != null)
                {
                    _conn.ChangeDatabase(database); //back to original database..
                }
            } //if
        }

        /// <summary>
        /// The INSERT is built only for the row-by-row path, so GetBulkProperty must have set _bulk
        /// before this runs.
        /// </summary>
        private void PrepareMetaInfo(DataTable clientTableFmt)
        {
            GetSchema();
            if (!_bulk)
            {
                GenerateInsertCmd(clientTableFmt); //prepare insert command.
            }
        }

        /// <summary>
        /// Throws once Close has run; also called after AseRowsCopied handlers, so a handler that
        /// closes this object stops the copy.
        /// </summary>
        private void checkstatus()
        {
            if (_isClosed)
            {
                throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Asks the native layer whether the connection's charset allows bulk insert; 0 means it
        /// does not, and the write stops before any other work.
        /// </summary>
        private void checkvalidcharset()
        {
 	        int isvalid;
            Unmanaged.IsCompatibleCharsetForBulkInsert(_conn.ConnectionHandle, out isvalid);

            if (isvalid == 0)
            {
                throw new AseException(DriverMsgNumber.ERR_SQLBULK_USE_SERVER_CHARSET, _conn);
            }
        }

        /// <summary>
        /// Rejects null and empty strings, releases any connection this object opened earlier, then
        /// opens the new one and takes ownership of it.
        /// </summary>
        private void createConnection(string connString)
        {
            if (connString == null)
            {
                throw new ArgumentNullException();
            }
            if(connString.Length == 0){
                throw new ArgumentException();
            }

            CloseConnection();
            _conn = new AseConnection(connString);
            _conn.Open();
            _isNeedClose = true;
        }

        private void startInternalTran(int numOfRows)
        {
            //start internal transaction for each batchSize rows...
            if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0)
            {
                // With BatchSize 0 a transaction begins only before the first row and spans the
                // whole write; otherwise one begins at each multiple of BatchSize.
                if ((numOfRows == 0 && _batchSize == 0) || (_batchSize != 0 && numOfRows % _batchSize == 0))
                {
                    _transaction = _conn.BeginTransaction();
                }
            }
        }

        private void endInternalTran(int numOfRows)
        {
            //end of internal transaction for each batchSize rows...
            if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0)
            {
                // Commits after every full batch, e.g. BatchSize 100 commits after rows 100 and
                // 200; with BatchSize 0 nothing is committed here.
                if (_batchSize != 0 && numOfRows % _batchSize == 0)
                {
                    _transaction.Commit();
                    _transaction = null;
                }
            }
        }

        /// <summary>
        /// Commits whatever internal transaction is still open, such as the last 50 of 250 rows
        /// with BatchSize 100. An abort leaves it uncommitted, and without UseInternalTransaction
        /// nothing happens, so an external transaction is left to the caller.
        /// </summary>
        private void finanlizeTran(bool isAbort)
        {
            //set transaction status
            if ((_options & AseBulkCopyOptions.UseInternalTransaction) != 0)
            {
                if (_transaction != null && (!isAbort))
                {
                    _transaction.Commit();
                    _transaction = null;
                }
            }
        }
    }
}
