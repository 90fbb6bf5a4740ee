/*
 * Maps CTypes codes to the .NET Type that holds their values, using a fixed table that is scanned
 * in order. GetTypeFromCType returns the Type of the first matching entry and throws
 * NotSupportedException for any code the table lacks.
 */
using System;
namespace Sybase.Data.AseClient
{
	internal struct CTypeMap
	{
		public CTypes cType;
		public Type type;

		public CTypeMap(CTypes cType, Type type)
		{
			this.cType = cType;
			this.type = type;
		}

		/// <summary>
		/// Several codes share one Type: all six date, time and timestamp codes give DateTime,
		/// SQL_C_CHAR and SQL_C_WCHAR both give string, and SQL_C_TINYINT and SQL_C_UTINYINT both
		/// give byte.
		/// </summary>
		static CTypeMap[] CType2TypeMap = {
							  new CTypeMap(CTypes.SQL_C_SLONG, typeof(int)),
							  new CTypeMap(CTypes.SQL_C_LONG, typeof(int)),
							  new CTypeMap(CTypes.SQL_C_ULONG, typeof(UInt32)),
							  new CTypeMap(CTypes.SQL_C_SSHORT, typeof(Int16)),
							  new CTypeMap(CTypes.SQL_C_SHORT, typeof(Int16)),
							  new CTypeMap(CTypes.SQL_C_USHORT, typeof(UInt16)),
							  new CTypeMap(CTypes.SQL_C_SBIGINT, typeof(Int64)),
							  new CTypeMap(CTypes.SQL_C_UBIGINT, typeof(UInt64)),
							  new CTypeMap(CTypes.SQL_C_TINYINT, typeof(byte)),
							  new CTypeMap(CTypes.SQL_C_STINYINT, typeof(sbyte)),
							  new CTypeMap(CTypes.SQL_C_UTINYINT, typeof(byte)),
							  new CTypeMap(CTypes.SQL_C_BIT, typeof(bool)),
							  new CTypeMap(CTypes.SQL_C_FLOAT, typeof(float)),
							  new CTypeMap(CTypes.SQL_C_DOUBLE, typeof(double)),
							  new CTypeMap(CTypes.SQL_C_CHAR, typeof(string)),
							  new CTypeMap(CTypes.SQL_C_ASEDECIMAL, typeof(AseDecimal)),
							  new CTypeMap(CTypes.SQL_C_NUMERIC, typeof(Decimal)),
							  new CTypeMap(CTypes.SQL_C_DATE, typeof(DateTime)),
							  new CTypeMap(CTypes.SQL_C_TIME, typeof(DateTime)),
							  new CTypeMap(CTypes.SQL_C_TYPE_DATE, typeof(DateTime)),
							  new CTypeMap(CTypes.SQL_C_TYPE_TIME, typeof(DateTime)),
							  new CTypeMap(CTypes.SQL_C_TIMESTAMP, typeof(DateTime)),
							  new CTypeMap(CTypes.SQL_C_TYPE_TIMESTAMP, typeof(DateTime)),
							  new CTypeMap(CTypes.SQL_C_BINARY, typeof(Byte[])),
							  new CTypeMap(CTypes.SQL_C_WCHAR, typeof(string)),
						  };

		/// <summary>
		/// The linear scan stops at the first match, so SQL_C_STINYINT yields sbyte. A code with no
		/// entry throws with its enum name appended to the message, and since Enum.GetName returns
		/// null for an unnamed value, only the prefix is left.
		/// </summary>
		internal static Type GetTypeFromCType(CTypes cType)
		{
			foreach (CTypeMap cm in CType2TypeMap)
			{
				if (cm.cType == cType)
				{
					return cm.type;
				}
			}
			throw new NotSupportedException("AseDataReader.GetDataTypeName: " + Enum.GetName(typeof(CTypes), cType));
		}
	}
}
