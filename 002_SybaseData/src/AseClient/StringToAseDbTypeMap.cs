/*
 * Translates server type names, given as text, into AseDbType values through a fixed table of name
 * and type pairs. GetAseDbTypeFromString scans the table from the top and returns the type of the
 * first pair whose name equals the input. When no pair matches it returns AseDbType.Unsupported,
 * so an unknown name never throws.
 */
namespace Sybase.Data.AseClient
{
	internal struct StringToAseDbTypeMap
	{
		public string sqlTypeName;
		public AseDbType aseType;

		/// <summary>
		/// The AseDbType comes first and the name second, the reverse of the field order above,
		/// which is why each table entry reads type and then name.
		/// </summary>
		public StringToAseDbTypeMap(AseDbType aseType, string sqlTypeName)
		{
			this.sqlTypeName = sqlTypeName;
			this.aseType = aseType;
		}

		/// <summary>
		/// Every name is lower-case, and several names map to one type: "datetime" and
		/// "bigdatetime" both give DateTime, "text" and "longvarchar" both give Text, and "float"
		/// gives Double rather than Real.
		/// </summary>
		static StringToAseDbTypeMap[] String2AseDbTypeMap = {
									new StringToAseDbTypeMap(AseDbType.Binary,"binary"),
									new StringToAseDbTypeMap(AseDbType.Bit,"bit"),
									new StringToAseDbTypeMap(AseDbType.Char,"char"),
									new StringToAseDbTypeMap(AseDbType.Date,"date"),
									new StringToAseDbTypeMap(AseDbType.DateTime,"datetime"),
									new StringToAseDbTypeMap(AseDbType.Decimal,"decimal"),
									new StringToAseDbTypeMap(AseDbType.Double,"float"),
									new StringToAseDbTypeMap(AseDbType.Real,"real"),
									new StringToAseDbTypeMap(AseDbType.Integer,"int"),
									new StringToAseDbTypeMap(AseDbType.Image,"image"),
									new StringToAseDbTypeMap(AseDbType.Money,"money"),
									new StringToAseDbTypeMap(AseDbType.Numeric,"numeric"),
									new StringToAseDbTypeMap(AseDbType.NChar,"nchar"),
									new StringToAseDbTypeMap(AseDbType.NVarChar,"nvarchar"),
									new StringToAseDbTypeMap(AseDbType.SmallDateTime,"smalldatetime"),
									new StringToAseDbTypeMap(AseDbType.DateTime,"bigdatetime"),
									new StringToAseDbTypeMap(AseDbType.SmallInt,"smallint"),
									new StringToAseDbTypeMap(AseDbType.SmallMoney,"smallmoney"),
									new StringToAseDbTypeMap(AseDbType.Text,"longvarchar"),
									new StringToAseDbTypeMap(AseDbType.Text,"text"),
									new StringToAseDbTypeMap(AseDbType.Time,"time"),
									new StringToAseDbTypeMap(AseDbType.TimeStamp,"timestamp"),
									new StringToAseDbTypeMap(AseDbType.TinyInt,"tinyint"),
									new StringToAseDbTypeMap(AseDbType.VarBinary,"varbinary"),
									new StringToAseDbTypeMap(AseDbType.VarChar,"varchar"),
									new StringToAseDbTypeMap(AseDbType.UniChar,"wchar"),
									new StringToAseDbTypeMap(AseDbType.UniChar,"unichar"),
									new StringToAseDbTypeMap(AseDbType.UniVarChar,"wvarchar"),
									new StringToAseDbTypeMap(AseDbType.UniVarChar,"univarchar"),
									new StringToAseDbTypeMap(AseDbType.Unitext,"unitext"),
									new StringToAseDbTypeMap(AseDbType.UnsignedSmallInt,"unsigned smallint"),
									new StringToAseDbTypeMap(AseDbType.UnsignedInt,"unsigned int"),
									new StringToAseDbTypeMap(AseDbType.BigInt,"bigint"),
									new StringToAseDbTypeMap(AseDbType.UnsignedBigInt,"unsigned bigint"),
								};
		internal static AseDbType GetAseDbTypeFromString(string sqlName)
		{
			foreach (StringToAseDbTypeMap cm in String2AseDbTypeMap)
			{
				// String == is an ordinal, case-sensitive comparison with no trimming. So "INT",
				// or "unsigned  int" written with two spaces, falls through to Unsupported, and a
				// null name matches no entry and returns Unsupported as well.
				if (cm.sqlTypeName == sqlName)
				{
					return cm.aseType;
				}
			}
			return AseDbType.Unsupported;
		}
	}

}
