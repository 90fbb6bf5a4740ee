/*
 * Holds the description of one result column and fills it from a column-format record read off the
 * server stream. ReadFmt is the entry point: it reads names, status bits, user type, wire type and
 * type-specific extras in wire order. It then derives m_sqlType with GetSQLType and, from that,
 * m_cType with GetDefaultCType, so those two calls must stay in that order and after the reads.
 * The other methods compute answers from the stored fields on demand: sizes, scale and precision
 * from the wire type and length, a type name cached in m_TypeName, and key, identity, nullable,
 * updatable and row-version flags from bits in m_status. Unknown or unsupported type codes raise
 * AseException with no connection attached.
 */
namespace Sybase.Data.AseClient
{
    using System;
    using System.Data.Common;

    internal class ColumnMetaData
    {
        /// <summary>
        /// Sentinel for a length that is not yet known; GetMaxLength compares m_length against -1
        /// to choose its fallback, so a stored -1 is always treated as unknown.
        /// </summary>
        private static int UninitializedNumericField = -1;
        /// <summary>
        /// Equal to int.MaxValue; reported as the maximum length of text, image, unitext and blob
        /// columns, and of long char and long binary columns whose length is unknown.
        /// </summary>
        private static int INT_MAX_VALUE = 2147483647;
        /// <summary>
        /// Fallback maximum length for char, varchar, binary and varbinary columns while m_length
        /// is still -1.
        /// </summary>
        private static int MAXTDSCHARLENGTH = 255;
        /// <summary>
        /// Column label from the extended row format; GetColumnName prefers it over m_Name, and
        /// IsAliased compares the two.
        /// </summary>
        public string m_Label = "";
        /// <summary>
        /// Catalog, schema and table are filled only from TDS_ROWFMT2 records; with any other
        /// format they keep their defaults, so IsExpression reports true and IsUpdatable false for
        /// a freshly built column.
        /// </summary>
        public string m_Catalog = "";
        public string m_Schema = "";
        public string m_Table = "";
        public string m_Name = "";
        /// <summary>
        /// Wire type code, read as a single byte in ReadFmt; nearly every method switches on it.
        /// </summary>
        public TdsTypesDefines m_type;
        /// <summary>
        /// Default client type, derived from m_sqlType as the last step of ReadFmt.
        /// </summary>
        public CTypes m_cType;
        /// <summary>
        /// Declared length: read from the stream when the type has a 1- or 4-byte length prefix,
        /// taken from GetMaxLength for fixed-size types, or fixed at 26 or 15 for the big datetime
        /// and big time types. GetSQLType and GetDataTypeName pick the width of INTN, UINTN, FLTN,
        /// MONEYN and DATETIMN from it.
        /// </summary>
        public int m_length = UninitializedNumericField;
        /// <summary>
        /// Precision and scale are read only for DECN and NUMN, and m_scale also for the big
        /// datetime and big time types; otherwise both stay 0.
        /// </summary>
        public byte m_precision;
        public byte m_scale;
        public object m_pValue;
        public int m_offset;
        /// <summary>
        /// Server user type code, read as a 4-byte int; it refines the wire type, for example
        /// telling char from varchar or binary from timestamp.
        /// </summary>
        public int m_userType;
        /// <summary>
        /// Set only when the wire type has no length prefix, to the same value as m_length;
        /// GetMaxLength uses it, when positive, for INTN, UINTN, MONEYN and DATETIMN.
        /// </summary>
        public int m_dataLength = UninitializedNumericField;
        /// <summary>
        /// Size in bytes of the length prefix (0, 1, 4 or 8) as given by GetLengthSize; for the big
        /// datetime and big time types ReadFmt replaces it with a byte read from the stream.
        /// </summary>
        public int m_dataLengthSize = UninitializedNumericField;
        /// <summary>
        /// SQL type chosen by GetSQLType; GetDefaultCType, GetScale and GetPrecision all switch on
        /// it.
        /// </summary>
        public SqlTypesDefines m_sqlType;
        /// <summary>
        /// Cache for GetDataTypeName: null means the name has not been computed yet.
        /// </summary>
        public string m_TypeName;
        /// <summary>
        /// Read only for TDS_BLOB columns, directly after the length step.
        /// </summary>
        public byte m_blobType;
        public byte m_blobSerializeType;
        /// <summary>
        /// Locale string, read for every column near the end of the format record; stays null when
        /// its length prefix is zero.
        /// </summary>
        public string m_Locale;
        /// <summary>
        /// Table name sent with text, image and unitext columns, behind a 2-byte length rather than
        /// the 1-byte length the other strings use.
        /// </summary>
        public string m_ImgTableName;
        public string m_ClassName; // For serialized object only
        /// <summary>
        /// Starts as true and is only read back, by IsHidden, in this class.
        /// </summary>
        public bool m_isHidden = true;
        /// <summary>
        /// Status bit map: 4 bytes in TDS_ROWFMT2 records, one byte otherwise. IsKey tests 0x2,
        /// IsRowVersion 0x4, IsUpdatable 0x10, IsNullable 0x20, and IsIdentity and IsAutoIncrement
        /// 0x40; in the one-byte form only the low eight bits can be set.
        /// </summary>
        public int m_status;

        /// <summary>
        /// Repeats the field defaults, empty strings and null optional names, so ReadFmt only has
        /// to overwrite what the stream sends with a non-zero length.
        /// </summary>
        public ColumnMetaData()
        {
            this.m_TypeName = null;
            this.m_Label = "";
            this.m_Schema = "";
            this.m_Table = "";
            this.m_Name = "";
            m_Locale = null;
            m_ImgTableName = null;
            m_ClassName = null;
        }

