#pragma warning disable

using System;
using System.Data;
using System.Text;
using System.ComponentModel;
using System.Data.Common;

namespace Sybase.Data.AseClient{
	#region AseParameter
	/// <summary>
	/// Pairs a provider type with its ADO.NET DbType for the lookup table in AseParameter.
	/// </summary>
	internal struct DataTypeMap
	{
		#region fields

		public AseDbType aseDbType;
		public DbType dbType;

		#endregion // fields

		public DataTypeMap (AseDbType aseDbType, DbType dbType)
		{
			this.aseDbType = aseDbType;
			this.dbType = dbType;
		}
	}

	/// <summary>
	/// Represents a parameter to a <see cref="AseCommand"/> and optionally
	/// its mapping to <see cref="DataColumn"/>. This class cannot be inherited.
	/// </summary>
	public sealed class AseParameter : DbParameter, IDbDataParameter, IDataParameter, ICloneable
	{
		#region Fields

		/// <summary>
		/// Upper bound, in characters, for the buffer that receives string output values.
		/// </summary>
		const int    max_page_size = 16384;
		
		/// <summary>
		/// When true, the next read of Value on an output, input-output or return-value parameter
		/// fetches the value from the command before returning it.
		/// </summary>
		internal bool	_bound=false;

		internal object parameterValue;

