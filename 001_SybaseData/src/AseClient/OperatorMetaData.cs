/*
 * Parses the format block of a compute-result column in a fixed order: operator type, operator
 * number, user type, data type, an optional length, then precision and scale for decimal and
 * numeric types, a locale, and any by-column list. While it reads, it counts down the token's
 * declared length so that the optional trailing parts are read only while bytes remain. The parsed
 * data type then sets the SQL type and the default client type.
 */
using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Represents meta data of a result set of Operator token with select..from..compute statement.
	/// </summary>
	internal sealed class OperatorMetaData : ColumnMetaData
	{
		private byte m_operator_type = 0;
		private byte m_operator_number = 0;
		private byte m_num_by_cols = 0;
		/// <summary>
		/// Bytes of the format token not yet consumed. The constructor sets it, and ReadFmt copies
		/// it into a local counter that it counts down.
		/// </summary>
		private int m_fmtlength = 0;

		#region Constructors

		/// <summary>
		/// length is the length field of the token
		/// </summary>
		/// <param name="length"></param>
		public OperatorMetaData(int length)
		{
			m_TypeName = null;
			m_Label = "";
			m_Schema = "";
			m_Table = "";
			m_Name = "";
			m_Locale = null;
			m_ImgTableName = null;
			m_ClassName = null;
			m_operator_type = 0;
			m_fmtlength = length;
		}

		#endregion	// Constructors


        public override void ReadFmt(DataInputStreamBuffer inStream, TdsTypesDefines fmtType)
		{
			int fmtLeng = this.m_fmtlength;

			m_operator_type = inStream.ReadByte();
			fmtLeng--;

			m_operator_number = inStream.ReadByte();
			fmtLeng--;

			m_userType = (int)inStream.ReadInt();
			fmtLeng -= 4;

			this.m_type = (TdsTypesDefines)inStream.ReadByte();
			fmtLeng--;

			// The size of the length prefix is subtracted before the switch reads it. A size of 0
			// marks a fixed-length type, whose maximum length is used instead of a value read from
			// the stream.
			m_dataLengthSize = GetLengthSize(this.m_type);
			fmtLeng -= this.m_dataLengthSize;

			switch (this.m_dataLengthSize)
			{
				case 0:	
					m_length = m_dataLength = (int) GetMaxLength();
					break;
				case 1:	
					m_length = (int) inStream.ReadByte();
					break;
				case 4:	
					m_length = (int) inStream.ReadInt();
					break;
			}

			if (this.m_type.CompareTo(TdsTypesDefines.TDS_DECN) == 0
				||this.m_type.CompareTo(TdsTypesDefines.TDS_NUMN) == 0)
			{
				this.m_precision = (byte)inStream.ReadByte();
				fmtLeng--;
				this.m_scale = (byte)inStream.ReadByte();
				fmtLeng--;
			}

			byte locale_len = inStream.ReadByte();
			fmtLeng--;

			if (locale_len > 0)
			{
				// why succeed without checking length!!!
				// workaround, if this happens, just adjust lenth to fmtLeng
				if (fmtLeng < locale_len)
				{
					locale_len = (byte)fmtLeng;
				}

				this.m_Locale = inStream.ReadString(locale_len);
				fmtLeng -= locale_len;
			}

			// Leftover bytes may hold a by-column list. The byte is only peeked, so a value that
			// is a defined operator type stays in the stream, and the list is read only when that
			// byte is not an operator type.
			if (fmtLeng > 0)
			{
				byte optype = inStream.PeekByte();
				if (!Enum.IsDefined(typeof(TdsOperatorTypes), (int)optype))
				{
					this.m_num_by_cols = inStream.ReadByte();
				
					if (this.m_num_by_cols > 0)
					{
						for (short i=0; i<this.m_num_by_cols; i++)
						{
							inStream.ReadByte();
						}
					}
				}
			}
			m_sqlType = GetSQLType();
			m_cType = GetDefaultCType();
		}

		public override int GetOperatorNumber()
		{
			return this.m_operator_number;
		}
	}
}
