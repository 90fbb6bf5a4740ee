/*
 * Pairs an SQL type-name string with an AseDbType value.
 */
namespace Sybase.Data.AseClient
{
	internal struct SQLStrAseEnuMap
	{
		public string sqlString;
		public AseDbType aseDbType;

		public SQLStrAseEnuMap(string sqlString, AseDbType aseDbType)
		{
			this.sqlString = sqlString;
			this.aseDbType = aseDbType;
		}
	}
}