		AseCommand _command;
		AseDbType    aseDbType;
		private ParameterDirection direction =  System.Data.ParameterDirection.Input;
		bool   isNullable;
		private AseDbType originalType;
		string      parameterName;
		/// <summary>
		/// -1 means no position has been set.
		/// </summary>
		int parameterIndex=-1;
		byte   precision;
		byte   scale;
		int     size;
		bool   sourceColumnNullMapping;
		string   sourceColumn;
		DataRowVersion    sourceVersion = DataRowVersion.Default;
		/// <summary>
		/// Lookups scan this table from the top and stop at the first match, so order decides
		/// duplicates. DbType.Binary maps to AseDbType.Binary rather than Image, TimeStamp or
		/// VarBinary. DbType.AnsiString maps to VarChar rather than NVarChar or Text.
		/// AseDbType.DateTime reads back as DbType.DateTime, never DateTime2. DbType.Guid maps to
		/// AseDbType.Unsupported.
		/// </summary>
		static DataTypeMap[] DbType2AseDbTypeMap = new DataTypeMap[]{
					new DataTypeMap(AseDbType.Char, DbType.AnsiStringFixedLength),
					new DataTypeMap(AseDbType.VarChar, DbType.AnsiString),
					new DataTypeMap(AseDbType.UniChar, DbType.StringFixedLength),
					new DataTypeMap(AseDbType.UniVarChar, DbType.String),
					new DataTypeMap(AseDbType.NChar, DbType.AnsiStringFixedLength),
					new DataTypeMap(AseDbType.NVarChar, DbType.AnsiString),
					new DataTypeMap(AseDbType.Binary, DbType.Binary),
					new DataTypeMap(AseDbType.Bit, DbType.Boolean),
					new DataTypeMap(AseDbType.Money, DbType.Currency),
					new DataTypeMap(AseDbType.Date, DbType.Date),
					new DataTypeMap(AseDbType.DateTime, DbType.DateTime),
					new DataTypeMap(AseDbType.Decimal, DbType.Decimal),
					new DataTypeMap(AseDbType.Double, DbType.Double),
					new DataTypeMap(AseDbType.Unsupported, DbType.Guid),
					new DataTypeMap(AseDbType.SmallInt, DbType.Int16),
					new DataTypeMap(AseDbType.Integer, DbType.Int32),
					new DataTypeMap(AseDbType.Binary, DbType.Object),
					new DataTypeMap(AseDbType.TinyInt, DbType.Byte),
					new DataTypeMap(AseDbType.Time, DbType.Time),
					new DataTypeMap(AseDbType.UnsignedSmallInt, DbType.UInt16),
					new DataTypeMap(AseDbType.UnsignedInt, DbType.UInt32),
					new DataTypeMap(AseDbType.BigInt, DbType.Int64),
					new DataTypeMap(AseDbType.UnsignedBigInt, DbType.UInt64),
					new DataTypeMap(AseDbType.Numeric,System.Data.DbType.VarNumeric),
					new DataTypeMap(AseDbType.Image, DbType.Binary),
					new DataTypeMap(AseDbType.Real, DbType.Single),
					new DataTypeMap(AseDbType.SmallMoney, DbType.Currency),
					new DataTypeMap(AseDbType.SmallDateTime,System.Data.DbType. DateTime),
					new DataTypeMap(AseDbType.DateTime, DbType.DateTime2),
					new DataTypeMap(AseDbType.Text, DbType.AnsiString),
					new DataTypeMap(AseDbType.Unitext, DbType.String),
					new DataTypeMap(AseDbType.TimeStamp, DbType.Binary),
					new DataTypeMap(AseDbType.VarBinary, DbType.Binary)};

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class.
		/// </summary>
		public AseParameter()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name and data type.
		/// </summary>
		/// <param name="name">The name of the parameter to map.</param>
		/// <param name="dataType">One of the <see cref="AseDbType"/> values.</param>
		public AseParameter (string name, AseDbType dataType)
		{
			parameterName = name;
			this.aseDbType = dataType;
			// Only this constructor presets money precision and scale: Money gets 20 digits with 4
			// decimals, and SmallMoney gets 12 with 4. Other constructors leave both at zero
			// unless they are given.
			if (this.aseDbType == AseDbType.Money) {
				precision = 20;
				scale = 4;
			} else if (this.aseDbType == AseDbType.SmallMoney) {
				precision = 12;
				scale = 4;
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name and value.
		/// </summary>
		/// <param name="name">The name of the parameter to map.</param>
		/// <param name="value">An <see cref="Object"/> that is the value of the <see cref="AseParameter"/>.</param>
		public AseParameter (string name, object value) 
		{
			parameterName = name;
			this.Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, and size.
		/// </summary>
		/// <param name="name">The name of the parameter to map.</param>
		/// <param name="dataType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		public AseParameter (string name, AseDbType dataType, int size) 
		{
			parameterName = name;
			this.aseDbType = dataType;
			this.size = size;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, and size.
		/// </summary>
		/// <param name="name">The name of the parameter to map.</param>
		/// <param name="dataType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		public AseParameter (
			string name, 
			AseDbType dataType,
			int size, 
			string sourceColumn)
		{
			parameterName = name;
			this.aseDbType = dataType;
			this.size = size;
			this.sourceColumn = sourceColumn;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, size, source column name, a <see cref="ParameterDirection"/>, precision, scale, source column name, a <see cref="DataRowVersion"/> to use, and the value of the <see cref="AseParameter"/>.
		/// </summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="dbType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
		/// <param name="isNullable"><b>true</b> if the value of the parameter can be null, otherwise <b>false</b>.</param>
		/// <param name="precision">The total number of digits to the left and right of the decimal point to which <see cref="Value"/> is resolved.</param>
		/// <param name="scale">The total number of decimal places to which <see cref="Value"/> is resolved.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
		/// <param name="value">An <see cref="Object"/> that is the value of the <see cref="AseParameter"/>.</param>
		public AseParameter (
			string parameterName,
			AseDbType dbType,
			int size, 
			ParameterDirection direction,
			bool isNullable, 
			byte precision, 
			byte scale,
			string sourceColumn,
			DataRowVersion sourceVersion, 
			object value)
		{
			this.parameterName = parameterName;
			this.aseDbType = dbType;
			this.size = size;
			this.direction = direction;
			this.isNullable = isNullable;
			this.precision = precision;
			this.scale = scale;
			this.sourceColumn = sourceColumn;
			this.sourceVersion = sourceVersion;
			this.Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, size, source column name, a <see cref="ParameterDirection"/>, precision, scale, source column name, a <see cref="DataRowVersion"/> to use, and the value of the <see cref="AseParameter"/>.
		/// </summary>
		/// <param name="parameterName">The name of the parameter to map.</param>
		/// <param name="dbType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
		/// <param name="isNullable"><b>true</b> if the value of the parameter can be null, otherwise <b>false</b>.</param>
		/// <param name="precision">The total number of digits to the left and right of the decimal point to which <see cref="Value"/> is resolved.</param>
		/// <param name="scale">The total number of decimal places to which <see cref="Value"/> is resolved.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
		/// <param name="value">An <see cref="Object"/> that is the value of the <see cref="AseParameter"/>.</param>
		public AseParameter (
				string parameterName,
				AseDbType dbType,
				int size, 
				ParameterDirection direction,
				bool isNullable, 
				int precision, 
				int scale,
				string sourceColumn,
				DataRowVersion sourceVersion, 
				object value)
		{
			this.parameterName = parameterName;
			aseDbType = dbType;
			this.size = size;
			this.direction = direction;
			this.isNullable = isNullable;
			// The int arguments are narrowed to byte; in an unchecked context a precision of 300
			// becomes 44.
			this.precision = (byte)precision;
			this.scale = (byte)scale;
			this.sourceColumn = sourceColumn;
			this.sourceVersion = sourceVersion;
			this.Value = value;
		}
		
		public AseParameter(string parameterName,
				 AseDbType dbType,
				int size,
				bool isNullable, 
				int precision, 
				int scale)
		{
			this.parameterName = parameterName;
			aseDbType = dbType;
			this.size = size;
			this.isNullable = isNullable;
			this.precision = (byte)precision;
			this.scale = (byte)scale;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name and data type.
		/// </summary>
		/// <param name="parameterIndex">The parameter index of the parameter to map.</param>
		/// <param name="dataType">One of the <see cref="AseDbType"/> values.</param>
		public AseParameter (int parameterIndex, AseDbType dataType)
		{
			this.parameterIndex = parameterIndex;
			this.aseDbType = dataType;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name and value.
		/// </summary>
		/// <param name="parameterIndex">The parameter index of the parameter to map.</param>
		/// <param name="value">An <see cref="Object"/> that is the value of the <see cref="AseParameter"/>.</param>
		public AseParameter (int parameterIndex, object value) 
		{
			this.parameterIndex = parameterIndex;
			this.Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, and size.
		/// </summary>
		/// <param name="parameterIndex">The parameter index of the parameter to map.</param>
		/// <param name="dataType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		public AseParameter (int parameterIndex, AseDbType dataType, int size) 
		{
			this.parameterIndex = parameterIndex;
			this.aseDbType = dataType;
			this.size = size;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, and size.
		/// </summary>
		/// <param name="parameterIndex">The parameter index of the parameter to map.</param>
		/// <param name="dataType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		public AseParameter (
			int parameterIndex, 
			AseDbType dataType,
			int size, 
			string sourceColumn)
		{
			this.parameterIndex = parameterIndex;
			this.aseDbType = dataType;
			this.size = size;
			this.sourceColumn = sourceColumn;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, size, source column name, a <see cref="ParameterDirection"/>, precision, scale, source column name, a <see cref="DataRowVersion"/> to use, and the value of the <see cref="AseParameter"/>.
		/// </summary>
		/// <param name="parameterIndex">The parameter index of the parameter to map.</param>
		/// <param name="dbType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
		/// <param name="isNullable"><b>true</b> if the value of the parameter can be null, otherwise <b>false</b>.</param>
		/// <param name="precision">The total number of digits to the left and right of the decimal point to which <see cref="Value"/> is resolved.</param>
		/// <param name="scale">The total number of decimal places to which <see cref="Value"/> is resolved.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
		/// <param name="value">An <see cref="Object"/> that is the value of the <see cref="AseParameter"/>.</param>
		public AseParameter (
			int parameterIndex,
			AseDbType dbType,
			int size, 
			ParameterDirection direction,
			bool isNullable, 
			byte precision, 
			byte scale,
			string sourceColumn,
			DataRowVersion sourceVersion, 
			object value)
		{
			this.parameterIndex = parameterIndex;
			this.aseDbType = dbType;
			this.size = size;
			this.direction = direction;
			this.isNullable = isNullable;
			this.precision = precision;
			this.scale = scale;
			this.sourceColumn = sourceColumn;
			this.sourceVersion = sourceVersion;
			this.Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AseParameter"/> class that uses the parameter name, <see cref="AseDbType"/>, size, source column name, a <see cref="ParameterDirection"/>, precision, scale, source column name, a <see cref="DataRowVersion"/> to use, and the value of the <see cref="AseParameter"/>.
		/// </summary>
		/// <param name="parameterIndex">The parameter index of the parameter to map.</param>
		/// <param name="dbType">One of the <see cref="AseDbType"/> values.</param>
		/// <param name="size">The length of the parameter.</param>
		/// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
		/// <param name="isNullable"><b>true</b> if the value of the parameter can be null, otherwise <b>false</b>.</param>
		/// <param name="precision">The total number of digits to the left and right of the decimal point to which <see cref="Value"/> is resolved.</param>
		/// <param name="scale">The total number of decimal places to which <see cref="Value"/> is resolved.</param>
		/// <param name="sourceColumn">The name of the source column.</param>
		/// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
		/// <param name="value">An <see cref="Object"/> that is the value of the <see cref="AseParameter"/>.</param>
		public AseParameter (
				int parameterIndex,
				AseDbType dbType,
				int size, 
				ParameterDirection direction,
				bool isNullable, 
				int precision, 
				int scale,
				string sourceColumn,
				DataRowVersion sourceVersion, 
				object value)
		{
			this.parameterIndex = parameterIndex;
			this.aseDbType = dbType;
			this.size = size;
			this.direction = direction;
			this.isNullable = isNullable;
			this.precision = (byte)precision;
			this.scale = (byte)scale;
			this.sourceColumn = sourceColumn;
			this.sourceVersion = sourceVersion;
			this.Value = value;
		}

		/// <summary>
		/// Returns Unsupported for any DbType not in the table rather than throwing.
		/// </summary>
		private static AseDbType DbType2AseDbType (DbType type)
		{
			foreach (DataTypeMap m in DbType2AseDbTypeMap)
				if (m.dbType == type)
					return m.aseDbType;
			return AseDbType.Unsupported;
		}

		/// <summary>
		/// Throws for any AseDbType absent from the table, so the DbType getter throws for such a
		/// type.
		/// </summary>
		private static DbType AseDbType2DbType (AseDbType type)
		{
			foreach (DataTypeMap m in DbType2AseDbTypeMap)
				if (m.aseDbType == type)
					return m.dbType;
			throw new ArgumentOutOfRangeException ();
		}
		#endregion // Constructors

		#region Properties

		[DbProviderSpecificTypeProperty(true)]
		[Category("Data")]
		public AseDbType AseDbType {
		    get { return aseDbType; }
		    set { aseDbType = value; }
		}

		internal AseCommand Command {
		    get {
			return _command;
		    }
		    set {
			this._command=value;
		    }
		}

		#endregion // Properties
		#region Methods
		
		/// <summary>
		/// Creates a copy of the object.
		/// </summary>	
		public object Clone() 
		{			
			// The AseDbType assignment below overwrites what the DbType setter derived, so the
			// copy keeps the exact provider type. Reading Value here can trigger the output fetch
			// on the source parameter.
			AseParameter p = new AseParameter ();
            p.DbType = this.DbType;
            p.AseDbType = this.aseDbType;
            p.Command = this._command;
			p.Direction = this.Direction;
			p.IsNullable = IsNullable;
			p.ParameterName =this. ParameterName;
			p.Precision = this.Precision;
			p.Scale = this.Scale;
			p.Size = this.Size;
			p.SourceColumn = SourceColumn;
			p.SourceVersion = SourceVersion;
			p.Value = this.Value;
			return p;
		}

		#endregion // Methods
		#region DbParameter Overlider Properties

				/// <summary>
		/// Gets or sets the <see cref="DbType"/> of the parameter.
		/// </summary>
		/// <value>One of the <see cref="DbType"/> values.</value>
		public override DbType DbType {
		    // Setting DbType and reading it back can give a different value. For example,
		    // DbType.Object is stored as Binary and reads back as DbType.Binary.
		    get { return AseDbType2DbType (this.aseDbType); }
		    set { this.aseDbType = DbType2AseDbType (value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parameter is input-only, output-only, bidirectional, or a stored procedure return value parameter.
		/// </summary>
		/// <value>One of the <see cref="ParameterDirection"/> values. The default is Input.</value>
		public override ParameterDirection Direction {
			get { return direction; }
			set { direction = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parameter accepts null values. 
		/// </summary>
		public override bool IsNullable {
			get { return isNullable; }
			set { isNullable = value; }
		}

		/// <summary>
		/// Gets or sets the name of the <see cref="AseParameter"/>.
		/// </summary>
		/// <value>The name of the parameter.</value>
		public override string ParameterName {
		    get { return this.parameterName; }
			set { this.parameterName = value; }
		}
		
		/// <summary>
		/// Gets or sets the parameter index of the <see cref="AseParameter"/>.
		/// </summary>
		/// <value>The parameter index of the parameter. The default is -1.</value>
		public int ParameterIndex {
		    get { return parameterIndex; }
			set { parameterIndex = value; }
		}

		/// <summary>
		/// Gets or sets the maximum number of digits used to represent the <see cref="Value"/> 
		/// </summary>
		public byte Precision {
			get { return precision; }
			set { precision = value; }
		}

		/// <summary>
		/// Sets the DbType back to the DbType originally used to derive the AseDbType.
		/// </summary>
		public override void ResetDbType ()
		{
			this.aseDbType = originalType;
			this.DbType = AseDbType2DbType (this.aseDbType);
		}

		/// <summary>
		/// Gets or sets the number of decimal places to which <see cref="Value"/> is resolved.
		/// </summary>
		public byte Scale {
			get { return scale; }
			set { scale = value; }
		}

		/// <summary>
		/// Returns a string version of the object.
		/// </summary>
		public override string ToString () 
		{
			return this.ParameterName;
		}

		/// <summary>
		/// Gets or sets the maximum size, in bytes, of the data within the column.
		/// </summary>
		/// <value>The maximum size, in bytes, of the data within the column.</value>
		public override int Size {
			get { return size; }
			set { size = value; }
		}

		/// <summary>
		/// Gets or sets the name of the source column mapped to the <see cref="DataSet"/> and used for loading or returning the <see cref="Value"/>.
		/// </summary>
		/// <value>The name of the source column mapped to the <see cref="DataSet"/>.</value>
		public override string SourceColumn {
			get { return sourceColumn; }
			set { sourceColumn = value; }
		}

		/// <summary>
		/// Sets or gets a value which indicates whether the source column is nullable.
		/// </summary>
		public override bool SourceColumnNullMapping {
			get { return sourceColumnNullMapping; }
			set {sourceColumnNullMapping = value; }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataRowVersion"/> to use when loading <see cref="Value"/>.
		/// </summary>
		/// <value>One of the <see cref="DataRowVersion"/> values. The default is Default.</value>
		public override DataRowVersion SourceVersion {
			get { return sourceVersion; }
			set { sourceVersion = value; }
		}

		/// <summary>
		/// Gets or sets the value of the parameter.
		/// </summary>
		/// <value>An <see cref="Object"/> that is the value of the parameter.</value>
		public override object Value
		{

			get {
			    // Input parameters never trigger a fetch. They return the stored value directly.
			    if ( (Direction == System.Data.ParameterDirection.Output) |
				 (Direction == System.Data.ParameterDirection.InputOutput) |
				 (Direction == System.Data.ParameterDirection.ReturnValue)) {
				// The flag is cleared before fetching, so later reads return the cached value
				// without calling into the native library again. A failed fetch is also not
				// retried on the next read.
				if(_bound) {
				    _bound=false;
				    // A bound output parameter requires an open connection. Any other state throws
				    // rather than returning the previous value.
				    if(_command.Connection.State == ConnectionState.Open) {
					AseDataReader dr = Command.DataReader;
					// Advances the reader through every remaining result set before the output
					// value is read. A null reader goes straight to the fetch.
					while ((dr!=null) && (dr.NextResult(false)))
					;                       
					this.RetrieveValue();
				    }
				    else {
					throw new AseException( DriverMsgNumber.ERR_STATEMENT_CLOSED, _command.Connection);
				    }

				}
			    }
			    // Decimal-family outputs are stored as MTNumeric and converted on every read, so
			    // callers see a decimal. DBNull passes through unchanged.
			    if (parameterValue != System.DBNull.Value &&
				    parameterValue is MTNumeric)
				return MTNumeric.MTNumericToDecimal ((MTNumeric) parameterValue);
			    return parameterValue;
			}

			set {
			    parameterValue = value;
			}
		}

		#endregion

#region Private methods

		/// <summary>
		/// Reads the output value from the command's native handle into parameterValue, choosing
		/// the native call by AseDbType. Requires Command to be set and its handle to be live.
		/// </summary>
		private void RetrieveValue () 
		{
			int l_stat;
			bool named = _command.NamedParameters;

			switch (AseDbType) {
			case AseDbType.NVarChar:
			case AseDbType.NChar:
			case AseDbType.UniVarChar:
			case AseDbType.UniChar:
			case AseDbType.Char:
			case AseDbType.VarChar:
				// Negative or oversized sizes fall back to the page limit, and the buffer gets one
				// slot beyond that. For example, Size 50 gives capacity 51, Size -1 or 20000 gives
				// 16385, and Size 0 gives 1.
				int	ostr_size= Size<0 ||  Size > max_page_size ? max_page_size :  Size;
				StringBuilder ostr =
					new StringBuilder (ostr_size + 1 );
				// Named binding passes the name with index -1, and positional binding passes a
				// null name with ParameterIndex. Every branch below follows the same split.
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle,	ParameterName, 
						-1, ostr,
						ostr.Capacity, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, 
						ParameterIndex,	ostr, 
						ostr.Capacity, out l_stat);
				// Unlike the other branches, any nonzero status here, positive or negative, yields
				// DBNull.
				if (l_stat == 0)
					parameterValue = ostr.ToString();
				else  {
					parameterValue = System.DBNull.Value;
				}
				break;

			case AseDbType.Bit:
				int bit_value;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, 
						-1, out bit_value, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, 
						ParameterIndex, out bit_value, out l_stat);
				// Only a native value of exactly 1 becomes true; any other non-null value becomes
				// false.
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = bit_value == 1;
				break;

			case AseDbType.Double:
				double float64;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, 
						-1, out float64, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, 
						out float64, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = float64;
				break;

			case AseDbType.Real:
				float real;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out real, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out real, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = real;
				break;

			case AseDbType.Integer:
				int int32;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out int32, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out int32, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = int32;
				break;

			case AseDbType.SmallInt:
				short int16;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out int16, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out int16, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = int16;
				break;

			case AseDbType.TinyInt:
				byte int8;
				if (named)
					Unmanaged.GetOutputParameter 
						(Command.CommandHandle, ParameterName, -1, out int8, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out int8, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = int8;
				break;

			case AseDbType.UnsignedInt:
				uint u_int32;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out u_int32, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out u_int32, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = u_int32;
				break;

			case AseDbType.UnsignedSmallInt:
				ushort u_int16;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out u_int16, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out u_int16, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = u_int16;
				break;

			case AseDbType.UnsignedBigInt:
				ulong u_int64;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out u_int64, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out u_int64, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = u_int64;
				break;

			case AseDbType.BigInt:
				Int64 i_int64;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out i_int64, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out i_int64, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = i_int64;
				break;

			case AseDbType.SmallDateTime:
			case AseDbType.Date:
			case AseDbType.Time:
			case AseDbType.DateTime:
				MTTimeStamp datetime;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out datetime, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out datetime, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else 
					parameterValue = MTTimeStamp.MTTimeStampToDateTime (datetime);
				break;

			case AseDbType.SmallMoney:
			case AseDbType.Money:
			case AseDbType.Numeric:
			case AseDbType.Decimal:
				MTNumeric mtNumeric;
				if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, -1, out mtNumeric, out l_stat);
				else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex, out mtNumeric, out l_stat);
				if (l_stat < 0)
					parameterValue = System.DBNull.Value;
				else {
					parameterValue = mtNumeric;
				}
				break;

			case AseDbType.TimeStamp:
			case AseDbType.VarBinary:
			case AseDbType.Binary:
				int retLen=0;
				if (named)
				    Unmanaged.CMD_GetReturnLength(Command.CommandHandle,
					    ParameterName,-1,out retLen);
				else
				    Unmanaged.CMD_GetReturnLength(
					    Command.CommandHandle,null,ParameterIndex,out retLen);

				// The return length is fetched first so the buffer is sized exactly. A length of
				// zero yields DBNull, so an empty binary output reads the same as a null one.
				if(retLen > 0) {
				    parameterValue = new byte [retLen];  
				    if (named)
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, ParameterName, 
						-1, (byte[]) parameterValue, out l_stat);
				    else
					Unmanaged.GetOutputParameter
						(Command.CommandHandle, null, ParameterIndex,
						  (byte[]) parameterValue, out l_stat);
				}
				else {
				    parameterValue = System.DBNull.Value;
				}
				break;

			// Types that are in the lookup table but have no branch here, such as Image, Text and
			// Unitext, throw when an output value is fetched.
			default:
				throw new NotSupportedException ("AseParameter.Value: " +
								  Enum.GetName(typeof(AseDbType), AseDbType));
			}
		}

#endregion // Private methods

	}
	#endregion //AseParameter

	#region AseTransaction
	/// <summary>
	/// Represents an SQL transaction to be made in a Adaptive Server database. This
	/// class cannot be inherited.
	/// </summary>
	public sealed class AseTransaction : DbTransaction, System.Data.IDbTransaction, System.IDisposable
	{
		#region Fields

		internal bool             _trace;
		AseConnection _conn;
		private bool              disposed;

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Tracing is decided once here; a tracer attached to the connection later is not seen by
		/// this transaction.
		/// </summary>
		internal AseTransaction(AseConnection conn) 
		{
			this._conn = conn;
			if (_conn != null && _conn._tracer != null)
				this._trace = true;
		}

		/// <summary>
		/// The finalizer path never rolls back; only an explicit Dispose does.
		/// </summary>
		~AseTransaction()
		{
			this.Dispose(false);
		}
		#endregion // Constructors

		#region Methods

		/// <summary>
		/// Commits the database transaction that is pending for the data
		/// source.
		/// </summary>

		public override void Commit()		   
		{
			if (_trace)
				OnTraceEnterEvent ("Commit", null);
			
			// Connection is also null here, so the exception carries no connection.
			if (_conn == null) {
				// You cannot call Commit or Rollback more than once on a Transaction 
				//and you cannot execute any commands on the connection that created the transaction after the transaction has rolled back.
				throw new AseException (DriverMsgNumber.ERR_INTERNAL_ERROR, Connection);
			}
			
			
			int	res = Unmanaged.CommitTransaction (_conn.ConnectionHandle);
			// A failed commit throws before the transaction is marked complete. The connection
			// reference is kept, so Rollback can still be called.
			CheckResult (res);
			Connection.TransactionComplete();
			if (_trace)
				OnTraceExitEvent ("Commit", null);
			// From here on Connection returns null, and a second Commit or Rollback throws.
			this._conn = null;
		}

		public void Dispose()
		{
			if (_trace)
				this.OnTraceEnterEvent("Dispose", null);

			this.Dispose(true);
			System.GC.SuppressFinalize(this);

			if (_trace)
				this.OnTraceExitEvent("Dispose", null);
		}

		/// <summary>
		/// A second call returns quietly. After Commit or Rollback the connection reference is
		/// null, so disposing then only marks the object.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (disposed)
				return;

			if (_conn != null) {
				if (disposing)
					this.Rollback();
			}

			disposed = true;
		}

		#endregion // Methods

		#region Properties

		public override System.Data.IsolationLevel IsolationLevel {
			get { 
				if (_trace)
					OnTraceEnterEvent ("Get: IsolationLevel", null);
				int l_value;
				// Requires a live transaction; after Commit or Rollback the connection reference
				// is null.
				int res = Unmanaged.GetTransactionIsolation (_conn.ConnectionHandle, out l_value);
				CheckResult (res);
				// Only native levels 0 through 3 have a mapping. Anything else, such as 4, returns
				// Unspecified without raising the trace exit event.
				if (l_value<0 || l_value>=IsolationLevelMap.Length) {
					return IsolationLevel.Unspecified;
				}
			   
				IsolationLevel retValue = IsolationLevelMap [l_value];
				if (_trace)
					OnTraceExitEvent ("Get: IsolationLevel", retValue);
				return retValue;
			}
		}

		public AseIsolationLevel AseIsolationLevel {
			get { 
				if (_trace)
					OnTraceEnterEvent ("Get: AseIsolationLevel", null);
				int l_value;
				int res = Unmanaged.GetTransactionIsolation (_conn.ConnectionHandle, out l_value);
				CheckResult (res);
				if (l_value<0) {
					return AseIsolationLevel.Unspecified;
				}
			   
				// The native value is cast directly, so a value with no named member passes
				// through as a raw number. Only negative values become Unspecified.
				AseIsolationLevel retValue = (AseIsolationLevel) l_value;
				if (_trace)
					OnTraceExitEvent ("Get: AseIsolationLevel", retValue);
				return retValue;
			}
		}


		/// <summary>
		/// Rolls back a transaction from a pending state.
		/// </summary>
		public override void Rollback()
		{
			if (_trace)
				OnTraceEnterEvent ("Rollback", null);		   
			
			if (_conn == null) {
				// You cannot call Commit or Rollback more than once on a Transaction and 
				// you cannot execute any commands on the connection that created 
				// the transaction after the transaction has rolled back.
				throw new AseException (DriverMsgNumber.ERR_INTERNAL_ERROR, Connection);
			}

			
			// A zero handle skips the native call, but the transaction is still completed below.
			if(_conn.ConnectionHandle!= IntPtr.Zero)
			 {
			    int res = Unmanaged.RollbackTransaction (_conn.ConnectionHandle);
			    // Errors are raised only while the connection is open, so a rollback on a broken
			    // connection still completes the transaction.
			    if (_conn.State == ConnectionState.Open)
				 CheckResult (res);
			 }
			Connection.TransactionComplete();
			// Trace exit runs before the reference is cleared because the trace helpers do nothing
			// once it is null.
			if (_trace)
				OnTraceExitEvent ("Rollback", null);            
			this._conn = null;
		}

		/// <summary>
		/// Gets <see cref="AseConnection"/> object associated with the
		/// transaction, or a null reference if the transaction is no longer valid.
		/// </summary>
		public AseConnection AseConnection {
			get { return Connection; }
		}

		/// <summary>
		/// Gets <see cref="AseConnection"/> object associated with the
		/// transaction, or a null reference if the transaction is no longer valid.
		/// </summary>
		public AseConnection Connection {
			get {
				if (_trace) {
					OnTraceEnterEvent ("Get: Connection", null);
					OnTraceExitEvent ("Get: Connection", _conn);
				}
				return _conn;
			}
		}

		IDbConnection IDbTransaction.Connection {
			get {
				if (_trace) {
					OnTraceEnterEvent ("Get: IDbTransaction.Connection", null);
					OnTraceExitEvent ("Get: IDbTransaction.Connection", _conn);
				}
				return _conn;
			}
		}

		#endregion // Properties
		internal static System.Data.IsolationLevel[] IsolationLevelMap {
			get {
				// Builds a new array on every access, and index n corresponds to native level n.
				System.Data.IsolationLevel[] map = new System.Data.IsolationLevel [4];
				map [0] = System.Data.IsolationLevel.ReadUncommitted;
				map [1] = System.Data.IsolationLevel.ReadCommitted;
				map [2] = System.Data.IsolationLevel.RepeatableRead;
				map [3] = System.Data.IsolationLevel.Serializable;
				return map;
			}
		}

		internal static AseIsolationLevel[] AseIsolationLevelMap {
			get {
				// Index 0 is left at the enum's default value.
				AseIsolationLevel[] map = new AseIsolationLevel [7];
				map [1] = AseIsolationLevel.ReadCommitted;
				map [2] = AseIsolationLevel.RepeatableRead;
				map [3] = AseIsolationLevel.Serializable;
				map [4] = AseIsolationLevel.TransactionSnapshot;
				map [5] = AseIsolationLevel.StatementSnapshot;
				map [6] = AseIsolationLevel.ReadonlyStatementSnapshot;
				return map;
			}
		}
		#region DbTransaction overrides
		protected override DbConnection DbConnection {
			get {
				// Null once the transaction has completed.
				return this.AseConnection;
			}
		}
		#endregion

		#region Private methods

		void CheckResult (int res)
		{

			// An error result throws one exception carrying the whole error collection. An
			// informational result raises the info message event and returns normally.
			if (Unmanaged.IsTdsError (res)) {
				AseErrorCollection ec = AseErrorCollection.GetErrors (_conn._impl);
				for (int i = 0; i < ec.errorList.Count; i++) {
					AseError err = (AseError) ec.errorList [i];
					// The connection is closed before the exception below is thrown.
					if (err.MessageNumber == 30046) {// Close Connection
						_conn.Close();
					}
				}
				throw new AseException (ec);
			
			} else if (Unmanaged.IsTdsInfo (res)) {
				_conn.OnInfoMessage (AseInfoMessageEventArgs.Create (_conn));
			}
				
		}

		private	void OnTraceEnterEvent (string method, params object [] parameters)
		{
			// After Commit or Rollback clears the connection, trace events are dropped.
			if (_conn != null)
				_conn.OnTraceEnterEvent (this, method, parameters);
		}

		private	void OnTraceExitEvent (string method, object returnValue)
		{
			if (_conn != null)
				_conn.OnTraceExitEvent (this, method, returnValue);
		}

		#endregion // Private methods
	}
	#endregion
}