        /// <summary>
        /// Reads one column description strictly in wire order: a read added, dropped or moved
        /// shifts every later field of this column and of the columns after it. Strings carry a
        /// length prefix, and a zero prefix reads nothing and keeps the default. Only TDS_ROWFMT2
        /// carries label, catalog, schema and table, and a 4-byte status instead of a 1-byte one.
        /// An exception from GetLengthSize, GetSQLType or GetDefaultCType leaves the object partly
        /// filled.
        /// </summary>
        public virtual void ReadFmt(DataInputStreamBuffer inStream, TdsTypesDefines fmtType)
        {
            byte tmpByte;
            if (fmtType == TdsTypesDefines.TDS_ROWFMT2)
            {
                tmpByte = inStream.ReadByte();
                if (tmpByte > 0)
                    m_Label = inStream.ReadString(tmpByte);

                tmpByte = inStream.ReadByte();
                if (tmpByte > 0)
                    m_Catalog = inStream.ReadString(tmpByte);

                tmpByte = inStream.ReadByte();
                if (tmpByte > 0)
                    m_Schema = inStream.ReadString(tmpByte);

                tmpByte = inStream.ReadByte();
                if (tmpByte > 0)
                    m_Table = inStream.ReadString(tmpByte);
            }

            tmpByte = inStream.ReadByte();
            if (tmpByte > 0)
                m_Name = inStream.ReadString(tmpByte);

            if (fmtType == TdsTypesDefines.TDS_ROWFMT2)
                m_status = inStream.ReadInt();//extended temp table column status bit map 
            else
                m_status = inStream.ReadByte();

            m_userType = inStream.ReadInt();
            m_type = (TdsTypesDefines)inStream.ReadByte();
            // The prefix size decides how m_length is obtained below; GetLengthSize throws for
            // TDS_VOID and unknown codes before anything more is read.
            m_dataLengthSize = GetLengthSize(m_type);

            switch (m_dataLengthSize)
            {
                // Fixed-size types send no length, so both lengths come from GetMaxLength, which
                // already sees m_type; for example TDS_INT4 gives 4 and TDS_DATETIME gives 8.
                case 0:
                    m_length = m_dataLength = GetMaxLength();
                    break;
                // A 1-byte length covers char, varchar, binary, the nullable numerics and similar
                // types, so m_length is 0 to 255 here.
                case 1:
                    m_length = inStream.ReadByte();
                    break;
                // A size of 8, from the big datetime types, matches no case, so no length is read
                // here; the block further down handles those types.
                case 4:
                    m_length = inStream.ReadInt();
                    break;
            }

            // The blob type byte sits between the length and the later fields, so this read has to
            // come before the precision, table name and locale reads.
            if (m_type == TdsTypesDefines.TDS_BLOB)
            {
                m_blobType = inStream.ReadByte();
            }

            // Precision is sent before scale.
            if (m_type == TdsTypesDefines.TDS_DECN || m_type == TdsTypesDefines.TDS_NUMN)
            {
                m_precision = inStream.ReadByte();
                m_scale = inStream.ReadByte();
            }

            if (m_type == TdsTypesDefines.TDS_IMAGE || m_type == TdsTypesDefines.TDS_TEXT || m_type == TdsTypesDefines.TDS_UNITEXT)
            {
                // The -1 is only a placeholder, replaced at once by the 2-byte length read from
                // the stream.
                short tmpShort = -1;
                tmpShort = inStream.ReadShort();
                if (tmpShort > 0)
                    m_ImgTableName = inStream.ReadString(tmpShort);
            }

           // For these types the stream sends a length-size byte and a scale instead of a length,
           // and m_length is fixed by type: 26 for TDS_BIGDATETIMEN and 15 for TDS_BIGTIMEN.
           if (m_type == TdsTypesDefines.TDS_BIGDATETIMEN ||
                m_type == TdsTypesDefines.TDS_BIGTIMEN)
            {
                m_dataLengthSize = inStream.ReadByte();
                m_scale = inStream.ReadByte();

                if (m_type == TdsTypesDefines.TDS_BIGDATETIMEN)
                {
                    m_length = 26;
                }

                if (m_type == TdsTypesDefines.TDS_BIGTIMEN)
                {
                    m_length = 15;
                }
            }

            // The locale string comes for every type, after all type-specific fields.
            tmpByte = inStream.ReadByte();
            if (tmpByte > 0)
                m_Locale = inStream.ReadString(tmpByte);

            // Blob columns end with a class name after the locale.
            if (m_type == TdsTypesDefines.TDS_BLOB)
            {
                tmpByte = inStream.ReadByte();
                if (tmpByte > 0)
                {
                    m_ClassName = inStream.ReadString(tmpByte);
                }
            }

            // Runs only after all reads because it depends on m_type, m_length and m_userType;
            // GetDefaultCType has to follow it because it switches on the m_sqlType set here.
            m_sqlType = GetSQLType();

            m_cType = GetDefaultCType();
        }

        /// <summary>
        /// Returns the label when it is non-empty, else m_Name, so an aliased column is reported
        /// under its alias.
        /// </summary>
        public string GetColumnName()
        {
            if (m_Label != null && this.m_Label.Length > 0)
                return m_Label;

            return m_Name;
        }

        /// <summary>
        /// Maps a wire type to the size of its length prefix in a format record: 0 for fixed-size
        /// types, 1 or 4 for variable ones, 8 for the big datetime types. TDS_VOID throws
        /// unsupported capability, and any unlisted code throws bad response.
        /// </summary>
        public int GetLengthSize(TdsTypesDefines tdsType)
        {
            switch (tdsType)
            {
                case TdsTypesDefines.TDS_VOID:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection)null);
                default:
                    throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);

