/*
 * Provides a DbCommand for the ADO.NET base classes by passing command text, timeout, type,
 * parameters, transaction, preparation and execution on to an inner
 * Sybase.Data.AseClient1.AseCommand, which each constructor creates with a reference back to this
 * object. The connection and a connection counter are written through to the inner command and
 * also kept in local fields, while the design-time flag lives only here. Every execute method
 * except ExecuteXmlReader first calls CheckStartOpt, which refuses to start while the single
 * shared asynchronous result is incomplete. The Begin methods run an inner method through a
 * delegate, and the End methods collect its result and clear that state. ParseCommandText sets
 * database types for parameters with null values by finding the target table in the command text
 * and reading its column schema, switching the connection's database for the lookup when needed.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
namespace Sybase.Data.AseClient
{
    public sealed class AseCommand : DbCommand, ICloneable
    {
        bool _designTimeVisible;
        /// <summary>
        /// Created by every constructor; each forwarding member uses it without a null check.
        /// </summary>
        internal Sybase.Data.AseClient1.AseCommand oldCommand;
        //
        // wrapper added for vsql
        //
        AseParameterCollection _Parameters;
        /// <summary>
        /// Each delegate holds the method of the last Begin call of its kind until the matching End
        /// call clears it. An End call throws InvalidOperationException while its delegate is null.
        /// </summary>
        AseCommand.ExecuteNonQueryDelegate _nonQueryDelegate;
        AseCommand.ExecuteReaderDelegate _readerDelegate;
        AseCommand.ExecuteXmlReaderDelegate _xmlReaderDelegate;
        /// <summary>
        /// One result is shared by all three asynchronous kinds, so a pending non-query also blocks
        /// starting a reader. CheckStartOpt and Cancel both read it.
        /// </summary>
        IAsyncResult _asynResult = null;
        internal AseConnection _connection;
        /// <summary>
        /// Starts at -1 and is written together with the inner command's counter through
        /// _connCount.
        /// </summary>
        internal long connCount = -1;

        #region properties
        public AseCommand()
        {
            oldCommand = new Sybase.Data.AseClient1.AseCommand(this);
        }

        public AseCommand(string cmdText)
        {
            oldCommand = new Sybase.Data.AseClient1.AseCommand(this, cmdText);
        }

        public AseCommand(string cmdText, AseConnection connection)
        {
            oldCommand = new Sybase.Data.AseClient1.AseCommand(this, cmdText, connection);
            // The inner command already has the connection, but the setter is still needed to fill
            // _connection, which the Connection getter reads.
            Connection = connection;
        }

        public AseCommand(string cmdText, AseConnection connection, AseTransaction transaction)
        {
            oldCommand = new Sybase.Data.AseClient1.AseCommand(this, cmdText, connection, transaction);
            Connection = connection;
            // This writes the same inner Transaction value that the inner constructor received.
            AseTransaction = transaction;
        }

        //
        // wrapper added for vsql
        //
        internal Sybase.Data.AseClient1.AseCommandState GetCommandState()
        {
            return oldCommand.GetCommandState();
        }

        #endregion
        #region Methods

        protected override void Dispose(bool disposing)
        {
            // The inner command is disposed before the base DbCommand.
            oldCommand.Dispose(disposing);
            base.Dispose(disposing);

        }
        #endregion

        #region Internal Methods
        //
        // wrapper added for vsql
        //
        internal void Close(bool connectionClosing)
        {
            oldCommand.Close(connectionClosing);
        }

        internal void Close()
        {
            oldCommand.Close();
        }
        internal void CloseTdsCmd()
        {
            oldCommand.CloseTdsCmd();
        }

        //
        // wrapper added for vsql
        //
        internal void ProcessOutParams()
        {
            oldCommand.ProcessOutParams();
        }

        #endregion

        #region Internal Public Properties
        //
        // wrapper added for vsql
        //
        public bool NamedParameters
        {
            get { return oldCommand.NamedParameters; }
            set { oldCommand.NamedParameters = value; }
        }

        #endregion
        #region Fx2.0 Properties

        [Category("Data")]
        [Editor(typeof(CommandEditor), typeof(UITypeEditor))]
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
        //
        // wrapper added for vsql
        //
        public void ResetCommandTimeout()
        {
            oldCommand.ResetCommandTimeout();
        }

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

        [Category("Behavior")]
        public AseConnection Connection
        {
            get
            {
                return _connection;
            }
            set
            {
                // The getter reads only _connection, not oldCommand.Connection. This chained
                // assignment keeps both in step whenever this setter is used.
                _connection = oldCommand.Connection = value;
            }
        }

        protected override DbConnection DbConnection
        {
            get
            {
                return Connection;
            }

            set
            {
                // A connection of another DbConnection type makes the cast throw
                // InvalidCastException, while null passes through as null.
                Connection = (AseConnection)value;
            }
        }

        [Category("Behavior")]
        public AseTransaction AseTransaction
        {
            // AseTransaction and Transaction both read and write the same inner Transaction value.
            get
            {
                return oldCommand.Transaction;
            }
            set
            {
                oldCommand.Transaction = value;
            }
        }

        //
        // wrapper added for vsql
        //
        [Category("Behavior")]
        public AseTransaction Transaction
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

        protected override DbTransaction DbTransaction
        {
            get
            {
                return AseTransaction;
            }

            set
            {
                // A transaction of another DbTransaction type makes the cast throw
                // InvalidCastException.
                AseTransaction = (AseTransaction)value;
            }
        }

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

        [Category("Data")]
        public AseParameterCollection Parameters
        {
            get
            {
                // Each read fetches the collection from the inner command again and caches it in
                // _Parameters.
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

        #region Public Methods
        //
        // wrapper added for vsql
        //
        public override void Cancel()
        {
            // The unmanaged cancel is issued only while an asynchronous call started here is still
            // running, and its return code goes to the inner command's CheckResult. The inner
            // Cancel runs in every case, after the unmanaged call when one is made.
            if (_asynResult != null && !_asynResult.IsCompleted)
            {
                int ret = Unmanaged.CancelCommand(oldCommand.CommandHandle);
                oldCommand.CheckResult(ret);

            }
            oldCommand.Cancel();
        }
        
        public new AseParameter CreateParameter()
        {
            // Unlike CreateDbParameter, this goes through the inner command.
            return oldCommand.CreateParameter();
        }

        /*** get catalog from sql text ***/
        private string GetCatalog(string Location)
        {
            string[] strArr = null;
            string strCatalog = @" ";
            char[] splitter = { '.' };
            string tmpStr = Location;
            // With three or more dot-separated parts the first part is the catalog, so
            // "db1.dbo.t1" gives "db1". "t1" or "dbo.t1" give the connection's current database.
            strArr = tmpStr.Split(splitter);
            if (strArr != null && strArr.Length >= 3)
            {
                strCatalog = strArr[0];
            }
            else
            {
                strCatalog = _connection.Database;
            }

            return strCatalog;
        }


        /*** get dbo  from sql text ***/
        private string GetDBO(string Location)
        {
            string[] strArr = null;
            string str = "dbo";
            char[] splitter = { '.' };

            string tmpStr = Location;
            // For "db1..t1" the split gives "db1", an empty part and "t1". The empty owner is then
            // replaced, so both that case and any name with fewer than three parts give "dbo".
            strArr = tmpStr.Split(splitter);
            if (strArr != null && strArr.Length >= 3)
            {
                str = strArr[1];
            }

            if (str.CompareTo("") == 0)
            {
                str = "dbo";
            }

            return str;
        }

        /*** get table name from sql text ***/
        private string GetTableNAme(string Location)
        {
            string[] strArr = null;
            string str = @" ";

            char[] splitter = { '.' };
            string tmpStr = Location;

            // With fewer than three parts the whole Location is returned, so "dbo.t1" stays
            // "dbo.t1". For "a.b.c.d" the result is "c".
            strArr = tmpStr.Split(splitter);
            if (strArr != null && strArr.Length >= 3)
            {
                str = strArr[2];
            }
            else
            {
                str = Location;
            }


            return str;
        }


        /***get database location from sql text***/
        private string GetLocation()
        {
            // The text is split on single spaces and the word after "into" or "from" is taken as
            // the table location, or the second word when neither appears or the statement is an
            // update. For "insert tbl values(...)" and "delete from tbl" that gives "tbl". Tabs,
            // newlines and repeated spaces shift the words.
            string[] strArr = null;
            string str = @" ";
            char[] splitter = { ' ' };
            string tmpStr = CommandText;

            strArr = tmpStr.Split(splitter);


            // Text with fewer than two words returns the initial single-space string.
            if (strArr != null && strArr.Length >= 2)
            {
                str = strArr[1];
                // The loop stops before the last word, so k + 1 is always a valid index. For
                // "insert into db1.dbo.t1 values (@a)", str starts as "into", the loop matches
                // "into" at k = 1 and returns "db1.dbo.t1".
                for (int k = 0; k < strArr.Length - 1 && string.Compare(strArr[0], "update", true) != 0; k++)
                {
                    if (string.Compare(strArr[k], "into", true) == 0 || string.Compare(strArr[k], "from", true) == 0)
                    {
                        str = strArr[k + 1];
                        break;
                    }
                }
            }

            return str;
        }


        /***set current catalog ***/
        private void SetCatalog(string Catalog)
        {

            string sql = "use ";
            // Catalog is appended to the statement text as it is.
            sql += Catalog;

            // The use statement runs through a new AseCommand on the same connection, so it
            // changes the current database for all later work on that connection until switched
            // back.
            using (AseCommand cmd = new AseCommand(sql, Connection))
            {
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }

        }

        /***get defference***/
        private void GetData(ref string TableName, ref string Catalog, ref string DBO, string Location)
        {
            string[] strArr = null;
            char[] splitter = { '.' };
            string tmpStr = Location;

            // With four parts, as in "a.b.c.d", only the first three are used. A single part such
            // as "t1" keeps the connection's database and owner "dbo". For "db1..t1" the empty
            // owner becomes "dbo" below.
            strArr = tmpStr.Split(splitter);

            // The three-part form catalog.owner.table fills all three values. Two-part names such
            // as "owner.table" fill the owner and table in the connection's database.
            if (strArr != null && strArr.Length >= 3)
            {
                Catalog = strArr[0];
                DBO = strArr[1];
                TableName = strArr[2];
            }
            else if (strArr != null && strArr.Length == 2)
            {
                Catalog = this.Connection.Database;
                DBO = strArr[0];
                TableName = strArr[1];
            }
            else
            {
                Catalog = this.Connection.Database;
                TableName = Location;
                DBO = "dbo";
            }
            if (DBO.CompareTo("") == 0)
            {
                DBO = "dbo";
            }
        }



        /*** judge parameters either null value  or not ***/
        private bool IsNullParameter()
        {
            // Stops at the first parameter whose value is null or DBNull. An empty collection
            // returns false, so ParseCommandText then does nothing.
            foreach (AseParameter param in Parameters)
            {
                if (param.parameterValue == null || param.parameterValue == DBNull.Value)
                {
                    return true;
                }
            }
            return false;

        }


        //
        // wrapper added for vsql
        //
        internal void ParseCommandText()
        {
            // Only text commands with at least one parameter that has a null value are parsed.
            // Stored procedure commands and lists with every value set skip all schema lookups.
            if (CommandType == CommandType.Text && IsNullParameter())
            {
                string Location = GetLocation();
                string TableName = "";
                string DBO = "dbo";
                string Catalog = "";
                // Captured before any switch, so the finally block can compare against it and
                // restore it.
                string conntctionDB = this.Connection.Database;

                DataTable dt = null;
                // The same array is reused for every parameter, and all four slots are overwritten
                // before each GetSchema call.
                string[] restrictStr = new string[4] { null, null, null, null };

                // For "insert into db2.dbo.t1 values (@a)" on a connection in db1, Location is
                // "db2.dbo.t1", which gives Catalog "db2", DBO "dbo" and TableName "t1". Because
                // "db2" differs from "db1", "use db2" runs next.
                GetData(ref TableName, ref Catalog, ref DBO, Location);

                // When the target table sits in another database, the connection is switched with
                // "use" before GetSchema runs and switched back after the loop, even when an
                // exception is thrown between the two switches.
                if (conntctionDB.CompareTo(Catalog) != 0)
                {
                    SetCatalog(Catalog);
                }
                try
                {

                foreach (AseParameter param in Parameters)
                {
                    int i = 0;
                    int rowIndex = 0;
                    if (param.parameterValue == null || param.parameterValue == DBNull.Value)
                    {
                        // The first character of the parameter name is dropped to form the column
                        // name, so "@price" looks up "price". A column is found only when the rest
                        // of the name equals it.
                        string colName = param.ParameterName.Substring(1);
                        restrictStr[2] = Catalog;
                        restrictStr[1] = DBO;
                        restrictStr[3] = colName;
                        // The table name goes in slot 0, the owner in slot 1, the catalog in slot
                        // 2 and the column in slot 3.
                        restrictStr[0] = TableName;

                        // One schema query runs for each parameter that has a null value.
                        dt = this.Connection.GetSchema("Columns", restrictStr);

                        // Every returned row overwrites AseDbType, so with several matching rows
                        // the last one wins. With no rows the parameter keeps the type it had.
                        foreach (DataRow dr in dt.Rows)
                        {
                            rowIndex++;
                            i = 0;
                            // i tracks the position of the current column so that the DATA_TYPE
                            // cell can be read from ItemArray. That cell is cast to string before
                            // it is mapped.
                            foreach (DataColumn dc in dt.Columns)
                            {
                                if (dc.ColumnName == "DATA_TYPE")
                                {
                                    param.AseDbType = StringToAseDbTypeMap.GetAseDbTypeFromString((string)dr.ItemArray[i]);

                                }
                                i++;
                            }
                        }
                    }

                }
                }
                finally
                {
                    // This runs after success or after an exception. It repeats the comparison
                    // with the database captured before the switch and restores that database.
                    if (conntctionDB.CompareTo(Catalog) != 0)
                    {
                        SetCatalog(conntctionDB);
                    }
                }
            }
        }


        //
        // wrapper added for vsql
        //
        public override int ExecuteNonQuery()
        {
            // CheckStartOpt throws InvalidOperationException if an asynchronous call started on
            // this command has not finished.
            CheckStartOpt();
            return oldCommand.ExecuteNonQuery();
        }
        //
        // wrapper added for vsql
        //
        public AseDataReader ExecuteReader()
        {
            CheckStartOpt();
            return oldCommand.ExecuteReader();
        }
        //
        // wrapper added for vsql
        //
        public AseDataReader ExecuteReader(CommandBehavior commandBehavior)
        {
            CheckStartOpt();
            return oldCommand.ExecuteReader(commandBehavior);
        }

        //Async
        public IAsyncResult BeginExecuteNonQuery()
        {
            CheckStartOpt();
            // The inner method runs through the delegate's BeginInvoke. The returned result is
            // kept so that CheckStartOpt and Cancel can see it.
            _nonQueryDelegate = new AseCommand.ExecuteNonQueryDelegate(oldCommand.ExecuteNonQuery);
            _asynResult = _nonQueryDelegate.BeginInvoke(null, null);
            return _asynResult;
        }

        public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, object asyncState)
        {
            CheckStartOpt();
            _nonQueryDelegate = new AseCommand.ExecuteNonQueryDelegate(oldCommand.ExecuteNonQuery);
            _asynResult = _nonQueryDelegate.BeginInvoke(callback, asyncState);
            return _asynResult;
        }

        /// <summary>
        /// Takes the result of a BeginExecuteNonQuery call on this command. EndInvoke waits for the
        /// call to finish and rethrows any exception the inner call raised.
        /// </summary>
        public int EndExecuteNonQuery(IAsyncResult asyncResult)
        {
            int rowsAffected = 0;
            if (_nonQueryDelegate != null)
            {
                rowsAffected = _nonQueryDelegate.EndInvoke(asyncResult);
            }
            else
            {
                throw new InvalidOperationException();
            }
            // Clearing both fields lets the next Begin call or synchronous execute start.
            _asynResult = null;
            _nonQueryDelegate = null;
            return rowsAffected;

        }

        public IAsyncResult BeginExecuteReader()
        {
            CheckStartOpt();
            _readerDelegate = new AseCommand.ExecuteReaderDelegate(oldCommand.ExecuteReader);
            // The overloads without a behavior argument pass CommandBehavior.Default.
            _asynResult = _readerDelegate.BeginInvoke(CommandBehavior.Default, null, null);
            return _asynResult;
        }

        public IAsyncResult BeginExecuteReader(AsyncCallback callback, object asyncState)
        {
            CheckStartOpt();
            _readerDelegate = new AseCommand.ExecuteReaderDelegate(oldCommand.ExecuteReader);
            _asynResult = _readerDelegate.BeginInvoke(CommandBehavior.Default, callback, asyncState);
            return _asynResult;
        }

        public IAsyncResult BeginExecuteReader(CommandBehavior behavior)
        {
            CheckStartOpt();
            _readerDelegate = new AseCommand.ExecuteReaderDelegate(oldCommand.ExecuteReader);
            _asynResult = _readerDelegate.BeginInvoke(behavior, null, null);
            return _asynResult;
        }

        public IAsyncResult BeginExecuteReader(CommandBehavior behavior, AsyncCallback callback, object asyncState)
        {
            CheckStartOpt();
            _readerDelegate = new AseCommand.ExecuteReaderDelegate(oldCommand.ExecuteReader);
            _asynResult = _readerDelegate.BeginInvoke(behavior, callback, asyncState);
            return _asynResult;
        }

        /// <summary>
        /// Works like EndExecuteNonQuery, but returns the reader the inner ExecuteReader produced.
        /// </summary>
        public AseDataReader EndExecuteReader(IAsyncResult asyncResult)
        {
            AseDataReader reader = null;
            if (_readerDelegate != null)
            {
                reader = _readerDelegate.EndInvoke(asyncResult);
            }
            else
            {
                throw new InvalidOperationException();
            }
            _asynResult = null;
            _readerDelegate = null;
            return reader;
        }

        public IAsyncResult BeginExecuteXmlReader()
        {
            CheckStartOpt();
            _xmlReaderDelegate = new AseCommand.ExecuteXmlReaderDelegate(oldCommand.ExecuteXmlReader);
            _asynResult = _xmlReaderDelegate.BeginInvoke(null, null);
            return _asynResult;
        }

        public IAsyncResult BeginExecuteXmlReader(AsyncCallback callback, object asyncState)
        {
            CheckStartOpt();
            _xmlReaderDelegate = new AseCommand.ExecuteXmlReaderDelegate(oldCommand.ExecuteXmlReader);
            _asynResult = _xmlReaderDelegate.BeginInvoke(callback, asyncState);
            return _asynResult;

        }

        /// <summary>
        /// Works like EndExecuteNonQuery, but returns the XmlReader the inner ExecuteXmlReader
        /// produced.
        /// </summary>
        public XmlReader EndExecuteXmlReader(IAsyncResult asyncResult)
        {
            XmlReader xReader = null;
            if (_xmlReaderDelegate != null)
            {
                xReader = _xmlReaderDelegate.EndInvoke(asyncResult);
            }
            else
            {
                throw new InvalidOperationException();
            }
            _asynResult = null;
            _xmlReaderDelegate = null;
            return xReader;
        }
        /// <summary>
        /// ExecuteXmlReader skips CheckStartOpt, so it is not blocked by a pending asynchronous
        /// call.
        /// </summary>
        public override object ExecuteScalar()
        {
            CheckStartOpt();
            return oldCommand.ExecuteScalar();
        }
        /// <summary>
        /// This executes the whole command just to read one column type name. The reader it opens
        /// is closed before returning, and Read's result is ignored.
        /// </summary>
        public string GetDataTypeName(int colindex)
        {
            AseDataReader dataReader = null;
            dataReader = this.ExecuteReader();
            try
            {
            dataReader.Read();
            // This throws AseException only when the field count is smaller than colindex, for
            // example 3 fields and colindex 4. Other values go on to the reader's own
            // GetDataTypeName.
            if (dataReader.oldReader._fieldCount < colindex)
            {
                throw new AseException(DriverMsgNumber.ERR_COLUMN_METADATA, Connection);
            }
            string TypeName = dataReader.GetDataTypeName(colindex);
            return TypeName;
            }
            finally
            {
                dataReader.Close();
            }
        }
        public XmlReader ExecuteXmlReader()
        {
            return oldCommand.ExecuteXmlReader();
        }
        public override void Prepare()
        {
            oldCommand.Prepare();
        }
        /// <summary>
        /// Setting writes both this field and the inner command's counter. Reading returns only the
        /// local value.
        /// </summary>
        internal long _connCount
        {
            get { return connCount; }
            set { connCount = oldCommand._connCount = value; }
        }
        /// <summary>
        /// Returns the inner command's handle, the same handle that Cancel passes to the unmanaged
        /// cancel.
        /// </summary>
        internal IntPtr CommandHandle
        {
            get
            {
                return oldCommand._cmdHandle;
            }
        }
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

        #region Overrides
        //
        // wrapper added for vsql
        //
        protected override DbParameter CreateDbParameter()
        {
            // The parameter is built directly, not through oldCommand.CreateParameter, so callers
            // of DbCommand.CreateParameter get a parameter the inner command did not create.
            AseParameter param = new AseParameter();
            return param;
        }

        public override bool DesignTimeVisible
        {
            get
            {
                // A plain field that stays false until set and is never passed to the inner
                // command.
                return _designTimeVisible;
            }
            set
            {
                _designTimeVisible = value;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // This path is checked against a pending asynchronous call and then passes to the
            // inner command.
            CheckStartOpt();
            return oldCommand.ExecuteReader(behavior);
        }

        private void CheckStartOpt()
        {
            // Only IsCompleted is checked, so a finished call whose End method has not run yet
            // does not block. A new Begin call then replaces the stored delegate.
            if (_asynResult != null && !_asynResult.IsCompleted)
            {
                throw new InvalidOperationException();
            }
        }

        //
        // wrapper added for vsql
        //
        public object Clone()
        {
            // Returns whatever the inner command's Clone returns.
            return oldCommand.Clone();
        }

        /// <summary>
        /// The signatures match the inner command's methods, so those methods can be bound to these
        /// delegates and started with BeginInvoke.
        /// </summary>
        private delegate int ExecuteNonQueryDelegate();
        private delegate AseDataReader ExecuteReaderDelegate(CommandBehavior cmdBhr);
        private delegate XmlReader ExecuteXmlReaderDelegate();
        #endregion
    }

    /*** Command Editor for command textbox ***/
    internal class CommandEditor : UITypeEditor
    {
        internal CommandEditor()
        {
        }

        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            // A modal style makes the property grid offer a button that opens the dialog in
            // EditValue.
            return UITypeEditorEditStyle.Modal;


        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {


            // The value is cast to string, so a value of another type throws InvalidCastException.
            // ShowDialog's result is not checked, so the form's text is returned however the
            // dialog was closed.
            using (CommandForm form = new CommandForm())
            {
            form.CommandText = (string)value;
            form.ShowDialog();
            string retStr = form.CommandText;
            return retStr;
            }
        }
    }
}
