using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Reads an operator column's format from a TDS stream, counting down a remaining byte budget
	/// set by the length passed to the constructor. ReadFmt reads, in order, the operator type and
	/// number, the user type, the data type, the length, precision and scale for decimal and
	/// numeric types, and a locale string. It may then skip a by-column list, and finally builds
	/// the column's stream buffer and long-type helper from the collected info.
	/// </summary>
	internal sealed class OperatorMetaData : ColumnMetaData
	{
		private byte m_operator_type;
		private byte m_operator_number;
		private byte m_num_by_cols;
		private int m_fmtlength;

		public OperatorMetaData(int length)
		{
			_columnInfo._typeName = null;
			_columnInfo._label = "";
			_columnInfo._schema = "";
			_columnInfo._table = "";
			_columnInfo._name = "";
			_columnInfo._locale = null;
			_columnInfo._imgTableName = null;
			_columnInfo._className = null;

			m_operator_type = 0;
			m_fmtlength = length;
			_columnInfo._useAseDecimal = false;
			_streamBuffer = null;
			_longTypesHelper = null;
		}
		public override void ReadFmt(DataInputStreamBuffer inStream, TdsTypesDefines fmtType)
		{
			int remain_fmtLength = m_fmtlength;
			byte len;
			short i;
			
			m_operator_type = inStream.ReadByte();
			remain_fmtLength --;

			m_operator_number = inStream.ReadByte();
			remain_fmtLength--;

			_columnInfo._userType = inStream.ReadInt();
			remain_fmtLength -= 4;
			
			_columnInfo._type =(TdsTypesDefines)inStream .ReadByte();
			remain_fmtLength--;

			_columnInfo._dataLengthSize = GetLengthSize(_columnInfo._type);
			remain_fmtLength -= _columnInfo._dataLengthSize;

			// A length size of 0 means the length is not read from the stream and comes from
			// GetMaxLength instead; sizes 1 and 4 read a byte or an int.
			switch (_columnInfo._dataLengthSize)
			{
				case 0:
					_columnInfo._length = _columnInfo._dataLength = GetMaxLength();
					break;
				case 1:
					_columnInfo._length = inStream.ReadByte();
					break;
				case 4:
					_columnInfo._length = inStream.ReadInt();
					break;
			}
			if (((_columnInfo._type.CompareTo(TdsTypesDefines.TDS_DECN) == 0) ||
				(_columnInfo._type.CompareTo(TdsTypesDefines.TDS_NUMN) == 0)))
			{
				_columnInfo._precision = inStream.ReadByte();
				remain_fmtLength--;
				_columnInfo._scale = inStream.ReadByte();
				remain_fmtLength--;
			}
			len = inStream.ReadByte();
			remain_fmtLength--;
			
			if (len > 0)
			{
				// The locale length is clamped to the bytes left, so a stated length of 10 with 6
				// remaining reads only 6.
				if(len > remain_fmtLength)
					len = (byte)(remain_fmtLength);

				_columnInfo._locale = inStream.ReadString(len);
				remain_fmtLength -= len;
			}
			if (remain_fmtLength > 0){
				byte next_byte;
					next_byte = inStream.PeekByte();
				// A next byte that is not a TdsOperatorTypes value is taken as a by-column count,
				// and that many bytes are skipped; otherwise the byte is left in the stream.
				if(!System.Enum.IsDefined(typeof(TdsOperatorTypes),(int)next_byte))
				{
					m_num_by_cols =  inStream.ReadByte();
					if (m_num_by_cols > 0)
					{
						for (i = 0; i < m_num_by_cols; i++)
						  inStream.ReadByte();
					}
				 }
			}

			// These depend on _type and the length fields, so they must follow all the reads
			// above.
			_columnInfo._sqlType =GetSQLType();
			_columnInfo._cType = GetDefaultCType();
			_streamBuffer = StreamBuffer.CreateBuffer(_columnInfo);

			_longTypesHelper = BlobTxtImgLenHelper.createHelper(_columnInfo._type);
		}
		
		public override int GetOperatorNumber()
        {
            return m_operator_number;
        }
	}
}
