/*
 * Holds one command parameter's metadata and value, and fetches output, input-output and
 * return-value parameters from the native client on first read. DbType is translated to and from
 * AseDbType through one lookup table, scanned in order so the first match wins. When Value sees
 * the parameter bound, it drains the command's pending result sets, then RetrieveValue fetches by
 * name or position per the command's NamedParameters flag. Numeric results stay native and become
 * decimal on each read.
 */
using System;
using System.Data;
using System.Text;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient1 {
  /// <summary>
  /// Pairs one AseDbType with one DbType; the table below is a list of these pairs rather than a
  /// dictionary, so either side may repeat.
  /// </summary>
  internal struct DataTypeMap {
		public AseDbType aseDbType;
		public DbType dbType;
		public DataTypeMap(AseDbType aseDbType, DbType dbType) {
			this.aseDbType = aseDbType;
			this.dbType = dbType;
		}
	}

  internal sealed class AseParameter : MarshalByRefObject, IDbDataParameter, ICloneable {

		/// <summary>
		/// Only Output, InputOutput and ReturnValue make the Value getter go to the server; Input,
		/// the default, returns the stored value as is.
		/// </summary>
		private ParameterDirection direction = ParameterDirection.Input;
		private byte precision;
		private byte scale;
		private int size;
    private AseDbType aseDbType;
		private bool isNullable;
		private string parameterName;
		/// <summary>
		/// Stays -1 for parameters built by name; RetrieveValue passes it with the name when the
		/// command uses named parameters, and passes a null name with this index otherwise.
		/// </summary>
		private int parameterIndex = -1;
		private string sourceColumn;
		private DataRowVersion sourceVersion = DataRowVersion.Default;
		/// <summary>
		/// Holds what the caller set or what RetrieveValue fetched; for numeric types that is an
		/// MTNumeric, converted only when Value is read.
		/// </summary>
		internal object parameterValue;

    /// <summary>
    /// Both lookups scan this table top to bottom and stop at the first hit, so order matters:
    /// DbType.AnsiString resolves to VarChar, not NVarChar or Text, and AseDbType.DateTime resolves
    /// to DbType.DateTime, not DateTime2. Moving an entry can change what either direction returns.
    /// </summary>
    private static DataTypeMap[] DbType2AseDbTypeMap = new DataTypeMap[] {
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
      new DataTypeMap(AseDbType.Numeric, DbType.VarNumeric),
      new DataTypeMap(AseDbType.Image, DbType.Binary),
      new DataTypeMap(AseDbType.Real, DbType.Single),
      new DataTypeMap(AseDbType.SmallMoney, DbType.Currency),
      new DataTypeMap(AseDbType.SmallDateTime, DbType.DateTime),
      new DataTypeMap(AseDbType.DateTime, DbType.DateTime2),
      new DataTypeMap(AseDbType.Text, DbType.AnsiString),
      new DataTypeMap(AseDbType.Unitext, DbType.String),      
      new DataTypeMap(AseDbType.TimeStamp, DbType.Binary),
      new DataTypeMap(AseDbType.VarBinary, DbType.Binary)
    };

    /// <summary>
    /// Returns the DbType of the first entry with this AseDbType; a type found in no entry throws
    /// ArgumentOutOfRangeException, which reaches callers of the DbType getter, ResetDbType and
    /// Clone.
    /// </summary>
    private static DbType AseDbType2DbType(AseDbType type) {
      foreach (DataTypeMap map in DbType2AseDbTypeMap)
				if (map.aseDbType == type)
          return map.dbType;
      throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Unlike the reverse lookup this never throws: a DbType absent from the table, such as
    /// DbType.SByte, becomes AseDbType.Unsupported, as does DbType.Guid through its explicit entry.
    /// </summary>
    private static AseDbType DbType2AseDbType(DbType type) {
      foreach (DataTypeMap map in DbType2AseDbTypeMap)
				if (map.dbType == type)
          return map.aseDbType;
      return AseDbType.Unsupported;
    }

    public AseParameter()
		{
		}

		/// <summary>
		/// Only this overload fills in precision and scale for money types: Money gets 20 and 4,
		/// SmallMoney 12 and 4; other types, and constructors without precision and scale
		/// arguments, leave them at 0.
		/// </summary>
		public AseParameter(string name, AseDbType dataType) {
			parameterName = name;
      this.aseDbType = dataType;
			if (aseDbType == AseDbType.Money) {
				precision = 20;
				scale     = 4;
			} else if (aseDbType == AseDbType.SmallMoney) {
				precision = 12;
				scale     = 4;
			}
		}

		/// <summary>
		/// Goes through the Value setter, which only stores the object; no type is inferred from
		/// the value.
		/// </summary>
		public AseParameter(string name, object value) {
			parameterName = name;
			Value         = value;
		}

		public AseParameter(string name, AseDbType dataType, int size) {
			parameterName = name;
      this.aseDbType = dataType;
			this.size      = size;
		}

		public AseParameter(string name, AseDbType dataType, int size, string sourceColumn) {
			parameterName     = name;
      this.aseDbType = dataType;
			this.size          = size;
			this.sourceColumn  = sourceColumn;
		}

		public AseParameter(string parameterName, AseDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value) {
			this.parameterName = parameterName;
			this.aseDbType = dbType;
			this.size          = size;
			this.direction     = direction;
			this.isNullable    = isNullable;
			this.precision     = precision;
			this.scale         = scale;
			this.sourceColumn  = sourceColumn;
			this.sourceVersion = sourceVersion;
			Value = value;
		}

		/// <summary>
		/// Same as the byte overload except precision and scale are narrowed with a plain cast,
		/// which in the default unchecked context keeps the low 8 bits: a precision of 300 is
		/// stored as 44.
		/// </summary>
		public AseParameter(string parameterName, AseDbType dbType, int size, ParameterDirection direction, bool isNullable, int precision, int scale, string sourceColumn, DataRowVersion sourceVersion, object value) {
			this.parameterName = parameterName;
			this.aseDbType = dbType;
			this.size          = size;
			this.direction     = direction;
			this.isNullable    = isNullable;
			this.precision     = (byte)precision;
			this.scale         = (byte)scale;
			this.sourceColumn  = sourceColumn;
			this.sourceVersion = sourceVersion;
			Value = value;
		}

		public AseParameter(string parameterName, AseDbType dbType, int size, bool isNullable, int precision, int scale) {
			this.parameterName = parameterName;
			this.aseDbType      = dbType;
			this.size          = size;
			this.isNullable    = isNullable;
			this.precision     = (byte)precision;
			this.scale         = (byte)scale;
		}

		public AseParameter(int parameterIndex, AseDbType dataType) {
			this.parameterIndex = parameterIndex;
      this.aseDbType      = dataType;
		}

		public AseParameter(int parameterIndex, object value) {
			this.parameterIndex = parameterIndex;
			Value               = value;
		}

		public AseParameter(int parameterIndex, AseDbType dataType, int size) {
			this.parameterIndex = parameterIndex;
      this.aseDbType      = dataType;
			this.size           = size;
		}

		public AseParameter(int parameterIndex, AseDbType dataType, int size, string sourceColumn) {
			this.parameterIndex = parameterIndex;
      this.aseDbType      = dataType;
			this.size           = size;
			this.sourceColumn   = sourceColumn;
		}

		public AseParameter(int parameterIndex, AseDbType dbType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value) {
			this.parameterIndex = parameterIndex;
			this.aseDbType = dbType;
			this.size          = size;
			this.direction     = direction;
			this.isNullable    = isNullable;
			this.precision     = precision;
			this.scale         = scale;
			this.sourceColumn  = sourceColumn;
			this.sourceVersion = sourceVersion;
			Value = value;
		}

		public AseParameter(int parameterIndex, AseDbType dbType, int size, ParameterDirection direction, bool isNullable, int precision, int scale, string sourceColumn, DataRowVersion sourceVersion, object value) {
			this.parameterIndex = parameterIndex;
			this.aseDbType = dbType;
			this.size          = size;
			this.direction     = direction;
			this.isNullable    = isNullable;
			this.precision     = (byte)precision;
			this.scale         = (byte)scale;
			this.sourceColumn  = sourceColumn;
			this.sourceVersion = sourceVersion;
			Value = value;
		}

		#region Public Properties

		public byte Precision {
			get { return precision;  }
			set { precision = value; }
		}
	
		public byte Scale {
			get { return scale;      }
			set { scale = value;     }
		}

		public int Size {
			get { return size;      }
			set { size = value;     }
		}

		public AseDbType AseDbType {
			get { return aseDbType;     }
			set { aseDbType = value;     }
		}

		/// <summary>
		/// Both directions go through the table: reading throws for an AseDbType with no entry, and
		/// a write need not read back the same, e.g. setting DbType.Object stores AseDbType.Binary,
		/// which reads back as DbType.Binary.
		/// </summary>
		public DbType DbType {
      get { return AseDbType2DbType(aseDbType); }
			set { aseDbType = DbType2AseDbType(value); }
		}

		public ParameterDirection Direction {
			get { return direction;  }
			set { direction = value; }
		}

		public bool IsNullable {
			get { return isNullable;  }
			set { isNullable = value; }
		}

		public string ParameterName {
			get { return parameterName;  }
			set { parameterName = value; }
		}

		public int ParameterIndex {
			get { return parameterIndex;  }
			set { parameterIndex = value; }
		}

		public string SourceColumn {
			get { return sourceColumn;  }
			set { sourceColumn = value; }
		}

		public DataRowVersion SourceVersion {
			get { return sourceVersion;  }
			set { sourceVersion = value; }
		}

		public object Value {
			get {
        if (Direction == ParameterDirection.Output || 
          Direction == ParameterDirection.InputOutput ||
          Direction == ParameterDirection.ReturnValue) {
					// _bound is cleared before any other step, so retrieval is tried once per
					// binding; if the connection check below throws, later reads skip retrieval
					// and return whatever parameterValue holds.
					if (_bound) {
						_bound = false;
						if (_command.Connection.State == ConnectionState.Open) {
              AseDataReader reader = Command.DataReader;
              // NextResult(false) is called until it returns false so result sets still pending on
              // the reader are consumed before RetrieveValue asks the native handle for output
              // values; a null reader skips this.
              while (reader != null && (reader.NextResult(false)))
                ;

              RetrieveValue();
						}
						else
							throw new AseException (DriverMsgNumber.ERR_STATEMENT_CLOSED, _command.Connection);
					}
				}
        
        // Converted on every read, so parameterValue itself keeps the MTNumeric form.
        if (parameterValue != System.DBNull.Value && parameterValue is MTNumeric)
          return MTNumeric.MTNumericToDecimal((MTNumeric)parameterValue);

				return parameterValue;
			}
			// Only stores the object; it neither clears _bound nor converts anything.
			set { parameterValue = value; }
		}

		/// <summary>
		/// Reads this parameter's output value from the command's native handle into
		/// parameterValue, choosing the out-type overload by AseDbType. Each branch addresses the
		/// parameter by name with index -1 when the command uses named parameters, otherwise by
		/// index with a null name.
		/// </summary>
		private void RetrieveValue() {
			int nullValue;
      bool isNamed = _command.NamedParameters;

      switch (AseDbType) {
				case AseDbType.NVarChar:
        case AseDbType.NChar:
        case AseDbType.UniVarChar:
        case AseDbType.UniChar:
        case AseDbType.Char:
				case AseDbType.VarChar:
					// The buffer holds Size + 1 characters and its capacity is passed as the
					// limit, so a parameter with Size 10 gets a buffer of 11, and a Size of 0
					// leaves room for 1.
					StringBuilder sb = new StringBuilder (Size + 1);
          if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, sb, sb.Capacity, out nullValue);
          else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, sb, sb.Capacity, out nullValue);
					// Strings accept only an indicator of exactly 0 as a value; the other branches
					// accept any indicator of 0 or more and store DBNull only when it is negative.
					if (nullValue == 0)
            parameterValue = sb.ToString();
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.Bit:
          int bitVal;
          if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out bitVal, out nullValue);
          else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out bitVal, out nullValue);
          // Only a returned 1 becomes true; any other non-null value becomes false.
          if (nullValue >= 0)
            parameterValue = bitVal == 1;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.Double:
					double d;
          if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out d, out nullValue);
          else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out d, out nullValue);
          if (nullValue >= 0)
            parameterValue = d;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.Real:
					float f;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out f, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out f, out nullValue);
					if (nullValue >= 0)
            parameterValue = f;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.Integer:
					int i;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out i, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out i, out nullValue);
					if (nullValue >= 0)
            parameterValue = i;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.SmallInt:
					short s;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out s, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out s, out nullValue);
					if (nullValue >= 0)
            parameterValue = s;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.TinyInt:
					byte b;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out b, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out b, out nullValue);
					if (nullValue >= 0)
            parameterValue = b;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.UnsignedInt:
					uint iu;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out iu, out nullValue);
					else						
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out iu, out nullValue);
					if (nullValue >= 0)
            parameterValue = iu;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.UnsignedSmallInt:
					ushort us;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out us, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out us, out nullValue);
					if (nullValue >= 0)
            parameterValue = us;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.UnsignedBigInt:
					ulong ul;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out ul, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out ul, out nullValue);
					if (nullValue >= 0)
            parameterValue = ul;
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.BigInt:
					long l;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out l, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out l, out nullValue);
					if (nullValue >= 0)
            parameterValue = l;
					else
            parameterValue = System.DBNull.Value;
					break;

				// All four date and time types are read as MTTimeStamp and converted to DateTime
				// here, unlike numerics, which the Value getter converts later.
				case AseDbType.SmallDateTime:
				case AseDbType.Date:
        case AseDbType.Time:
        case AseDbType.DateTime:
					MTTimeStamp timestamp;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out timestamp, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out timestamp, out nullValue);
					if (nullValue >= 0)
						parameterValue = MTTimeStamp.MTTimeStampToDateTime(timestamp);
					else
            parameterValue = System.DBNull.Value;
					break;

				case AseDbType.SmallMoney:
				case AseDbType.Money:
				case AseDbType.Numeric:
				case AseDbType.Decimal:
					MTNumeric mtNum;
					if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, out mtNum, out nullValue);
					else
            Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, out mtNum, out nullValue);
					if (nullValue >= 0)
						parameterValue = mtNum;
					else
            parameterValue = System.DBNull.Value;
					break;

        case AseDbType.TimeStamp:  
				case AseDbType.VarBinary:
				case AseDbType.Binary:
					// Binary types ask the handle for the returned length first and allocate
					// exactly that many bytes; a length of 0 or less yields DBNull, and the null
					// indicator from the fetch is not consulted.
					int outsize = 0;
          if (isNamed)
            Unmanaged.CMD_GetReturnLength(Command.CommandHandle, ParameterName, -1, out outsize);
          else
            Unmanaged.CMD_GetReturnLength(Command.CommandHandle, null, ParameterIndex, out outsize);
          if (outsize > 0) {
						parameterValue = new byte[outsize];
            if (isNamed)
            Unmanaged.GetOutputParameter(Command.CommandHandle, ParameterName, -1, (byte[])parameterValue, out nullValue);
            else
              Unmanaged.GetOutputParameter(Command.CommandHandle, null, ParameterIndex, (byte[])parameterValue, out nullValue);
          }
          else
            parameterValue = System.DBNull.Value;
					break;

				// Any other type, such as Text, Image or Unitext, throws with a message naming the
				// enum member, e.g. "AseParameter.Value: Text".
				default:
          throw new System.NotSupportedException("AseParameter.Value: " + Enum.GetName(typeof(AseDbType), AseDbType));
			}
		}

		/// <summary>
		/// Restores originalType, then assigns it through the DbType setter, so the stored type is
		/// the table round trip of originalType rather than originalType itself: NChar becomes
		/// AnsiStringFixedLength and then Char. A type with no table entry makes the first lookup
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		public void ResetDbType() {
      aseDbType = originalType;
      DbType = AseDbType2DbType(aseDbType);
		}

		#endregion

		/// <summary>
		/// The command supplies the connection state, the data reader, the native handle and the
		/// NamedParameters flag that output retrieval uses, so it must be set before Value is read
		/// for a bound output parameter.
		/// </summary>
		internal AseCommand Command {
			get { return _command;  }
			set { _command = value; }
		}

		#region Private Members

		private AseCommand _command;
		/// <summary>
		/// True while an output value is still to be fetched; the Value getter clears it on the
		/// first read.
		/// </summary>
		internal bool _bound;
    private AseDbType originalType;
		#endregion

		/// <summary>
		/// Returns the name, which is null for parameters built by index.
		/// </summary>
		public override string ToString() {
			return ParameterName;
		}

		#region ICloneable Members

		/// <summary>
		/// Builds a Sybase.Data.AseClient.AseParameter, not an instance of this class, copying
		/// properties through their getters. Reading DbType throws for an AseDbType with no table
		/// entry, and reading Value runs output retrieval for a bound output parameter, draining
		/// the reader and copying a numeric result as a decimal.
		/// </summary>
		public object Clone() {
			Sybase.Data.AseClient.AseParameter p = new Sybase.Data.AseClient.AseParameter();
			p.DbType      = this.DbType;
			p.AseDbType = this.AseDbType;
			p.Command      = this.Command;
			p.Direction   = this.Direction;
			p.IsNullable  = this.IsNullable;
			p.ParameterName      = this.ParameterName;
			p.Precision   = this.Precision;
			p.Scale       = this.Scale;
			p.Size        = this.Size;
			p.SourceColumn= this.SourceColumn;
			p.SourceVersion   = this.SourceVersion;
			p.Value        = this.Value;

			return p;
		}

		#endregion
	}
}