                // Fixed-size types, and TDS_BLOB, send no length; ReadFmt then takes their size
                // from GetMaxLength, which gives INT_MAX_VALUE for blobs.
                case TdsTypesDefines.TDS_BLOB:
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
                    return 0; // since the column info includes the length

                case TdsTypesDefines.TDS_VARBINARY:
                case TdsTypesDefines.TDS_INTN:
                case TdsTypesDefines.TDS_VARCHAR:
                case TdsTypesDefines.TDS_BINARY:
                case TdsTypesDefines.TDS_CHAR:
                case TdsTypesDefines.TDS_UINTN:
                case TdsTypesDefines.TDS_SENSITIVITY:
                case TdsTypesDefines.TDS_BOUNDARY:
                case TdsTypesDefines.TDS_DECN:
                case TdsTypesDefines.TDS_NUMN:
                case TdsTypesDefines.TDS_FLTN:
                case TdsTypesDefines.TDS_MONEYN:
                case TdsTypesDefines.TDS_DATETIMN:
                case TdsTypesDefines.TDS_DATEN:
                case TdsTypesDefines.TDS_TIMEN:
                    return 1;

                // Long and text-like types carry a 4-byte length.
                case TdsTypesDefines.TDS_IMAGE:
                case TdsTypesDefines.TDS_TEXT:
                case TdsTypesDefines.TDS_UNITEXT:
                case TdsTypesDefines.TDS_LONGCHAR:
                case TdsTypesDefines.TDS_LONGBINARY:
                    return 4;

                case TdsTypesDefines.TDS_INT8:
                    return 0;

