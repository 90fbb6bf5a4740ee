namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Format of one result column as read from the row format token. A value type, so each
	/// ColumnMetaData holds its own copy.
	/// </summary>
	internal struct ColumnInfo
	{
		internal string _name;
		internal string _label;
		internal string _catalog;
		internal string _schema;
		internal string _table;
		internal string _typeName;
		internal string _className;
		internal string _imgTableName;
		internal string _locale;
		internal TdsTypesDefines _type;
		internal int _userType;
		internal int _length;
		internal int _dataLength;
		internal int _dataLengthSize;
		internal byte _precision;
		internal byte _scale;
		internal byte _blobType;
		internal byte _blobSerializeType;
		internal SqlTypesDefines _sqlType;
		internal CTypes _cType;
		internal bool _useAseDecimal;
	}
}
