/*
 * Holds the description of one result column read from a TDS format token and answers schema
 * questions about it. ReadFmt consumes one column's entry from the stream in wire order and fills
 * the shared _columnInfo and m_status. It then derives the SQL type and the default C type, and
 * creates the StreamBuffer and BlobTxtImgLenHelper for that column. The other methods only read
 * _columnInfo and the status bits, so their answers reflect the wire data only after ReadFmt has
 * run; before that they see the constructor's placeholders. Unsupported or malformed type codes
 * end in an AseException.
 */
using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Represents Metadata information for a column.
	/// </summary>
	internal class ColumnMetaData
	{
		
		/// <summary>
		/// Length reported for columns with no upper bound, such as text, image, unitext and blob.
		/// </summary>
		private static int INT_MAX_VALUE = Int32.MaxValue;
		/// <summary>
		/// Fallback maximum of 255 for short char and binary columns whose length has not been
		/// read.
		/// </summary>
		private static int MAXTDSCHARLENGTH = byte.MaxValue;
		/// <summary>
		/// Sentinel of -1 meaning a length field was never set; GetMaxLength compares _length
		/// against it to choose between the read value and a default.
		/// </summary>
		private static int UninitializedNumericField = -1;
		#region Fields
		public int m_offset;
		/// <summary>
		/// Status flags from the format entry, read as a 4-byte int for TDS_ROWFMT2 and as a single
		/// byte otherwise; IsIdentity, IsKey, IsNullable, IsUpdatable and IsRowVersion test
		/// individual bits of it.
		/// </summary>
		public int m_status;
		/// <summary>
		/// Starts true and no method of this class changes it, so IsHidden returns true unless
		/// other code assigns this public field.
		/// </summary>
		public bool m_isHidden = true;

		/// <summary>
		/// Stays null until ReadFmt finishes, because it is built from the completed column info.
		/// </summary>
		internal StreamBuffer _streamBuffer;
		/// <summary>
		/// Stays null until ReadFmt finishes; it is chosen from the column's TDS type alone.
		/// </summary>
		internal BlobTxtImgLenHelper _longTypesHelper;
		/// <summary>
		/// Column description written by the constructor and ReadFmt and read by every accessor
		/// below.
		/// </summary>
		internal ColumnInfo _columnInfo;
        #endregion

		#region Contructor/Destructor

		/// <summary>
		/// Constructor
		/// </summary>
		public ColumnMetaData()
		{
			// Numeric lengths start at the -1 sentinel so GetMaxLength can tell "not read" from a
			// real length, and names start empty so GetColumnName and IsExpression see empty
			// strings when the format omits them. _catalog is not assigned here.
			_columnInfo._blobSerializeType = 0;
			_columnInfo._className = null;
			_columnInfo._dataLength = ColumnMetaData.UninitializedNumericField;
			_columnInfo._dataLengthSize = ColumnMetaData.UninitializedNumericField;
			_columnInfo._typeName = null;
			_columnInfo._imgTableName = null;
			_columnInfo._label = "";
			_columnInfo._length = ColumnMetaData.UninitializedNumericField;
			_columnInfo._locale = null;
			_columnInfo._schema = "";
			_columnInfo._table = "";
			_columnInfo._name = "";
			
			// With this false, GetSQLType maps TDS_NUMN and TDS_DECN to the non-AseDecimal SQL
			// types unless other code sets it before the mapping runs.
			_columnInfo._useAseDecimal = false;						
			_streamBuffer = null;
			_longTypesHelper = null;
		}

        #endregion
      
	    #region Methods

        #region Public Methods	 
		
		/// <summary>
		/// Reads one column's format entry. Every read consumes bytes, so the order of reads must
		/// match the wire layout exactly. A zero-length name leaves the matching field at its
		/// constructor value. Exceptions from GetLengthSize or GetSQLType stop the read part-way,
		/// leaving _streamBuffer and _longTypesHelper null.
		/// </summary>
		public virtual void ReadFmt(DataInputStreamBuffer inStream, TdsTypesDefines fmtType)
		{
			byte nameLength;
		
			// Only TDS_ROWFMT2 carries four extra one-byte-length-prefixed names ahead of the
			// column name: label, catalog, schema and table, in that order.
			if(fmtType == TdsTypesDefines.TDS_ROWFMT2)
			{
				nameLength = inStream.ReadByte();
				if(nameLength > 0)
				{
					_columnInfo._label = inStream.ReadString(nameLength);					
			}
				nameLength = inStream.ReadByte();
				if(nameLength > 0)
				{
					_columnInfo._catalog =  inStream.ReadString(nameLength);					
			}
				nameLength = inStream.ReadByte();
				if(nameLength > 0)
				{
					_columnInfo._schema = inStream.ReadString(nameLength);				
			}
				nameLength = inStream.ReadByte();
				if(nameLength > 0)
				{
					_columnInfo._table = inStream.ReadString(nameLength);					
			}
			}
			// The column name is present in both formats.
			nameLength = inStream.ReadByte();
			if(nameLength > 0)
			{
                _columnInfo._name = inStream.ReadString(nameLength);				
			}
			// The status field is wider in TDS_ROWFMT2: four bytes there, one byte in the older
			// format.
			if(fmtType == TdsTypesDefines.TDS_ROWFMT2)
			{
				m_status = inStream.ReadInt();
			}
			else
			{
				m_status = inStream.ReadByte();
			}
					
			// A 4-byte user type precedes the 1-byte TDS type code.
			_columnInfo._userType = inStream.ReadInt();
			_columnInfo._type = (TdsTypesDefines)inStream.ReadByte();
			// The size of the length prefix depends on the type. For example, TDS_VARCHAR gives 1,
			// so one length byte follows, and TDS_TEXT gives 4. TDS_INT4 gives 0, so no length is
			// on the wire and GetMaxLength supplies 4.
			_columnInfo._dataLengthSize = GetLengthSize(_columnInfo._type);
			short b;
			switch(_columnInfo._dataLengthSize)
			{
				case 0:
					// Only this branch sets _dataLength. Every type that reaches it has a constant
					// answer in GetMaxLength, such as 8 for TDS_FLT8 or Int32.MaxValue for
					// TDS_BLOB, so the still-unset _length does not matter here.
					_columnInfo._length = _columnInfo._dataLength =  GetMaxLength();
					break;
				case 1:
					_columnInfo._length = inStream.ReadByte();
					break;
				case 4:
					_columnInfo._length = inStream.ReadInt();
					break;
				default:
					throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
		}
			// Blob columns carry one extra byte, stored as _blobType.
			if(_columnInfo._type == TdsTypesDefines.TDS_BLOB)
			{
				_columnInfo._blobType = inStream.ReadByte();				
			}
			// Decimal and numeric columns carry precision then scale, one byte each.
			if(_columnInfo._type == TdsTypesDefines.TDS_DECN || _columnInfo._type == TdsTypesDefines.TDS_NUMN)
			{
				_columnInfo._precision = inStream.ReadByte();
				_columnInfo._scale = inStream.ReadByte();
			}
			// Text, image and unitext columns carry a table name with a 2-byte length prefix
			// instead of the 1-byte prefix used elsewhere.
			if(_columnInfo._type == TdsTypesDefines.TDS_IMAGE || _columnInfo._type == TdsTypesDefines.TDS_TEXT || _columnInfo._type == TdsTypesDefines.TDS_UNITEXT)
			{
				 b = -1;
				  b = inStream.ReadShort();
				// A zero or negative length leaves _imgTableName at its constructor null.
				if(b > 0)
				{
					_columnInfo._imgTableName = inStream.ReadString(b);					
				}
			}
			// Bigdatetime and bigtime carry a scale byte, stored in the same _scale field that
			// decimals use.
			if(_columnInfo._type == TdsTypesDefines.TDS_BIGDATETIMEN || _columnInfo._type == TdsTypesDefines.TDS_BIGTIMEN)
			{
				_columnInfo._scale = inStream.ReadByte();
			}
			// Locale name, present for every column type in both formats.
			nameLength = inStream.ReadByte();
			if(nameLength > 0)
			{
				_columnInfo._locale = inStream.ReadString(nameLength);				
			}
			// Blob columns additionally carry a one-byte-length-prefixed class name after the
			// locale.
			if(_columnInfo._type == TdsTypesDefines.TDS_BLOB)
			{
				nameLength = inStream.ReadByte();
				if(nameLength > 0)
				{
                    _columnInfo._className = inStream.ReadString(nameLength);					
				}
			}
			// GetSQLType must run first, because GetDefaultCType switches on the stored _sqlType
			// rather than recomputing it. The buffer is created only after both are set, since it
			// receives the completed column info.
			_columnInfo._sqlType  = GetSQLType();
			_columnInfo._cType = GetDefaultCType();
			_streamBuffer =  StreamBuffer.CreateBuffer(_columnInfo);
			_longTypesHelper = BlobTxtImgLenHelper.createHelper(_columnInfo._type);
		}

		/// <summary>
		/// Name of a column.
		/// </summary>
		/// <returns>column name as a string</returns>
		public string GetColumnName()
		{
			// A non-empty label wins over the name. For example, label "total" with name "amount"
			// gives "total", while an empty label gives "amount".
			if(_columnInfo._label != null && _columnInfo._label.Length != 0)
			{
				return _columnInfo._label;
			}
			return _columnInfo._name;
		}

		/// <summary>
		/// Maps a TDS type to the width of its length prefix in the format entry: 0 for fixed-width
		/// types, 1 for a byte, 4 for an int. TDS_VOID is reported as unsupported. The four
		/// status-style codes, and any code not listed, are reported as a bad response.
		/// </summary>
		public int GetLengthSize(TdsTypesDefines tdsType)
		{
			switch (tdsType)
			{
				case TdsTypesDefines.TDS_VOID:
					throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection) null);

				case TdsTypesDefines.TDS_ROW_NULLALLOWED:
				case TdsTypesDefines.TDS_DECIMAL:
				case TdsTypesDefines.TDS_NUMERIC:
				case TdsTypesDefines.TDS_ROW_IDENTITY:
					throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);

				case TdsTypesDefines.TDS_INTN:
				case TdsTypesDefines.TDS_VARCHAR:
				case TdsTypesDefines.TDS_FLTN:
				case TdsTypesDefines.TDS_MONEYN:
				case TdsTypesDefines.TDS_DATETIMN:
				case TdsTypesDefines.TDS_DATEN:
				case TdsTypesDefines.TDS_TIMEN:
				case TdsTypesDefines.TDS_BIGDATETIMEN:
				case TdsTypesDefines.TDS_BIGTIMEN:
				case TdsTypesDefines.TDS_BINARY:
				case TdsTypesDefines.TDS_CHAR:
				case TdsTypesDefines.TDS_UINTN:
				case TdsTypesDefines.TDS_SENSITIVITY:
				case TdsTypesDefines.TDS_BOUNDARY:
				case TdsTypesDefines.TDS_VARBINARY:
				case TdsTypesDefines.TDS_DECN:
				case TdsTypesDefines.TDS_NUMN:
					return 1;

				case TdsTypesDefines.TDS_UNITEXT:
				case TdsTypesDefines.TDS_LONGCHAR:
				case TdsTypesDefines.TDS_LONGBINARY:
				case TdsTypesDefines.TDS_IMAGE:
				case TdsTypesDefines.TDS_TEXT:
					return 4;
                                 
				case TdsTypesDefines.TDS_INT1:
				case TdsTypesDefines.TDS_DATE:
				case TdsTypesDefines.TDS_BIT:
				case TdsTypesDefines.TDS_TIME:
				case TdsTypesDefines.TDS_INT2:
				case TdsTypesDefines.TDS_INT4:
				case TdsTypesDefines.TDS_SHORTDATE:
				case TdsTypesDefines.TDS_FLT4:
				case TdsTypesDefines.TDS_MONEY:
				case TdsTypesDefines.TDS_DATETIME:
				case TdsTypesDefines.TDS_FLT8:
				case TdsTypesDefines.TDS_UINT2:
				case TdsTypesDefines.TDS_UINT4:
				case TdsTypesDefines.TDS_UINT8:
				case TdsTypesDefines.TDS_SHORTMONEY:
				case TdsTypesDefines.TDS_INT8:
				case TdsTypesDefines.TDS_BLOB:
					return 0;
			}
			throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
		}

		/// <summary>
		/// Returns the maximum data length in bytes for the current _type. Fixed-width types return
		/// constants. Variable types prefer the value read from the wire and fall back to a default
		/// when it is missing.
		/// </summary>
		public int GetMaxLength()
		{
			switch (_columnInfo._type)
			{
				case TdsTypesDefines.TDS_VOID:
					throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection) null);
								   
				case TdsTypesDefines.TDS_ROW_NULLALLOWED:
				case TdsTypesDefines.TDS_DECIMAL:
				case TdsTypesDefines.TDS_NUMERIC:
				case TdsTypesDefines.TDS_ROW_IDENTITY:
					throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);

				case TdsTypesDefines.TDS_INT1:					
				case TdsTypesDefines.TDS_BIT:					
					return 1;

				case TdsTypesDefines.TDS_INT2:				
				case TdsTypesDefines.TDS_UINT2:					
					return 2;

				case TdsTypesDefines.TDS_DATE:
				case TdsTypesDefines.TDS_TIME:				
				case TdsTypesDefines.TDS_INT4:				
				case TdsTypesDefines.TDS_SHORTDATE:
				case TdsTypesDefines.TDS_FLT4:				
				case TdsTypesDefines.TDS_UINT4:				
				case TdsTypesDefines.TDS_TIMEN:
				case TdsTypesDefines.TDS_SHORTMONEY:
				case TdsTypesDefines.TDS_DATEN:
					return 4;

				case TdsTypesDefines.TDS_MONEY:
				case TdsTypesDefines.TDS_DATETIME:				
				case TdsTypesDefines.TDS_FLT8:			
				case TdsTypesDefines.TDS_UINT8:
				case TdsTypesDefines.TDS_INT8:
					return 8;
											
				case TdsTypesDefines.TDS_INTN:
                case TdsTypesDefines.TDS_UINTN:
					// _dataLength of zero or less, including the -1 placeholder, falls back to 4
					// bytes.
					if(_columnInfo._dataLength <= 0)
					{
						return 4;
					}
					return _columnInfo._dataLength;

				case TdsTypesDefines.TDS_MONEYN:
				case TdsTypesDefines.TDS_DATETIMN:					
					// Same fallback rule as the nullable ints, but with an 8-byte default.
					if(_columnInfo._dataLength <= 0)
					{
						return 8;
					}
					return _columnInfo._dataLength;
								
				case TdsTypesDefines.TDS_FLTN:
					// Returned as is, with no fallback, so an unset _dataLength yields -1.
					return _columnInfo._dataLength;

				case TdsTypesDefines.TDS_VARCHAR:
				case TdsTypesDefines.TDS_CHAR:
				case TdsTypesDefines.TDS_BINARY:
				case TdsTypesDefines.TDS_VARBINARY:
					// Uses the length byte read by ReadFmt when present; otherwise falls back to
					// 255.
					if(_columnInfo._length != UninitializedNumericField)
						{
							return _columnInfo._length;
						}  
						return ColumnMetaData.MAXTDSCHARLENGTH;

				case TdsTypesDefines.TDS_SENSITIVITY:
				case TdsTypesDefines.TDS_BOUNDARY:
					return MAXTDSCHARLENGTH;

				case TdsTypesDefines.TDS_DECN:
				case TdsTypesDefines.TDS_NUMN:
					// Falls back to AseDecimal.MAXLENGTH when no length was read.
					if(_columnInfo._length != UninitializedNumericField)
					{
						return _columnInfo._length;
					}
					return AseDecimal.MAXLENGTH;

				// These long types always report Int32.MaxValue, regardless of any length read
				// from the wire.
				case TdsTypesDefines.TDS_IMAGE:
				case TdsTypesDefines.TDS_TEXT:
				case TdsTypesDefines.TDS_BLOB:
				case TdsTypesDefines.TDS_UNITEXT:
					return ColumnMetaData.INT_MAX_VALUE;

				// Long char and long binary prefer the 4-byte length read from the wire and fall
				// back to Int32.MaxValue.
				case TdsTypesDefines.TDS_LONGCHAR:
				case TdsTypesDefines.TDS_LONGBINARY:
					if(_columnInfo._length != UninitializedNumericField)
						{
							return _columnInfo._length;
						}
						return ColumnMetaData.INT_MAX_VALUE;
				
			}
			throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
		}

		/// <summary>
		/// Returns the column size reported to callers. Integers and floats give their byte length,
		/// for example 4 for TDS_INT4, and decimals give their precision. Money, date and time
		/// types give fixed character widths.
		/// </summary>
		public int GetColumnSize()
		{
			switch (_columnInfo._type)
			{
				case TdsTypesDefines.TDS_INT1:
				case TdsTypesDefines.TDS_BIT:
				case TdsTypesDefines.TDS_INT2:							
				case TdsTypesDefines.TDS_INT4:
				case TdsTypesDefines.TDS_FLT4:
				case TdsTypesDefines.TDS_FLT8:
					return _columnInfo._length;
				case TdsTypesDefines.TDS_DECN:
			    case TdsTypesDefines.TDS_NUMN:
					return _columnInfo._precision;
				case TdsTypesDefines.TDS_SHORTMONEY:
					return 10;
				case TdsTypesDefines.TDS_MONEYN:
					// A 4-byte nullable money column reports 10 and any other length reports 19,
					// matching TDS_SHORTMONEY and TDS_MONEY below.
					if(_columnInfo._length == 4)
					{
						return 10;
					}
					return 19;
				case TdsTypesDefines.TDS_DATETIMN:
					// User type is checked before length. User types 50 and 51, which
					// GetDataTypeName names date and time, give 10 and 12. Other 4-byte values
					// give 16 and the rest give 23.
					if(_columnInfo._userType == 50)
					{
						return 10;
					}
					if(_columnInfo._userType == 51)
					{
						return 12;
					}
					if(_columnInfo._length == 4)
					{
						return 16;
					}
					return 23;
				case TdsTypesDefines.TDS_DATE:
				case TdsTypesDefines.TDS_DATEN:
					return 10;
				case TdsTypesDefines.TDS_MONEY:
					return 19;
				case TdsTypesDefines.TDS_DATETIME:
					return 23;
				case TdsTypesDefines.TDS_SHORTDATE:
					return 16;
				case TdsTypesDefines.TDS_TIME:
				case TdsTypesDefines.TDS_TIMEN:
					return 12;											
			}
            // Every type not listed, such as char, binary and the long types, reports the length
            // taken from the format entry.
            return _columnInfo._length;
		}
		
		/// <summary>
		/// Same as GetColumnSize except that text, image and unitext report Int32.MaxValue. A
		/// TDS_BLOB column falls through to GetColumnSize, which returns its _length, and ReadFmt
		/// already set that to Int32.MaxValue.
		/// </summary>
		public int GetMaxColumnLength()
		{
			switch (_columnInfo._type)
			{
				case TdsTypesDefines.TDS_IMAGE:
				case TdsTypesDefines.TDS_TEXT:				
				case TdsTypesDefines.TDS_UNITEXT:
					return ColumnMetaData.INT_MAX_VALUE;
				default:
					return GetColumnSize();
			}
		}
		
		/// <summary>
		/// Gets the SQL type as defined by this driver.
		/// </summary>
		/// <returns>object of SQLDATATYPE</returns>
		public SqlTypesDefines GetSQLType()
		{
			// Maps the TDS type, refined by length or user type, to this driver's SqlTypesDefines
			// members. GetDefaultCType and GetPrecision switch on exactly these members, so a
			// mapping changed here must be matched there.
			switch (_columnInfo._type)
			{
				case TdsTypesDefines.TDS_VOID:
				case TdsTypesDefines.TDS_ROW_NULLALLOWED:
				case TdsTypesDefines.TDS_DECIMAL:
				case TdsTypesDefines.TDS_NUMERIC:				
				case TdsTypesDefines.TDS_ROW_IDENTITY:
					throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection) null);

				case TdsTypesDefines.TDS_DATEN:
				case TdsTypesDefines.TDS_DATE:
					return SqlTypesDefines.SQL_TYPE_DATE;

				case TdsTypesDefines.TDS_BIT:
					return SqlTypesDefines.SQL_BIT;

				case TdsTypesDefines.TDS_SHORTDATE:
					return SqlTypesDefines.SQL_SMALLDATETIME;

				// Nullable ints are mapped by their length byte to the same members as the fixed
				// TDS_INT1, TDS_INT2, TDS_INT4 and TDS_INT8 cases. Any length other than 1, 2, 4
				// or 8 is a bad response.
				case TdsTypesDefines.TDS_INTN:
				{
					switch (_columnInfo._length)
					{
						case 1:
							return SqlTypesDefines.SQL_TINYINT;

						case 2:
							return SqlTypesDefines.SQL_CODE_MINUTE;

						case 4:
							return SqlTypesDefines.SQL_CODE_HOUR;

						case 8:
							return SqlTypesDefines.SQL_BIGINT;
					}
					throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
				}

                // Unsigned nullable ints follow the same length rule. A 1-byte length maps to
                // SQL_TINYINT, like the signed case.
                case TdsTypesDefines.TDS_UINTN:
                    {
                        switch (_columnInfo._length)
                        {
                            case 1:
                                return SqlTypesDefines.SQL_TINYINT;

                            case 2:
                                return SqlTypesDefines.SQL_USMALLINT;

                            case 4:
                                return SqlTypesDefines.SQL_UINTEGER;

                            case 8:
                                return SqlTypesDefines.SQL_UBIGINT;
                        }
                        throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
                    }

				case TdsTypesDefines.TDS_INT1:
					return SqlTypesDefines.SQL_TINYINT;

				case TdsTypesDefines.TDS_TIMEN:
				case TdsTypesDefines.TDS_TIME:
					return SqlTypesDefines.SQL_TYPE_TIME;

				case TdsTypesDefines.TDS_INT2:
					return SqlTypesDefines.SQL_CODE_MINUTE;

                case TdsTypesDefines.TDS_UINT2:
					return SqlTypesDefines.SQL_USMALLINT;

			    case TdsTypesDefines.TDS_INT4:
					return SqlTypesDefines.SQL_CODE_HOUR;

                case TdsTypesDefines.TDS_UINT4:
					return SqlTypesDefines.SQL_UINTEGER;

                case TdsTypesDefines.TDS_UINT8:
					return SqlTypesDefines.SQL_UBIGINT;

				// Nullable floats map by length to the same members as TDS_FLT4 (4) and TDS_FLT8
				// (8). Any other length is rejected.
				case TdsTypesDefines.TDS_FLTN:
				{
					switch (_columnInfo._length)
					{
						case 4:
							return SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH;

						case 8:
							return SqlTypesDefines.SQL_CODE_DAY_TO_HOUR;
					}
					throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
				}

				case TdsTypesDefines.TDS_FLT4:
					return SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH;

				case TdsTypesDefines.TDS_FLT8:
					return SqlTypesDefines.SQL_CODE_DAY_TO_HOUR;

				case TdsTypesDefines.TDS_MONEY:
				case TdsTypesDefines.TDS_MONEYN:
					return SqlTypesDefines.SQL_MONEY;

				case TdsTypesDefines.TDS_SHORTMONEY:
					return SqlTypesDefines.SQL_SMALLMONEY;

				// _useAseDecimal takes priority. Otherwise user type 26, which GetDataTypeName
				// names decimal, maps to the same member as TDS_DECN, and all other numerics map
				// to SQL_CODE_MONTH.
				case TdsTypesDefines.TDS_NUMN:
				    if (_columnInfo._useAseDecimal)
					{
						return SqlTypesDefines.SQL_ASEDECIMAL;
					}
					if(_columnInfo._userType == 26)
					{
						return SqlTypesDefines.SQL_CODE_DAY;
					}
					return SqlTypesDefines.SQL_CODE_MONTH;

				case TdsTypesDefines.TDS_DECN:
					if(!_columnInfo._useAseDecimal)
                    {
                        return SqlTypesDefines.SQL_CODE_DAY;
                    }
					return  SqlTypesDefines.SQL_ASEDECIMAL;

				// User types 1 and 24, named char and nchar by GetDataTypeName, map to the same
				// member as TDS_CHAR. Every other varchar maps to SQL_CODE_HOUR_TO_SECOND.
				case TdsTypesDefines.TDS_VARCHAR:
					if (_columnInfo._userType == 1 || _columnInfo._userType == 24)
					{
						return SqlTypesDefines.SQL_CODE_YEAR;
					}
					return SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND;

				case TdsTypesDefines.TDS_CHAR:
					return SqlTypesDefines.SQL_CODE_YEAR;					

				// Long char uses the varchar rule, plus user type 60, which maps to
				// SQL_LONGVARCHAR.
				case TdsTypesDefines.TDS_LONGCHAR:
					if (_columnInfo._userType == 1 || _columnInfo._userType == 24)
					{
						return SqlTypesDefines.SQL_CODE_YEAR;
					}
                    if(_columnInfo._userType == 60)
					{
						return SqlTypesDefines.SQL_LONGVARCHAR;
					}				
					return SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND;

				case TdsTypesDefines.TDS_TEXT:
					return SqlTypesDefines.SQL_LONGVARCHAR;
			 
				case TdsTypesDefines.TDS_UNITEXT:
					return SqlTypesDefines.SQL_WLONGVARCHAR;

				case TdsTypesDefines.TDS_INT8:
					return SqlTypesDefines.SQL_BIGINT;

				case TdsTypesDefines.TDS_DATETIME:
				case TdsTypesDefines.TDS_DATETIMN:
					return SqlTypesDefines.SQL_TYPE_TIMESTAMP;

				// Bigtime shares the timestamp mapping with bigdatetime, so both get the timestamp
				// default C type.
				case TdsTypesDefines.TDS_BIGTIMEN:
				case TdsTypesDefines.TDS_BIGDATETIMEN:
					return SqlTypesDefines.SQL_TYPE_TIMESTAMP;

				case TdsTypesDefines.TDS_VARBINARY:
					 // User type 3, named binary by GetDataTypeName, reports SQL_BINARY even
					 // though the wire type is varbinary.
					 if(_columnInfo._userType == 3 )
						{
							return SqlTypesDefines.SQL_BINARY;
						}					  
					   return SqlTypesDefines.SQL_VARBINARY;

				case TdsTypesDefines.TDS_BINARY:
					if (_columnInfo._userType == 4)  //  varbinary no allow nulls
					{
						return SqlTypesDefines.SQL_VARBINARY;
					}
					return SqlTypesDefines.SQL_BINARY;

				case TdsTypesDefines.TDS_LONGBINARY:
					// User types 34 and 35, named unichar and univarchar by GetDataTypeName, map
					// to wide character types. All other long binaries stay binary.
					switch (_columnInfo._userType)
					{
						case 34:
							return SqlTypesDefines.SQL_WCHAR ;
						case 35:
												return SqlTypesDefines.SQL_WVARCHAR;
						
						default:
							return SqlTypesDefines.SQL_LONGVARBINARY;
					}

				case TdsTypesDefines.TDS_BLOB:
					return SqlTypesDefines.SQL_LONGVARBINARY;

				case TdsTypesDefines.TDS_IMAGE:
					// User type 36, named unitext by GetDataTypeName, is reported as wide long
					// text instead of binary.
					if (_columnInfo._userType == 36)
					{
						return SqlTypesDefines.SQL_WLONGVARCHAR;
					}
					return SqlTypesDefines.SQL_LONGVARBINARY;
				
				default:
					// Codes with no case, including TDS_SENSITIVITY and TDS_BOUNDARY, which
					// GetLengthSize accepts, reach the unsupported-capability exception, so
					// ReadFmt fails for such columns.
					break;
			}
			throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection) null);
		}
		
		/// <summary>
		/// Reads the stored _sqlType, so it gives a meaningful answer only after _sqlType has been
		/// assigned. Every member GetSQLType can return has a case here, so the final exception is
		/// reached only when _sqlType holds some other value.
		/// </summary>
		public CTypes GetDefaultCType()
		{
			switch (_columnInfo._sqlType)
			{
				case SqlTypesDefines.SQL_CODE_HOUR:
					return CTypes.SQL_C_LONG;

				case SqlTypesDefines.SQL_CODE_MINUTE:
					return CTypes.SQL_C_SHORT;

				case SqlTypesDefines.SQL_TINYINT:
					return CTypes.SQL_C_TINYINT;

				case SqlTypesDefines.SQL_BIT:
					return CTypes.SQL_C_BIT;

				case SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH:
					return CTypes.SQL_C_FLOAT;

				case SqlTypesDefines.SQL_CODE_SECOND:
				case SqlTypesDefines.SQL_CODE_DAY_TO_HOUR:
					return CTypes.SQL_C_DOUBLE;

                // All character types, narrow or wide, are surfaced as wide characters.
                case SqlTypesDefines.SQL_NVARCHAR:
				case SqlTypesDefines.SQL_NCHAR:
                case SqlTypesDefines.SQL_CODE_YEAR:
                case SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND:
                        return CTypes.SQL_C_WCHAR;

				case SqlTypesDefines.SQL_WLONGVARCHAR:
				case SqlTypesDefines.SQL_WVARCHAR:
				case SqlTypesDefines.SQL_WCHAR:
						return CTypes.SQL_C_WCHAR;
				// Money and both decimal/numeric mappings share the numeric C type. Only
				// SQL_ASEDECIMAL gets its own.
				case SqlTypesDefines.SQL_SMALLMONEY:
				case SqlTypesDefines.SQL_MONEY:
				case SqlTypesDefines.SQL_CODE_MONTH:
				case SqlTypesDefines.SQL_CODE_DAY:
					return CTypes.SQL_C_NUMERIC;

				case SqlTypesDefines.SQL_ASEDECIMAL:
					return CTypes.SQL_C_ASEDECIMAL;

				case SqlTypesDefines.SQL_TYPE_DATE: 
					return CTypes.SQL_C_TYPE_DATE;
                                    
				// Time, timestamp and smalldatetime all use the timestamp C type. Only
				// SQL_TYPE_DATE has a separate date type.
				case SqlTypesDefines.SQL_CODE_DAY_TO_MINUTE:
				case SqlTypesDefines.SQL_TYPE_TIME:
				case SqlTypesDefines.SQL_TYPE_TIMESTAMP:
				case SqlTypesDefines.SQL_SMALLDATETIME:
					return CTypes.SQL_C_TYPE_TIMESTAMP;

				case SqlTypesDefines.SQL_ASETIMESTAMP:
				case SqlTypesDefines.SQL_VARBINARY:
				case SqlTypesDefines.SQL_BINARY:
					return CTypes.SQL_C_BINARY;

				case SqlTypesDefines.SQL_LONGVARBINARY:
					return CTypes.SQL_C_BINARY;

				case SqlTypesDefines.SQL_LONGVARCHAR:
					return CTypes.SQL_C_WCHAR;

				case SqlTypesDefines.SQL_UINTEGER:
				return CTypes.SQL_C_ULONG;
                        
				case SqlTypesDefines.SQL_USMALLINT:
					return CTypes.SQL_C_USHORT;
                        
				case SqlTypesDefines.SQL_BIGINT:
					return CTypes.SQL_C_SBIGINT;

				case SqlTypesDefines.SQL_UBIGINT:
					return CTypes.SQL_C_UBIGINT;
										
			}
			throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection) null);
		}

		/// <summary>
		/// Computes the type name once and caches it in _typeName. Later calls return the cached
		/// string even if _type, _length or _userType change afterwards. Unknown codes give an
		/// empty string instead of throwing. A bad length for the nullable types throws before
		/// caching, so the next call tries again.
		/// </summary>
		public string GetDataTypeName()
		{
            if (_columnInfo._typeName == null)
			{
				switch (_columnInfo._type)
				{
					case TdsTypesDefines.TDS_VOID:
						_columnInfo._typeName = "void(unknown)";
						break;

					case TdsTypesDefines.TDS_ROW_NULLALLOWED:
					case TdsTypesDefines.TDS_DECIMAL:
					case TdsTypesDefines.TDS_NUMERIC:					
					case TdsTypesDefines.TDS_ROW_IDENTITY:
					default:
						_columnInfo._typeName = "";
						break;

					case TdsTypesDefines.TDS_SENSITIVITY:
						_columnInfo._typeName = "sensitivity";
						break;

					case TdsTypesDefines.TDS_BOUNDARY:
						_columnInfo._typeName = "boundary";
						break;

					case TdsTypesDefines.TDS_INTN:
						// Nullable ints are named by their length byte, using the same names as
						// the fixed-width int cases.
						switch (_columnInfo._length)
						{
							case 1:
								_columnInfo._typeName = "tinyint";
								break;

							case 2:
                                _columnInfo._typeName = "smallint";
								break;

						    case 4:
								_columnInfo._typeName = "int";
								break;

						    case 8:
								_columnInfo._typeName = "bigint";
								break;

							default:
								throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
                        }
						break;

                    case TdsTypesDefines.TDS_UINTN:
						switch (_columnInfo._length)
						{
							case 1:
								_columnInfo._typeName = "tinyint";
								break;

							case 2:
                                _columnInfo._typeName = "unsigned smallint";
								break;

						    case 4:
								_columnInfo._typeName = "unsigned int";
								break;

						    case 8:
								_columnInfo._typeName = "unsigned bigint";
								break;

							default:
								throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);

						}
						break;

					case TdsTypesDefines.TDS_INT1:
						_columnInfo._typeName = "tinyint";
						break;

					case TdsTypesDefines.TDS_BIT:
						_columnInfo._typeName = "bit";
						break;

					case TdsTypesDefines.TDS_INT2:
						_columnInfo._typeName = "smallint";
						break;

					case TdsTypesDefines.TDS_INT4:
						_columnInfo._typeName = "int";
						break;

                    case TdsTypesDefines.TDS_UINT2:
						_columnInfo._typeName = "unsigned smallint";
						break;

                    case TdsTypesDefines.TDS_UINT4:
						_columnInfo._typeName = "unsigned int";
						break;

					case TdsTypesDefines.TDS_INT8:
						_columnInfo._typeName = "bigint";
						break;

                    case TdsTypesDefines.TDS_UINT8:
                        _columnInfo._typeName = "unsigned bigint";
                        break;

				    case TdsTypesDefines.TDS_FLTN:
						switch (_columnInfo._length)
						{
							case 4:
								_columnInfo._typeName = "real";
								break;

							case 8:
								_columnInfo._typeName = "float";
								break;

							default:
								throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
						}
						break;

					case TdsTypesDefines.TDS_FLT4:
						_columnInfo._typeName = "real";
						break;

					case TdsTypesDefines.TDS_FLT8:
						_columnInfo._typeName = "float";
						break;

					case TdsTypesDefines.TDS_MONEY:
						_columnInfo._typeName = "money";
						break;

					case TdsTypesDefines.TDS_SHORTMONEY:
						_columnInfo._typeName = "smallmoney";
						break;

					case TdsTypesDefines.TDS_MONEYN:
						switch (_columnInfo._length)
						{
							case 4:
								_columnInfo._typeName = "smallmoney";
								break;

							case 8:
								_columnInfo._typeName = "money";
								break;

							default:
								throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
						}
						break;

					case TdsTypesDefines.TDS_NUMN:
						// User types 26 and 27 are named decimal. Every other numeric is named
						// numeric.
						if (_columnInfo._userType == 26 || _columnInfo._userType == 27)
						{
							_columnInfo._typeName = "decimal";
						}
						else
						{
							_columnInfo._typeName = "numeric";
						}
						break;

                    case TdsTypesDefines.TDS_DECN:
						_columnInfo._typeName = "decimal";
						break;

					case TdsTypesDefines.TDS_VARCHAR:
						// The user type picks the name; any user type not listed falls back to
						// varchar.
						if (_columnInfo._userType == 1)
						{
							_columnInfo._typeName = "char";
						}
						else if (_columnInfo._userType == 2)
						{
							_columnInfo._typeName = "varchar";
						}
						else if (_columnInfo._userType == 18)
						{
							_columnInfo._typeName = "sysname";
						}
						else if (_columnInfo._userType == 24)
						{
							_columnInfo._typeName = "nchar";
						}
						else if (_columnInfo._userType == 25)
						{
							_columnInfo._typeName = "nvarchar";
						}
						else
						{
							_columnInfo._typeName = "varchar";
						}
						break;

					case TdsTypesDefines.TDS_CHAR:
						_columnInfo._typeName = "char";
						break;

					case TdsTypesDefines.TDS_LONGCHAR:
						if (_columnInfo._userType == 60)
						{
							_columnInfo._typeName = "smallchar";
						}
						else if (_columnInfo._userType == 24)
						{
							_columnInfo._typeName = "nchar";
						}
						else if (_columnInfo._userType == 25)
						{
							_columnInfo._typeName = "nvarchar";
						}
						else
						{
							_columnInfo._typeName = "varchar";
						}
						break;

					case TdsTypesDefines.TDS_TEXT:
						_columnInfo._typeName = "text";
						break;

					case TdsTypesDefines.TDS_UNITEXT:
						_columnInfo._typeName = "unitext";
						break;

					case TdsTypesDefines.TDS_BIGDATETIMEN:
						_columnInfo._typeName = "bigdatetime";
						break;

					case TdsTypesDefines.TDS_BIGTIMEN:
						_columnInfo._typeName = "bigtime";
						break;

					case TdsTypesDefines.TDS_DATETIMN:
						// Length is checked before user type, unlike GetColumnSize. An 8-byte
						// value is named datetime even when its user type is 50 or 51.
						switch (_columnInfo._length)
						{
							case 4:
								if (_columnInfo._userType == 50)
								{
									_columnInfo._typeName = "date";
								}
								else if (_columnInfo._userType == 51)
								{
									_columnInfo._typeName = "time";
								}
                                else
								{
									_columnInfo._typeName = "smalldatetime";
								}
								break;

							case 8:
								_columnInfo._typeName = "datetime";
								break;

							default:
								throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection) null);
						}
						break;

					case TdsTypesDefines.TDS_DATETIME:
						_columnInfo._typeName = "datetime";
						break;

					case TdsTypesDefines.TDS_SHORTDATE:
						_columnInfo._typeName = "smalldatetime";
						break;

					case TdsTypesDefines.TDS_DATEN:
						_columnInfo._typeName = "date";
						break;

					case TdsTypesDefines.TDS_DATE:
						_columnInfo._typeName = "date";
						break;

					case TdsTypesDefines.TDS_TIME:
					case TdsTypesDefines.TDS_TIMEN:
						_columnInfo._typeName = "time";
						break;

					case TdsTypesDefines.TDS_BINARY:
						// User type 4 is named varbinary and user type 80 is named timestamp. Any
						// other binary is named binary.
						if (_columnInfo._userType == 4)
						{
							_columnInfo._typeName = "varbinary";
						}
                        else if (_columnInfo._userType == 80)
						{
							_columnInfo._typeName = "timestamp";
						}
						else
						{
							_columnInfo._typeName = "binary";
						}
						break;

					case TdsTypesDefines.TDS_VARBINARY:
						if (_columnInfo._userType == 3)
						{
							_columnInfo._typeName = "binary";
						}
                        else if (_columnInfo._userType == 80)
						{
							_columnInfo._typeName = "timestamp";
						}
						else
						{
							_columnInfo._typeName = "varbinary";
						}
						break;

					case TdsTypesDefines.TDS_LONGBINARY:
						// The user type picks the name. Any user type not listed is named binary.
						switch (_columnInfo._userType)
						{
							case 34:
								_columnInfo._typeName = "unichar";
								break;

							case 35:
								_columnInfo._typeName = "univarchar";
								break;

							case 55:
								_columnInfo._typeName = "serizlized class";
								break;

							case 56:
								_columnInfo._typeName = "serizlized object";
								break;

							case 59:
								_columnInfo._typeName = "smallbinary";
								break;

							default:
								_columnInfo._typeName = "binary";
								break;
						}
						break;

					case TdsTypesDefines.TDS_IMAGE:
						if (_columnInfo._userType == 36)
						{
							_columnInfo._typeName = "unitext";
						}
						else
						{
							_columnInfo._typeName = "image";
						}
						break;

					case TdsTypesDefines.TDS_BLOB:
						_columnInfo._typeName = "serialized object";
						break;										
				}
			}
			return _columnInfo._typeName;
		}
       
		public bool IsDataLong()
		{
            bool returnObj = false;
			
			// True only for blob, image, text and unitext: the same set for which GetMaxLength
			// always returns Int32.MaxValue.
			if (_columnInfo._type != TdsTypesDefines.TDS_BLOB && _columnInfo._type != TdsTypesDefines.TDS_IMAGE
                && _columnInfo._type != TdsTypesDefines.TDS_TEXT && _columnInfo._type != TdsTypesDefines.TDS_UNITEXT)
			{
				returnObj = false;
			}
			else
			{
				returnObj = true;
			}
			return returnObj;
		}

		/// <summary>
		/// Returns whether this column is hidden.
		/// </summary>
        /// <returns>true if the column is hidden</returns>
		public bool IsHidden()
		{
			return m_isHidden;
		}

		/// <summary>
		/// Returns whether this column is a ROW_VERSION.
		/// </summary>
		/// <returns>true if the column is a row version, otherwise false</returns>
		public bool IsRowVersion()
		{
			bool returnObj = false;
			
			// Either test is enough: a binary or varbinary column with user type 80 (named
			// timestamp by GetDataTypeName), or the TDS_ROW_VERSION bit in the status flags, where
			// the enum value is used as a bit mask.
			if ((
				(_columnInfo._type == TdsTypesDefines.TDS_VARBINARY || _columnInfo._type == TdsTypesDefines.TDS_BINARY) 
				&& _columnInfo._userType == 80)
				|| (m_status & (int)TdsTypesDefines.TDS_ROW_VERSION) != 0)
			{
				returnObj = true;
			}
			return returnObj;
		}
		/// <summary>
		/// Returns whether this column holds an indentity
		/// </summary>
		/// <returns>true if this column is an indentity, otherwise returns false</returns>
		public bool IsIdentity()
		{
			bool returnObj = false;
			
			// The TDS_ROW_IDENTITY enum value is used here as a bit mask over m_status.
			if ((m_status & (int)TdsTypesDefines.TDS_ROW_IDENTITY) != 0)
			{
				returnObj = true;
			}
			return returnObj;
		}
		
		/// <summary>
		/// True only when catalog, schema and table are all null or empty. In the older format
		/// ReadFmt never reads these fields, so every column read that way reports true here and
		/// IsUpdatable returns false.
		/// </summary>
		public bool IsExpression()
		{
			bool returnObj = false;
			
			if (_columnInfo._catalog == null || _columnInfo._catalog.Length == 0)
			{
				if (_columnInfo._schema == null || _columnInfo._schema.Length == 0)
				{
					if (_columnInfo._table == null || _columnInfo._table.Length == 0)
					{
						returnObj = true;
					}
				}
            }
			return returnObj;
		}

		/// <summary>
		/// Returns whether this column is aliased.
		/// </summary>
		/// <returns>Returns true if the column is aliased, otherwise false</returns>
		public bool IsAliased()
		{
			bool returnObj = false;
			
			// Aliased means a non-empty label that differs from the name under string.CompareTo.
			// For example, label "Total" with name "amount" gives true, and a label equal to the
			// name gives false.
			if (_columnInfo._label != null && _columnInfo._label.Length != 0)
			{
				if (_columnInfo._name == null)
				{
					returnObj = true;
				}
				else if (_columnInfo._name.CompareTo(_columnInfo._label) != 0)
				{
					returnObj = true;
				}
				else
				{
					returnObj = false;
				}
			}
			else
			{
				returnObj = false;
			}
			return returnObj;
		}

		/// <summary>
		/// Returns whether this column is a key
		/// </summary>
		/// <returns>true if it is a key, otherwise false</returns>
		public bool IsKey()
		{
			bool returnObj = false;
			
			// Tests the TDS_ROW_KEY bit of the status flags.
			if ((m_status & (int)TdsTypesDefines.TDS_ROW_KEY) != 0)
			{
				returnObj = true;
			}
			return returnObj;
		}

		/// <summary>
		/// Returns whether this colum data in it can be duplicated.
		/// </summary>
		/// <returns>true if its is unique, otherwise false</returns>
		public bool IsUnique()
		{
			// Uses the same user-type-80 binary test as IsRowVersion, or the identity bit. The
			// TDS_ROW_VERSION status bit alone does not make a column unique.
			if ((
				(_columnInfo._type == TdsTypesDefines.TDS_VARBINARY || _columnInfo._type == TdsTypesDefines.TDS_BINARY) 
				&& _columnInfo._userType == 80)
				|| IsIdentity())
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Returns whether this column is an indentity
		/// </summary>
		/// <returns>true if its is an identity, otherwise false</returns>
		public bool IsAutoIncrement()
		{
			bool returnObj = false;
			
			// Tests the same identity bit as IsIdentity, so the two methods always agree.
			if ((m_status & (int)TdsTypesDefines.TDS_ROW_IDENTITY) != 0)
			{
				returnObj = true;
			}
			return returnObj;
		}

		/// <summary>
		/// Returns whether the data in this column can be updated.
		/// </summary>
		/// <returns>true if its updatable, otherwise false</returns>
		public bool IsUpdatable()
		{
			bool returnObj = false;
			
			// Order matters: an expression column is never updatable, and neither is a
			// user-type-80 binary column, even if the updatable status bit is set. Only after both
			// checks does the TDS_ROW_UPDATABLE bit decide.
			if (IsExpression())
			{
				returnObj = false;
			}
			else
			{
				if ((_columnInfo._type == TdsTypesDefines.TDS_VARBINARY || _columnInfo._type == TdsTypesDefines.TDS_BINARY) && _columnInfo._userType == 80)
				{
					returnObj = false;
				}
				else if ((m_status & (int)TdsTypesDefines.TDS_ROW_UPDATABLE) != 0)
				{
					returnObj = true;
				}
			}
			return returnObj;
		}

		/// <summary>
		/// Returns whether the data is currency
		/// </summary>
		/// <returns>true if the column holds a money type, otherwise false</returns>
		public bool IsCurrency()
		{
			bool returnObj = false;
			
			// Decided by the TDS type rather than _sqlType, so a nullable money column counts
			// whatever its length.
			if (_columnInfo._type == TdsTypesDefines.TDS_MONEYN 
				|| _columnInfo._type == TdsTypesDefines.TDS_MONEY ||
				_columnInfo._type == TdsTypesDefines.TDS_SHORTMONEY)
			{
				returnObj = true;
			}
			return returnObj;
		}

		/// <summary>
		/// Returns whether the column data can be null or not.
		/// </summary>
		/// <returns>true if its nullable, otherwise false</returns>
		public bool IsNullable()
		{
			bool returnObj = false;
			
			// Tests the TDS_ROW_NULLALLOWED bit of the status flags.
			if ((m_status & (int)TdsTypesDefines.TDS_ROW_NULLALLOWED) != 0)
			{
				returnObj = true;
			}
			return returnObj;
		}

		/// <summary>
		/// Returns the scale of this column.
		/// </summary>
		/// <returns>The scale as an integer</returns>
		public int GetScale()
		{
			// _scale is read only for decimal, numeric, bigdatetime and bigtime. When it is not
			// positive, money types report 4; for example a TDS_MONEY column gives 4, and every
			// other type gives 0.
			if (_columnInfo._scale > 0)
			{
				return _columnInfo._scale;
			}
			else if (_columnInfo._sqlType == SqlTypesDefines.SQL_MONEY || _columnInfo._sqlType == SqlTypesDefines.SQL_SMALLMONEY)
			{
				return 4;
			}
			return 0;
		}

        /// <summary>
		/// Returns the precision of this column.
		/// </summary>
		/// <returns>the precision as an integer</returns>
		public int GetPrecision()
		{
			// Returns a fixed digit count per SQL type. Decimals return their precision byte, and
			// every type not listed, such as character and date types, returns 0.
			switch (_columnInfo._sqlType)
			{
				case SqlTypesDefines.SQL_TINYINT:
					return 3;
				case SqlTypesDefines.SQL_USMALLINT:
				case SqlTypesDefines.SQL_CODE_MINUTE:
					return 5;
				case SqlTypesDefines.SQL_UINTEGER:
				case SqlTypesDefines.SQL_CODE_HOUR:
					return 10;
				case SqlTypesDefines.SQL_UBIGINT:
				case SqlTypesDefines.SQL_BIGINT:
					// The TDS type, not the SQL type, decides between signed and unsigned. A
					// TDS_UINTN or TDS_UINT8 column gives 20; any other gives 19.
					if (_columnInfo._type == TdsTypesDefines.TDS_UINTN || _columnInfo._type == TdsTypesDefines.TDS_UINT8)
					{
						return 20;
					}
					return 19;
				case SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH:
					return 7;
				case SqlTypesDefines.SQL_CODE_SECOND:
					return 15;
				case SqlTypesDefines.SQL_CODE_DAY_TO_HOUR:
					return 15;
				case SqlTypesDefines.SQL_CODE_MONTH:
				case SqlTypesDefines.SQL_CODE_DAY:
					return _columnInfo._precision;
				case SqlTypesDefines.SQL_MONEY:
					// TDS_MONEY always has an 8-byte length from ReadFmt, so it gives 19. A 4-byte
					// TDS_MONEYN also maps to SQL_MONEY in GetSQLType, but gives 10 here.
					if (_columnInfo._length == 8)
					{
						return 19;
					}
					return 10;
				case SqlTypesDefines.SQL_SMALLMONEY:
					return 10;
			}
			return 0;
		}

		/// <summary>
		/// Returns the operator number of this column.
		/// </summary>
		/// <returns>Zero</returns>
		public virtual int GetOperatorNumber()
		{
			// The method is virtual, so a derived column type can override this base answer of 0.
			return 0;
		}
		
		#endregion
              
		#endregion		
	}
}
