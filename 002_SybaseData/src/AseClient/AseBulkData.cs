using System;
namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Holds one column value and its metadata while rows are buffered for bulk loading.
	/// </summary>
	internal sealed class AseBulkData
	{
		public long len;	
		public long columnlen;
		public object Data;
		public object defaultData;
		public AseDbType cType;
		public bool isNull;
		public bool fixedData;
		/// <summary>
		/// Indicate is the column an autoincrement column
		/// </summary>
		public bool isAutoincrement;

		/// <summary>
		/// Column scale
		/// </summary>
		public int Scale;

		/// <summary>
		/// Column precision
		/// </summary>
		public int Precision;
		
		/// <summary>
		/// Column name
		/// </summary>
		public String columnName;
		
		/// <summary>
		/// Basic constructor which initialize default value for bulk sturcture.
		/// </summary>
		public AseBulkData()
		{
			len = 0;
			columnlen = 0;
			Data = null;
			// Unsupported marks a column whose type has not yet been assigned.
			cType = AseDbType.Unsupported;
			isNull = false;
			fixedData = false;
			isAutoincrement = false;
			Scale = 0;
			Precision = 0;
			// Empty name rather than null, so string operations on an unset column do not throw.
			columnName = "";
			defaultData = null;
		}
	}
}