                case TdsTypesDefines.TDS_BIGDATETIMEN:
                case TdsTypesDefines.TDS_BIGTIMEN:
                    return 8;
            }
        }

        /// <summary>
        /// Gives the maximum byte length of a value of m_type. Fixed types return their size, the
        /// nullable variants return m_dataLength when positive or else a default, and variable
        /// types return m_length unless it is still -1, then a per-type ceiling. TDS_VOID and
        /// unlisted codes throw.
        /// </summary>
        public int GetMaxLength()
        {
            switch (m_type)
            {
                case TdsTypesDefines.TDS_VOID:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection)null);
                default:
                    throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);

                // this is assumed since it is already included in ColInfo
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
                case TdsTypesDefines.TDS_SHORTMONEY:
                case TdsTypesDefines.TDS_DATEN:
                case TdsTypesDefines.TDS_TIMEN:
                    return 4;
                case TdsTypesDefines.TDS_MONEY:
                case TdsTypesDefines.TDS_DATETIME:
                case TdsTypesDefines.TDS_FLT8:
                case TdsTypesDefines.TDS_UINT8:
                case TdsTypesDefines.TDS_INT8:
                    return 8;

                // For example, with m_dataLength 2 the result is 2; with -1 or 0 it is 4.
                case TdsTypesDefines.TDS_INTN:
                case TdsTypesDefines.TDS_UINTN:
                    return (m_dataLength > 0) ? m_dataLength : 4;
                case TdsTypesDefines.TDS_MONEYN:
                case TdsTypesDefines.TDS_DATETIMN:
                    return (m_dataLength > 0) ? m_dataLength : 8;
                case TdsTypesDefines.TDS_FLTN:
                    return (m_dataLength > 0) ? m_dataLength : ((m_length > 0) ? m_length : 8);
                // For example, a varchar with m_length 40 gives 40; with m_length -1 it gives 255.
                case TdsTypesDefines.TDS_VARBINARY:
                case TdsTypesDefines.TDS_VARCHAR:
                case TdsTypesDefines.TDS_BINARY:
                case TdsTypesDefines.TDS_CHAR:
                    return (m_length != -1) ? m_length : MAXTDSCHARLENGTH;
                case TdsTypesDefines.TDS_SENSITIVITY:
                case TdsTypesDefines.TDS_BOUNDARY:
                    return 255;
                // The fallback of 33 applies only while m_length is -1.
                case TdsTypesDefines.TDS_DECN: 
                case TdsTypesDefines.TDS_NUMN:
                    return (m_length != -1) ? m_length : 33;
                // These unbounded types always report INT_MAX_VALUE, whatever m_length holds.
                case TdsTypesDefines.TDS_IMAGE:
                case TdsTypesDefines.TDS_TEXT:
                case TdsTypesDefines.TDS_BLOB:
                case TdsTypesDefines.TDS_UNITEXT:
                    return INT_MAX_VALUE;
                case TdsTypesDefines.TDS_LONGBINARY:
                case TdsTypesDefines.TDS_LONGCHAR:
                    return (m_length != -1) ? m_length : INT_MAX_VALUE;
            }
        }

        /// <summary>
        /// Gives the display size of the column: digits for exact numerics, character widths for
        /// money and date and time types, otherwise m_length. Unlike GetMaxLength it throws for no
        /// type.
        /// </summary>
        public int GetColumnSize()
        {
            switch (m_type)
            {
                // The default branch first catches the fixed date, time, money and datetime types
                // and returns their widths; every other type, integers and strings included,
                // returns m_length, for example 4 for TDS_INT4 or the declared length of a
                // varchar.
                default:

                    switch (m_type)
                    {
                        case TdsTypesDefines.TDS_DATE:
                            return 10;
                        case TdsTypesDefines.TDS_SHORTDATE:
                            return 16;
                        case TdsTypesDefines.TDS_TIME:
                            return 12;
                        case TdsTypesDefines.TDS_MONEY:
                            return 19;
                        case TdsTypesDefines.TDS_DATETIME:
                            return 23;
                    }

                    return m_length;

                // Exact numerics report their precision, so a decimal(10,2) column gives 10.
                case TdsTypesDefines.TDS_DECN:
                case TdsTypesDefines.TDS_NUMN:
                    return m_precision;
                case TdsTypesDefines.TDS_SHORTMONEY:
                    return 10;
                // MONEYN uses its 4- or 8-byte length to choose between 10 and 19.
                case TdsTypesDefines.TDS_MONEYN:
                    return (m_length == 4) ? 10 : 19;
                // The user type is checked before the length, so a nullable date or time reports
                // 10 or 12 whatever its length; otherwise length 4 gives 16 and any other length
                // 23.
                case TdsTypesDefines.TDS_DATETIMN:
                    if (m_userType == AseConstants.CDB_SQLTYPE_DATE)
                        return 10;
                    if (m_userType == AseConstants.CDB_SQLTYPE_TIME)
                        return 12;
                    return (m_length == 4) ? 16 : 23;
                case TdsTypesDefines.TDS_DATEN:
                    return 10;
                case TdsTypesDefines.TDS_TIMEN:
                    return 12;
            }
        }

        /// <summary>
        /// Same as GetColumnSize except for text, image and unitext, which report INT_MAX_VALUE
        /// instead of m_length.
        /// </summary>
        public int GetMaxColumnLength()
        {
            switch (m_type)
            {
                case TdsTypesDefines.TDS_TEXT:
                case TdsTypesDefines.TDS_IMAGE:
                case TdsTypesDefines.TDS_UNITEXT:
                    return INT_MAX_VALUE;
                default:
                    return GetColumnSize();
            }
        }

        /// <summary>
        /// Maps the wire type, refined by m_length or m_userType, to an SqlTypesDefines value.
        /// TDS_VOID and any unlisted code throw unsupported capability; the nullable integer and
        /// float switches throw bad response on widths they do not list.
        /// </summary>
        public SqlTypesDefines GetSQLType()
        {
            switch (m_type)
            {
                case TdsTypesDefines.TDS_VOID:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection)null);
                default:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection)null);

                case TdsTypesDefines.TDS_BIT:
                    return SqlTypesDefines.SQL_BIT;
                // Nullable integers take their SQL type from the byte width: 1, 2, 4 and 8 map to
                // the same values as TDS_INT1, TDS_INT2, TDS_INT4 and TDS_INT8, so m_length 4
                // gives SQL_CODE_HOUR.
                case TdsTypesDefines.TDS_INTN:
                    switch (this.m_length)
                    {
                        case 1:
                            return SqlTypesDefines.SQL_TINYINT;
                        case 2:
                            return SqlTypesDefines.SQL_CODE_MINUTE;
                        case 4:
                            return SqlTypesDefines.SQL_CODE_HOUR;
                        case 8:
                            return SqlTypesDefines.SQL_BIGINT;//SQL_BIGINT
                        default:
                            throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                    }
                // Width 1 gives SQL_TINYINT for unsigned too, the same as the signed case.
                case TdsTypesDefines.TDS_UINTN:
                    switch (this.m_length)
                    {
                        case 1:
                            return SqlTypesDefines.SQL_TINYINT;
                        case 2:
                            return SqlTypesDefines.SQL_USMALLINT;
                        case 4:
                            return SqlTypesDefines.SQL_UINTEGER;
                        case 8:
                            return SqlTypesDefines.SQL_UBIGINT;
                        default:
                            throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                    }
                case TdsTypesDefines.TDS_INT1:
                    return SqlTypesDefines.SQL_TINYINT;
                case TdsTypesDefines.TDS_INT2:
                    return SqlTypesDefines.SQL_CODE_MINUTE;
                case TdsTypesDefines.TDS_UINT2:
                    return SqlTypesDefines.SQL_USMALLINT;
                case TdsTypesDefines.TDS_INT4:
                    return SqlTypesDefines.SQL_CODE_HOUR;
                case TdsTypesDefines.TDS_UINT4:
                    return SqlTypesDefines.SQL_UINTEGER;
                case TdsTypesDefines.TDS_INT8:
                    return SqlTypesDefines.SQL_BIGINT;
                case TdsTypesDefines.TDS_UINT8:
                    return SqlTypesDefines.SQL_UBIGINT;
                // Widths 4 and 8 map like TDS_FLT4 and TDS_FLT8.
                case TdsTypesDefines.TDS_FLTN:
                    switch (this.m_length)
                    {
                        case 4:
                            return SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH;
                        case 8:
                            return SqlTypesDefines.SQL_CODE_DAY_TO_HOUR;
                        default:
                            throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                    }
                case TdsTypesDefines.TDS_FLT4:
                    return SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH;
                case TdsTypesDefines.TDS_FLT8:
                    return SqlTypesDefines.SQL_CODE_DAY_TO_HOUR;
                case TdsTypesDefines.TDS_MONEY:
                    return SqlTypesDefines.SQL_MONEY;
                case TdsTypesDefines.TDS_SHORTMONEY:
                    return SqlTypesDefines.SQL_SMALLMONEY;
                // MONEYN maps to SQL_MONEY at either width; GetPrecision later uses m_length to
                // return 10 for 4-byte values.
                case TdsTypesDefines.TDS_MONEYN:
                    return SqlTypesDefines.SQL_MONEY;
                // User type 26 gives the same SQL type as TDS_DECN, and any other user type gives
                // SQL_CODE_MONTH; both reach SQL_C_NUMERIC in GetDefaultCType.
                case TdsTypesDefines.TDS_NUMN:
                    return (this.m_userType == 26) ? SqlTypesDefines.SQL_CODE_DAY : SqlTypesDefines.SQL_CODE_MONTH;
                case TdsTypesDefines.TDS_DECN:
                    return SqlTypesDefines.SQL_CODE_DAY;
                case TdsTypesDefines.TDS_DATEN:
                    return SqlTypesDefines.SQL_TYPE_DATE;
                case TdsTypesDefines.TDS_DATE:
                    return SqlTypesDefines.SQL_TYPE_DATE;
                case TdsTypesDefines.TDS_TIMEN:
                    return SqlTypesDefines.SQL_TYPE_TIME;
                case TdsTypesDefines.TDS_TIME:
                    return SqlTypesDefines.SQL_TYPE_TIME;
                case TdsTypesDefines.TDS_DATETIMN:
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                // Char and nchar user types report SQL_CODE_YEAR like TDS_CHAR; every other user
                // type reports SQL_CODE_HOUR_TO_SECOND.
                case TdsTypesDefines.TDS_VARCHAR:
                    if (m_userType == AseConstants.CDB_SQLTYPE_CHAR || m_userType == AseConstants.CDB_SQLTYPE_NCHAR)
                        return SqlTypesDefines.SQL_CODE_YEAR;
                    return SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND;
                case TdsTypesDefines.TDS_CHAR:
                    return SqlTypesDefines.SQL_CODE_YEAR;
                // Same split as TDS_VARCHAR, with user type 60 also mapping to SQL_LONGVARCHAR;
                // the char check runs first.
                case TdsTypesDefines.TDS_LONGCHAR:
                    if (m_userType == AseConstants.CDB_SQLTYPE_CHAR || m_userType == AseConstants.CDB_SQLTYPE_NCHAR)
                        return SqlTypesDefines.SQL_CODE_YEAR;
                    if (m_userType == 60/*CDB_SQLTYPE_SMALLCHAR*/)
                        return SqlTypesDefines.SQL_LONGVARCHAR;
                    return SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND;
                case TdsTypesDefines.TDS_TEXT:
                    return SqlTypesDefines.SQL_LONGVARCHAR;
                case TdsTypesDefines.TDS_UNITEXT:
                    return SqlTypesDefines.SQL_WLONGVARCHAR;
                case TdsTypesDefines.TDS_DATETIME:
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                case TdsTypesDefines.TDS_SHORTDATE:
                    return SqlTypesDefines.SQL_SMALLDATETIME;
                // On the two binary wire types the user type can flip the fixed or variable
                // choice: 3 on TDS_VARBINARY gives SQL_BINARY, and 4 on TDS_BINARY gives
                // SQL_VARBINARY.
                case TdsTypesDefines.TDS_VARBINARY:
                    return (this.m_userType == 3) ? SqlTypesDefines.SQL_BINARY : SqlTypesDefines.SQL_VARBINARY;
                case TdsTypesDefines.TDS_BINARY:
                    return (this.m_userType == 4) ? SqlTypesDefines.SQL_VARBINARY : SqlTypesDefines.SQL_BINARY;
                // User type 36 reports image data as SQL_WLONGVARCHAR; all others as
                // SQL_LONGVARBINARY.
                case TdsTypesDefines.TDS_IMAGE:
                    return (m_userType == 36) ? SqlTypesDefines.SQL_WLONGVARCHAR : SqlTypesDefines.SQL_LONGVARBINARY;
                case TdsTypesDefines.TDS_BLOB:
                    return SqlTypesDefines.SQL_LONGVARBINARY;
                // Both big types map to SQL_TYPE_TIMESTAMP and so to SQL_C_TYPE_TIMESTAMP.
                case TdsTypesDefines.TDS_BIGDATETIMEN:
                case TdsTypesDefines.TDS_BIGTIMEN:
                    return SqlTypesDefines.SQL_TYPE_TIMESTAMP;
                // Long binary carries the unichar and univarchar user types, which become
                // SQL_WCHAR and SQL_WVARCHAR; everything else stays SQL_LONGVARBINARY.
                case TdsTypesDefines.TDS_LONGBINARY:
                    switch (this.m_userType)
                    {
                        case AseConstants.CDB_SQLTYPE_UNICHAR:
                            return SqlTypesDefines.SQL_WCHAR;
                        case AseConstants.CDB_SQLTYPE_UNIVARCHAR:
                            return SqlTypesDefines.SQL_WVARCHAR;
                        default:
                            return SqlTypesDefines.SQL_LONGVARBINARY;
                    }
            }
        }

        /// <summary>
        /// Maps m_sqlType, not m_type, to a client type, so its result only means something once
        /// GetSQLType has run. Every character type, narrow or wide, comes back as SQL_C_WCHAR,
        /// money and exact numerics as SQL_C_NUMERIC, and every date and time SQL type except
        /// SQL_TYPE_DATE as SQL_C_TYPE_TIMESTAMP. Any SQL type not listed throws unsupported
        /// capability.
        /// </summary>
        public CTypes GetDefaultCType()
        {
            switch (m_sqlType)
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
                case SqlTypesDefines.SQL_NVARCHAR:
                case SqlTypesDefines.SQL_NCHAR:
                case SqlTypesDefines.SQL_CODE_YEAR:
                case SqlTypesDefines.SQL_CODE_HOUR_TO_SECOND:
                    return CTypes.SQL_C_WCHAR;
                case SqlTypesDefines.SQL_WLONGVARCHAR:
                    return CTypes.SQL_C_WCHAR;
                case SqlTypesDefines.SQL_WVARCHAR:
                case SqlTypesDefines.SQL_WCHAR:
                    return CTypes.SQL_C_WCHAR; // Sybase driver returns unicode char
                case SqlTypesDefines.SQL_SMALLMONEY:
                case SqlTypesDefines.SQL_MONEY:
                case SqlTypesDefines.SQL_CODE_MONTH:
                case SqlTypesDefines.SQL_CODE_DAY:
                    return CTypes.SQL_C_NUMERIC;
                case SqlTypesDefines.SQL_TYPE_DATE:
                    return CTypes.SQL_C_TYPE_DATE;
                case SqlTypesDefines.SQL_SMALLDATETIME:
                case SqlTypesDefines.SQL_CODE_DAY_TO_MINUTE:
                case SqlTypesDefines.SQL_TYPE_TIME:
                case SqlTypesDefines.SQL_TYPE_TIMESTAMP:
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
                default:
                    throw new AseException(DriverMsgNumber.ERR_UNSUPPORTED_CAPABILITY, (AseConnection)null);
            }
        }

        /// <summary>
        /// Returns a lowercase type name and caches it in m_TypeName, so only the first call does
        /// the work; later calls return the cached value even if m_type or m_userType has changed
        /// since. Widths not listed for nullable integer, float, money or datetime throw before
        /// anything is cached, so the next call tries again. Codes without a case get an empty
        /// string, which is cached like any other name.
        /// </summary>
        public string GetDataTypeName()
        {
            if (this.m_TypeName == null)
                switch (m_type)
                {
                    case TdsTypesDefines.TDS_VOID:
                        this.m_TypeName = "void(unknown)";
                        break;
                    case TdsTypesDefines.TDS_BIT:
                        this.m_TypeName = "bit";
                        break;
                    // As in GetSQLType, the width picks the name; m_length 8 gives bigint.
                    case TdsTypesDefines.TDS_INTN:
                        switch (this.m_length)
                        {
                            case 1:
                                this.m_TypeName = "tinyint";
                                break;
                            case 2:
                                this.m_TypeName = "smallint";
                                break;
                            case 4:
                                this.m_TypeName = "int";
                                break;
                            case 8:
                                this.m_TypeName = "bigint";
                                break;
                            default:
                                throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                        }

                        break;
                    case TdsTypesDefines.TDS_UINTN:
                        switch (this.m_length)
                        {
                            case 1:
                                this.m_TypeName = "tinyint";
                                break;
                            case 2:
                                this.m_TypeName = "unsigned smallint";
                                break;
                            case 4:
                                this.m_TypeName = "unsigned int";
                                break;
                            case 8:
                                this.m_TypeName = "unsigned bigint";
                                break;
                            default:
                                throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                        }
                        break;
                    case TdsTypesDefines.TDS_INT1:
                        this.m_TypeName = "tinyint";
                        break;
                    case TdsTypesDefines.TDS_INT2:
                        this.m_TypeName = "smallint";
                        break;
                    case TdsTypesDefines.TDS_INT4:
                        this.m_TypeName = "int";
                        break;
                    case TdsTypesDefines.TDS_UINT2:
                        this.m_TypeName = "unsigned smallint";
                        break;
                    case TdsTypesDefines.TDS_UINT4:
                        this.m_TypeName = "unsigned int";
                        break;
                    case TdsTypesDefines.TDS_UINT8:
                        this.m_TypeName = "unsigned bigint";
                        break;
                    case TdsTypesDefines.TDS_FLTN:
                        switch (this.m_length)
                        {
                            case 4:
                                this.m_TypeName = "real";
                                break;
                            case 8:
                                this.m_TypeName = "float";
                                break;
                            default:
                                throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                        }
                        break;
                    case TdsTypesDefines.TDS_FLT4:
                        this.m_TypeName = "real";
                        break;
                    case TdsTypesDefines.TDS_FLT8:
                        this.m_TypeName = "float";
                        break;
                    case TdsTypesDefines.TDS_MONEY:
                        this.m_TypeName = "money";
                        break;
                    case TdsTypesDefines.TDS_SHORTMONEY:
                        this.m_TypeName = "smallmoney";
                        break;
                    case TdsTypesDefines.TDS_MONEYN:
                        switch (this.m_length)
                        {
                            case 4:
                                this.m_TypeName = "smallmoney";
                                break;
                            case 8:
                                this.m_TypeName = "money";
                                break;
                            default:
                                throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                        }
                        break;
                    // User types 26 and 27 name the column decimal; every other user type gives
                    // numeric.
                    case TdsTypesDefines.TDS_NUMN:
                        if (this.m_userType == 26 || this.m_userType == 27)
                        {
                            this.m_TypeName = "decimal";
                        }
                        else
                        {
                            this.m_TypeName = "numeric";
                        }
                        break;
                    case TdsTypesDefines.TDS_DECN:
                        this.m_TypeName = "decimal";
                        break;
                    // The user type chooses among char, varchar, sysname, nchar and nvarchar; user
                    // types not listed fall back to varchar.
                    case TdsTypesDefines.TDS_VARCHAR:
                        if (this.m_userType == AseConstants.CDB_SQLTYPE_CHAR)
                        {
                            this.m_TypeName = "char";
                        }
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_VARCHAR)
                        {
                            this.m_TypeName = "varchar";
                        }
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_SYSNAME)
                        {
                            this.m_TypeName = "sysname";
                        }
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_NCHAR)
                        {
                            this.m_TypeName = "nchar";
                        }
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_NVARCHAR)
                        {
                            this.m_TypeName = "nvarchar";
                        }
                        else
                        {
                            this.m_TypeName = "varchar";
                        }
                        break;
                    case TdsTypesDefines.TDS_CHAR:
                        this.m_TypeName = "char";
                        break;
                    // User type 60 is checked first; char user types are not singled out here and
                    // end up as varchar.
                    case TdsTypesDefines.TDS_LONGCHAR:
                        if (m_userType == 60/*CDB_SQLTYPE_SMALLCHAR*/)
                            this.m_TypeName = "smallchar";
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_NCHAR)
                        {
                            this.m_TypeName = "nchar";
                        }
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_NVARCHAR)
                        {
                            this.m_TypeName = "nvarchar";
                        }
                        else
                        {
                            this.m_TypeName = "varchar";
                        }
                        break;
                    case TdsTypesDefines.TDS_TEXT:
                        this.m_TypeName = "text";
                        break;
                    case TdsTypesDefines.TDS_UNITEXT:
                        this.m_TypeName = "unitext";
                        break;
                    case TdsTypesDefines.TDS_DATETIME:
                        this.m_TypeName = "datetime";
                        break;
                    case TdsTypesDefines.TDS_SHORTDATE:
                        this.m_TypeName = "smalldatetime";
                        break;
                    // For 4-byte values the user type separates date and time from smalldatetime;
                    // 8 bytes always gives datetime.
                    case TdsTypesDefines.TDS_DATETIMN:
                        switch (this.m_length)
                        {
                            case 4:
                                if (this.m_userType == AseConstants.CDB_SQLTYPE_DATE)
                                    this.m_TypeName = "date";
                                else if (this.m_userType == AseConstants.CDB_SQLTYPE_TIME)
                                    this.m_TypeName = "time";
                                else
                                    this.m_TypeName = "smalldatetime";
                                break;
                            case 8:
                                this.m_TypeName = "datetime";
                                break;
                            default:
                                throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, (AseConnection)null);
                        }
                        break;
                    case TdsTypesDefines.TDS_DATE:
                        this.m_TypeName = "date";
                        break;
                    case TdsTypesDefines.TDS_DATEN:
                        this.m_TypeName = "date";
                        break;
                    case TdsTypesDefines.TDS_TIMEN:
                        this.m_TypeName = "time";
                        break;
                    case TdsTypesDefines.TDS_TIME:
                        this.m_TypeName = "time";
                        break;
                    // The timestamp user type is named timestamp on both binary wire types, the
                    // same condition IsRowVersion, IsUnique and IsUpdatable test.
                    case TdsTypesDefines.TDS_VARBINARY:
                        if (this.m_userType == AseConstants.CDB_SQLTYPE_BINARY)
                            this.m_TypeName = "binary";
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_TIMESTAMP)
                            this.m_TypeName = "timestamp";
                        else
                            this.m_TypeName = "varbinary";
                        break;
                    case TdsTypesDefines.TDS_BINARY:
                        if (this.m_userType == AseConstants.CDB_SQLTYPE_VARBINARY)
                            this.m_TypeName = "varbinary";
                        else if (this.m_userType == AseConstants.CDB_SQLTYPE_TIMESTAMP)
                            this.m_TypeName = "timestamp";
                        else
                            this.m_TypeName = "binary";
                        break;
                    // Image columns with the unitext user type are named unitext, like the
                    // separate TDS_UNITEXT case.
                    case TdsTypesDefines.TDS_IMAGE:
                        if (this.m_userType == AseConstants.CDB_SQLTYPE_UNITEXT)
                            this.m_TypeName = "unitext";
                        else
                            this.m_TypeName = "image";
                        break;
                    case TdsTypesDefines.TDS_BLOB:
                        this.m_TypeName = "serialized object";
                        break;
                    case TdsTypesDefines.TDS_INT8:
                        this.m_TypeName = "bigint";
                        break;
                    // The name comes from the user type; anything not listed is binary.
                    case TdsTypesDefines.TDS_LONGBINARY:
                        switch (this.m_userType)
                        {
                            case AseConstants.CDB_SQLTYPE_UNICHAR:
                                m_TypeName = "unichar";
                                break;
                            case AseConstants.CDB_SQLTYPE_UNIVARCHAR:
                                m_TypeName = "univarchar";
                                break;
                            case AseConstants.CDB_SQLTYPE_JAVA_SER:
                                m_TypeName = "serizlized class";
                                break;
                            case AseConstants.CDB_SQLTYPE_JAVA_OBJECT:
                                m_TypeName = "serizlized object";
                                break;
                            case AseConstants.CDB_SQLTYPE_SMALLBINARY:
                                m_TypeName = "smallbinary";
                                break;
                            default:
                                m_TypeName = "binary";
                                break;
                        }
                        break;
                    case TdsTypesDefines.TDS_SENSITIVITY:
                        this.m_TypeName = "sensitivity";
                        break;
                    case TdsTypesDefines.TDS_BOUNDARY:
                        this.m_TypeName = "boundary";
                        break;
                    case TdsTypesDefines.TDS_BIGDATETIMEN:
                        this.m_TypeName = "bigtimename";
                        break;
                    default:
                        this.m_TypeName = "";
                        break;
                }
            // Never null on return: when the cache is empty, every path that does not throw
            // assigns a string.
            return this.m_TypeName;
        }

        /// <summary>
        /// True for blob, image, text and unitext, the four types GetMaxLength reports as
        /// INT_MAX_VALUE without looking at m_length.
        /// </summary>
        public bool IsDataLong()
        {
            bool retValue = false;

            if (m_type == TdsTypesDefines.TDS_BLOB ||
                m_type == TdsTypesDefines.TDS_IMAGE ||
                m_type == TdsTypesDefines.TDS_TEXT ||
                m_type == TdsTypesDefines.TDS_UNITEXT)
            {
                retValue = true;
            }
            else
            {
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Returns m_isHidden, which starts as true.
        /// </summary>
        public bool IsHidden()
        {
            return m_isHidden;
        }

        /// <summary>
        /// True for binary or varbinary columns with the timestamp user type, or when status bit
        /// 0x4 is set; either condition alone is enough.
        /// </summary>
        public bool IsRowVersion()
        {
            bool retValue = false;
            if (((m_type == TdsTypesDefines.TDS_VARBINARY ||
                m_type == TdsTypesDefines.TDS_BINARY) && m_userType == AseConstants.CDB_SQLTYPE_TIMESTAMP)
                || ((m_status & 0x4/*W_STAT_VERSION*/) == 0x4))
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// IsAutoIncrement tests the same 0x40 status bit, so the two methods always agree.
        /// </summary>
        public bool IsIdentity()
        {
            bool retValue = false;
            if ((m_status & 0x40/*W_STAT_IDENTITY*/) == 0x40)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// True only when catalog, schema and table are all null or empty, which holds for a
        /// freshly built column after any format other than TDS_ROWFMT2, since those fields are not
        /// read then.
        /// </summary>
        public bool IsExpression()
        {
            bool retValue = false;
            if ((m_Catalog == null || m_Catalog.Length == 0) &&
                (m_Schema == null || m_Schema.Length == 0) &&
                (m_Table == null || m_Table.Length == 0))
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// A non-empty label counts as an alias when m_Name is null or differs from it.
        /// String.CompareTo compares with the current culture and tells case apart, so a label
        /// differing from the name only in case also counts as an alias.
        /// </summary>
        public bool IsAliased()
        {
            bool retValue = false;
            if (m_Label != null && m_Label.Length > 0) //contains column label
            {
                if (m_Name == null) // no ColumnName
                {
                    retValue = true; // so Label is an alias
                }
                else if (m_Name.CompareTo(m_Label) != 0) // Label is different from ColumnName
                {
                    retValue = true; // so Label is an alias
                }
                else
                {
                    retValue = false; // label is same as column name
                }
            }
            else
            {
                retValue = false; // is not aliased..no column label found
            }

            return retValue;
        }

        /// <summary>
        /// Reads status bit 0x2 only.
        /// </summary>
        public bool IsKey()
        {
            bool retValue = false;
            if ((m_status & 0x2/*W_STAT_KEY*/) == 0x2)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Reports uniqueness for timestamp-typed binary columns and identity columns; the key bit
        /// is not consulted, so a key column is not unique here unless one of those holds.
        /// </summary>
        public bool IsUnique()
        {
            if (((m_type == TdsTypesDefines.TDS_VARBINARY ||
                m_type == TdsTypesDefines.TDS_BINARY) && m_userType == AseConstants.CDB_SQLTYPE_TIMESTAMP)
                || IsIdentity())
            {
                return true;
            }
            return false;
        }

        public bool IsAutoIncrement()
        {
            bool retValue = false;
            if ((m_status & 0x40/*W_STAT_IDENTITY*/) == 0x40)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// The checks run in order: a column with no source table, or a timestamp-typed binary
        /// column, is never updatable whatever the status says; otherwise status bit 0x10 decides.
        /// </summary>
        public bool IsUpdatable()
        {
            bool retValue = false;
            if (IsExpression())
            {
                retValue = false;
            }
            else if (((m_type == TdsTypesDefines.TDS_VARBINARY ||
                m_type == TdsTypesDefines.TDS_BINARY) && m_userType == AseConstants.CDB_SQLTYPE_TIMESTAMP))
            {
                retValue = false;
            }
            else if ((m_status & 0x10/*W_STAT_UPDATABLE*/) == 0x10)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Matches all three money wire types, whatever m_length holds.
        /// </summary>
        public bool IsCurrency()
        {
            bool retValue = false;
            if (m_type == TdsTypesDefines.TDS_MONEYN ||
                m_type == TdsTypesDefines.TDS_MONEY ||
                m_type == TdsTypesDefines.TDS_SHORTMONEY)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Reads status bit 0x20; with it clear the column is reported as not nullable.
        /// </summary>
        public bool IsNullable()
        {
            bool retValue = false;
            if ((m_status & 0x20/*W_STAT_NULLABLE*/) == 0x20)
            {
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// m_scale is read only for exact numerics and the big datetime and big time types. When it
        /// is 0, money and small money columns report 4 and every other type 0.
        /// </summary>
        public int GetScale()
        {
            if (m_scale > 0) return m_scale;
            else if (m_sqlType == SqlTypesDefines.SQL_MONEY ||
                     m_sqlType == SqlTypesDefines.SQL_SMALLMONEY)
                return 4; // ODBC MONEY type is always this value 
            return 0;
        }

        /// <summary>
        /// Digits of precision for each SQL type; types not listed, such as strings, dates and
        /// binary, report 0.
        /// </summary>
        public int GetPrecision()
        {
            switch (m_sqlType)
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
                    // Signed and unsigned 64-bit share this case, so the wire type decides:
                    // TDS_UINTN or TDS_UINT8 gives 20, any other 19. A 1-byte TDS_UINTN maps to
                    // SQL_TINYINT and gets 3 from the first case.
                    return (m_type == TdsTypesDefines.TDS_UINTN || m_type == TdsTypesDefines.TDS_UINT8) ? 20 : 19;
                case SqlTypesDefines.SQL_CODE_YEAR_TO_MONTH:
                    return 7;
                case SqlTypesDefines.SQL_CODE_SECOND:
                    return 15;
                case SqlTypesDefines.SQL_CODE_DAY_TO_HOUR:
                    return 15;
                case SqlTypesDefines.SQL_CODE_MONTH:
                case SqlTypesDefines.SQL_CODE_DAY:
                    return m_precision;
                case SqlTypesDefines.SQL_MONEY:
                    // GetSQLType maps MONEYN of either width to SQL_MONEY, so m_length separates
                    // them: 8 bytes gives 19, and a 4-byte MONEYN gives 10.
                    return (m_length == 8) ? 19 : 10;
                case SqlTypesDefines.SQL_SMALLMONEY:
                    return 10;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 in this class; because it is virtual, a derived class can return its own
        /// number.
        /// </summary>
        public virtual int GetOperatorNumber()
        {
            return 0;
        }
    }
}
