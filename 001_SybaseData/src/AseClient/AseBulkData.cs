/*
 * Carries one column of a row being bulk-loaded: its value, AseDbType and sizes. The bulk encoder
 * reads fixedData and cType to choose how to write it, and compares len with columnlen to pad
 * fixed-width Char and Binary values.
 */
using System;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Summary description for AseBulkData.
	/// </summary>
	sealed internal class AseBulkData
	{
		public long		len;
		public long		columnlen;
		public System.Object	Data;
		public System.Object    defaultData;
		public AseDbType		cType;
		public bool		isNull;
		public bool		fixedData;
		public bool     isAutoincrement;
		public int		Scale;
		public int		Precision;
		public string   columnName;

		public	AseBulkData()
		{
			len				= 0;
			columnlen		= 0;
			Data		    = null;
			cType			= AseDbType.Unsupported;
			isNull		    = false;
			fixedData	    = false;
			isAutoincrement = false;
			Scale			= 0;
			Precision		= 0;
			columnName      = "";
			defaultData     = null; 
		}


	
	}
}
