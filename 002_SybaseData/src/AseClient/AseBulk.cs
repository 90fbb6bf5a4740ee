/*
 * Serializes one bulk-copy row at a time into the output buffer, in either the SendDOL or the
 * SendAPL row layout. Start must run before the first row, and Done sends the last packet with the
 * success flag. Each Send writes a header carrying the total length, then fixed-width columns
 * through WriteFixedColumns. When variable columns exist it then writes the variable data, an
 * offset table and any text, image or unitext values. WriteTdsBcpCol does the per-type encoding
 * for both column passes. Bit columns share packed bytes tracked by _SendBit and _SendBitCnt,
 * which each Send resets at the start of its row.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace Sybase.Data.AseClient
{
	internal class AseBulk : IDisposable
	{
		private AseCommand _command;
		internal DataOutputStreamBuffer _OutBfr;
		/// <summary>
		/// Each text/image entry carries BOUNDARY minus the column index, so column 2 writes 253.
		/// </summary>
		private static int BOUNDARY = 0x0ff;
		private static int TDS_IMAGE = (int)TdsTypesDefines.TDS_IMAGE;
		private static int TDS_TEXT = (int)TdsTypesDefines.TDS_TEXT;
		private static int TDS_UNITEXT = (int)TdsTypesDefines.TDS_UNITEXT;
		/// <summary>
		/// _SendBit is true once a packed bit byte has been written for the current run of Bit
		/// columns, and _SendBitCnt indexes the next byte to take from Bits.
		/// </summary>
		private bool _SendBit;
		private int _SendBitCnt;

		public AseBulk(AseCommand command)
		{
			_command = command;
			_OutBfr = new DataOutputStreamBuffer(command);
		}

		/// <summary>
		/// Must be called before any SendDOL or SendAPL so the buffer is begun.
		/// </summary>
		public void Start()
		{
			// Initialize the buffer
			_OutBfr.Begin();
		}
		
		public int Done(bool isSucceeded)
		{
			// Send the last PDU and get response
			return _OutBfr.SendLastBulkPDU(isSucceeded);
		}

		public int SendDOL(AseBulkData[] data, int ColumnCount, long TotalFixedLen, 
			int numberofVarcolDOL, long TotalVarLen, int TrailingNulls,  ArrayList arroffset,
			ArrayList arrtext, double[] Bits, int bytesForBits ) 
		{
			int retValue = 0;
			// Total row length is 6 header bytes, plus 2 when variable columns exist, plus fixed
			// and variable data, plus 2 bytes per offset entry; e.g. 8 fixed bytes and 2 variable
			// columns of 10 bytes give 6+2+8+10+4 = 30.
			long total = 6 + (numberofVarcolDOL == 0 ? 0 :2)
				+ TotalFixedLen + TotalVarLen + numberofVarcolDOL * 2;

			_SendBit = false;
			_SendBitCnt = 0;
			
			_OutBfr.WriteShort((short)total);
			_OutBfr.WriteShort(0);
			_OutBfr.WriteShort(0);
			_OutBfr.WriteShort((short)numberofVarcolDOL);
			
			if(TotalFixedLen > 0)
			{
				retValue = WriteFixedColumns(data, ColumnCount, Bits, bytesForBits);
			}
			if(numberofVarcolDOL > 0)
			{
				// The total is written a second time just before the variable data.
				_OutBfr.WriteShort((short)total);
				retValue = WriteVariableColumns(data, ColumnCount);
				if(TrailingNulls > 0)
				{
					// Trailing null columns are removed from the offset list starting at index
					// numberofVarcolDOL, so the list must hold at least numberofVarcolDOL +
					// TrailingNulls entries or RemoveRange throws.
					arroffset.RemoveRange(numberofVarcolDOL, TrailingNulls);
				}
				WriteOffSetTableDOL(arroffset);

				if(arrtext.Count > 0)
				{
					WriteTextAndImage(data, ColumnCount, arrtext);
				}
			}
			// Holds the result of the last column writer that ran, so the variable pass overwrites
			// the fixed pass's value.
			return retValue;
		
		}

		/// <summary>
		/// Walks all columns in order and writes only non-fixed, non-null values, so a null
		/// variable column takes no bytes. Large-object columns get 16 zero bytes here, and their
		/// data follows later in WriteTextAndImage. Returns the length from the last WriteTdsBcpCol
		/// call, or 0 if none ran.
		/// </summary>
		private int WriteVariableColumns(AseBulkData[] data, int ColumnCount)
		{
			int retValue = 0;

			for(int i =0 ;i< ColumnCount;i++)
			{
				if((data[i].fixedData == false) && data[i].Data != null && 
					data[i].Data != DBNull.Value ) //null fields having variable data type are NOT written
				{
					AseDbType dbtype = data[i].cType;

					if(dbtype == AseDbType.Unitext || dbtype == AseDbType.Image || 
						dbtype == AseDbType.Text  )
					{
						// Need to send "fake" text/image pointers and timestamps
						_OutBfr.WriteInt64(0);
						_OutBfr.WriteInt64(0);
					}
					else
					{
						retValue = WriteTdsBcpCol(data[i]);
					}
				}	
			}
			return retValue;
		}

		/// <summary>
		/// Writes nothing when arrOffset is empty. Otherwise it writes a one-byte count of
		/// arrOffset, then the arr entries, then the arrOffset entries. Each list is written last
		/// to first, and each value is cast to one byte, so an offset of 300 goes out as 44.
		/// </summary>
		private void WriteOffSetTableAPL(ArrayList arr, ArrayList arrOffset)
		{
			if(arrOffset.Count > 0)
			{
				_OutBfr.WriteByte((byte) arrOffset.Count);
				if(arr.Count > 0)
				{
					for(int c1 = arr.Count -1;c1>=0;c1--)
					{
						int offset = (int) arr[c1];
						_OutBfr.WriteByte((byte) offset);
					}
				}
				for(int c = arrOffset.Count -1;c>=0;c--)
				{
					long offset = (long) arrOffset[c];
					_OutBfr.WriteByte((byte) offset);
				}
			}
		}

		/// <summary>
		/// Writes each offset as a two-byte short, last entry first, so the table comes out in
		/// reverse list order.
		/// </summary>
		private void WriteOffSetTableDOL(ArrayList arr)
		{
			if(arr.Count > 0)
			{
				for(int c = arr.Count -1;c>=0;c--)
				{
					long offset = (long) arr[c];
					_OutBfr.WriteShort((short) offset);
				}
			}
		}

		/// <summary>
		/// Only the three large-object types map to TDS codes, and any other type yields 0.
		/// </summary>
		private int GetTdsType(AseDbType dbtype)
		{
			switch(dbtype)
			{
				case AseDbType.Unitext:
					return TDS_UNITEXT;
					
				case AseDbType.Image:
					return TDS_IMAGE;
				
				case AseDbType.Text:
					return TDS_TEXT;
					
			}
			return 0;

		}
		/// <summary>
		/// Handles each non-null text, image or unitext column in column order. For each it writes
		/// a zero short, the TDS type byte, BOUNDARY minus the column index, the next arrText entry
		/// as a short and a four-byte length, then the data. arrText is consumed one entry per such
		/// column, and once it runs out the remaining columns are skipped.
		/// </summary>
		private void WriteTextAndImage(AseBulkData[] data, int ColumnCount, ArrayList arrText)
		{
			int c1 = 0;
			for(int i = 0; i < ColumnCount;i++)
			{
				if(data[i].Data != null && data[i].Data != DBNull.Value 
					&& c1 < arrText.Count)
				{
					if(data[i].cType == AseDbType.Image || data[i].cType == AseDbType.Unitext
						|| data[i].cType == AseDbType.Text)
					{
						_OutBfr.WriteShort(0);
						_OutBfr.WriteByte((byte)GetTdsType(data[i].cType));
						_OutBfr.WriteByte((byte)(BOUNDARY - i));
						long tt = (long) arrText[c1++];
						_OutBfr.WriteShort((short)tt);
						_OutBfr.WriteInt((int)data[i].len);
						if(data[i].cType == AseDbType.Image)
						{
							_OutBfr.WriteBytes((byte[])data[i].Data,(int) data[i].len);
						}
						else if(data[i].cType == AseDbType.Unitext)
						{
							_OutBfr.WriteUniString((string) data[i].Data);
						}
						else
						{
							int outLength = 0;
							_OutBfr.WriteString((string) data[i].Data, out outLength);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets len to the actual size of the value, at most the column width, so padding can fill
		/// the rest of the fixed width.
		/// </summary>
		private void SetLength(AseBulkData data)
		{
			char[] c;
			string s;
			long len = 0;
			byte[] b;
			// Char counts bytes in the buffer's encoding, UniChar counts UTF-16 bytes, and a
			// Binary string counts characters; e.g. "abc" as UniChar is 6 bytes, then clamped to
			// columnlen. Other types, or data of another runtime type, leave len unchanged.
			if(data.cType == AseDbType.UniChar || data.cType ==  AseDbType.Binary 
				|| data.cType == AseDbType.Char)
			{
				if(data.Data is System.Char[])
				{
					c= (char[])data.Data;
					len = c.Length;

					data.len = (len < data.columnlen) ? len : data.columnlen;
				}
				else if(data.Data is System.String)
				{
					if(data.cType == AseDbType.Char)
					{
						len = _OutBfr._enc.GetByteCount((string)data.Data);
					}
					else if(data.cType == AseDbType.UniChar)
					{
						len = Encoding.Unicode.GetByteCount((string)data.Data);
					}
					else
					{
						s = (string)data.Data;
						len = s.Length;
					}
				
					data.len = (len < data.columnlen) ? len : data.columnlen;
				}
				else if(data.Data is System.Byte[])
				{
					b= (byte[])data.Data;
					len = b.Length;
				
					data.len = (len < data.columnlen) ? len : data.columnlen;
				}
				
			}
		}
		/// <summary>
		/// Writes only fixed-type columns, in column order. Bit columns go through SetBitData, and
		/// every other fixed column clears _SendBit so a later Bit column opens a new packed byte.
		/// </summary>
		private int WriteFixedColumns(AseBulkData[] data, int ColumnCount, double[] Bits, int bytesForBits)
		{
			int retValue = 0;
			long padLength;
			for(int i = 0; i < ColumnCount;i++)
			{
				if(data[i].fixedData) //write only when column is having fixed data type
				{
					if(SetBitData(data[i].cType, Bits, bytesForBits) == false)
					{
						_SendBit = false;
						switch (data[i].cType)
						{
							case AseDbType.Char:
								this.SetLength(data[i]);
								retValue = WriteTdsBcpCol(data[i]);
								// A Char value of 3 bytes in a column of 10 is followed by 7
								// spaces to reach the fixed width; an empty value is sent as one space.
								padLength = data[i].columnlen - Math.Max(data[i].len, 1);
								if(padLength > 0)
								{
									for(int c = 0; c< padLength;c++)
									{
										this._OutBfr.WriteByte((byte)0x20);
									}
								}
								break;

							case AseDbType.UniChar:

								this.SetLength(data[i]);
							
								retValue = WriteTdsBcpCol(data[i]);
								// UniChar pads with UTF-16 spaces, two bytes per step, so a 4-byte
								// value in a 10-byte column gets 3 padding characters.
								padLength = data[i].columnlen - data[i].len;
								if(padLength > 0)
								{
									for(int c = 0; c< padLength;c += 2)
									{
										this._OutBfr.WriteByte(0x20);
										this._OutBfr.WriteByte(0x00);
									}
								}
						
								break;
												
							case AseDbType.Binary:
							{
								this.SetLength(data[i]);
							
								retValue = WriteTdsBcpCol(data[i]);
								// Binary pads with zero bytes up to columnlen.
								padLength = data[i].columnlen - data[i].len;
								if(padLength > 0)
								{
									byte[] t = new byte[padLength];
									for(int c = 0; c< padLength;c++)
									{
										t[c] = 0;
									}
									this._OutBfr.WriteBytes(t, padLength);
								}
						
								break;
							}
							case AseDbType.Integer:
							case AseDbType.Numeric:
							case AseDbType.BigInt:
							case AseDbType.TinyInt:
							case AseDbType.SmallInt:
							case AseDbType.UnsignedBigInt:
							case AseDbType.UnsignedInt:
							case AseDbType.UnsignedSmallInt:
								// Autoincrement numeric columns send len zero bytes instead of the
								// value, keeping the column's width.
								if(data[i].isAutoincrement)
								{
									for(int z=0; z < data[i].len;z++)
									{
										_OutBfr.WriteByte(0);
									}
								}
								else
								{
									retValue = WriteTdsBcpCol(data[i]);
								}
								break;
							default:
								retValue = WriteTdsBcpCol(data[i]);
								break;
						
						}
					}
				}
				
			}
			return retValue;
		}

		/// <summary>
		/// Returns true for a Bit column whenever Bits and bytesForBits are available, whether or
		/// not it writes. Only the first Bit column after _SendBit was cleared writes the next byte
		/// from Bits. Without bits a Bit column returns false and takes the default path of
		/// WriteFixedColumns.
		/// </summary>
		private bool SetBitData(AseDbType type, double[] Bits, int bytesForBits)
		{
			if(type == AseDbType.Bit)
			{
				if(bytesForBits > 0 && Bits != null)
				{
					if(_SendBit == false && _SendBitCnt < bytesForBits)
					{
						_OutBfr.WriteByte((byte)Bits[_SendBitCnt]);
						_SendBit = true;
						_SendBitCnt++;
					}
					return true;
				}
			}
			return false;

		}
		/// <summary>
		/// Encodes one value by its AseDbType and returns the byte count the buffer writer reports.
		/// A null or DBNull value throws ArgumentNullException naming the column, and an unlisted
		/// type throws AseException.
		/// </summary>
		private int WriteTdsBcpCol(AseBulkData data)
		{
			int TdsLen = 0;
			if(data.Data == null || data.Data == DBNull.Value )
			{	
				throw new ArgumentNullException(data.columnName, "Could not write data because of null value to Tds. Check column mappings and schema defintion.");	
			
			}
			switch (data.cType)
			{
				case AseDbType.TinyInt:
					TdsLen =this._OutBfr.WriteByte((byte)data.Data);
					break;

				case AseDbType.SmallInt:
					TdsLen =this._OutBfr.WriteShort((short)data.Data);
					break;
               
				case AseDbType.BigInt:
					TdsLen =this._OutBfr.WriteInt64((long)data.Data);
					break;
                
				case AseDbType.Integer:
					TdsLen =this._OutBfr.WriteInt((int)data.Data);
					break;
                
				case AseDbType.UnsignedSmallInt:
					TdsLen =this._OutBfr.WriteUnsignedShort((UInt16)data.Data);
					break;
				
				case AseDbType.UnsignedInt:
					TdsLen =this._OutBfr.WriteUnsignedInt((UInt32)data.Data);
					break;

				case AseDbType.UnsignedBigInt:
					TdsLen =this._OutBfr.WriteUnsignedBigInt((UInt64)data.Data);
					break;

				case AseDbType.Real:
					TdsLen =this._OutBfr.WriteFloat((float)data.Data);
					break;
                
				case AseDbType.Double:
					TdsLen =this._OutBfr.WriteDouble((double)data.Data);
					break;
				
				case AseDbType.SmallMoney:
					TdsLen = this._OutBfr.WriteShortMoney((MTNumeric)data.Data);
					break;
                
				case AseDbType.Money:
					TdsLen = this._OutBfr.WriteMoney((MTNumeric)data.Data);
					break;
					
				case AseDbType.Char:
				case AseDbType.VarChar:
					
					// A zero len sends one space instead of the value.
					if(data.len == 0)
					{
						this._OutBfr.WriteByte(0x20);
						break;
					}
					int l1 = 0;
					// A string with more characters than len is cut to len characters before
					// encoding.
					if(((string)data.Data).Length > data.len)
					{
						TdsLen = _OutBfr.WriteString(((string)data.Data).Substring(0,(int) data.len), out l1);
					}
					else
					{
						TdsLen = _OutBfr.WriteString((string)data.Data , out l1);
					}
					break;

				case AseDbType.UniVarChar:
				case AseDbType.UniChar:

					if(data.len == 0)
					{
						this._OutBfr.WriteByte(0x20);
						this._OutBfr.WriteByte(0x00);
						break;
					}

					// SetLength clamps len to columnlen, so a longer UTF-16 value is cut to
					// exactly columnlen bytes; e.g. 12 bytes in a 10-byte column sends the first
					// 10 and returns at once.
					int l = Encoding.Unicode.GetByteCount((string)data.Data);
					
					if(l > data.len)
					{
						byte[] t = Encoding.Unicode.GetBytes((string)data.Data);
						return (int)this._OutBfr.WriteBytes(t, data.columnlen);
					}
					else
						TdsLen = this._OutBfr.WriteUniString((string)data.Data);
					break;

				case AseDbType.Date:
					TdsLen = this._OutBfr.WriteDate((DateTime)data.Data);
					break;

				case AseDbType.Time:
					TdsLen = this._OutBfr.WriteTime((DateTime)data.Data);
					break;

				case AseDbType.SmallDateTime:
					TdsLen = this._OutBfr.WriteSmallDateTime((DateTime)data.Data);
					break;

				case AseDbType.DateTime:
				// A len of 15 or 26 selects the big datetime encoding, and any other len uses the
				// regular one.
				if(data.len == 15 || data.len == 26)
				{
					TdsLen = this._OutBfr.WriteBigDateTime((DateTime)data.Data);
				}
				else
				{
					TdsLen = this._OutBfr.WriteDateTime((DateTime)data.Data);
				}
				break;

				case AseDbType.Numeric:
				case AseDbType.Decimal:
					TdsLen = this._OutBfr.WriteNumeric((MTNumeric)data.Data);
					break;

				case AseDbType.VarBinary:
				case AseDbType.Binary:
					TdsLen = this._OutBfr.WriteBytes((byte[])data.Data, data.len);
					break;
						
				default:
					throw new AseException(DriverMsgNumber.ERR_DATATYPE_INFO, null);
			}
			return TdsLen;

		}

		public int SendAPL(AseBulkData[] data, int ColCount, long TotalFixedLen, int NumberofVarCol,
			int TrailingNulls, long TotalVarLen, ArrayList arr, ArrayList arroffset, ArrayList arrtext,
			double[] Bits, int bytesForBits)
		{
			int retValue = 0;
			try
			{
				// When every column is a trailing null, the row is only the length 2 and a zero
				// short.
				if(ColCount == TrailingNulls)
				{
					_OutBfr.WriteShort(2);
					_OutBfr.WriteShort(0);
					return retValue;
				}
				
				NumberofVarCol = NumberofVarCol - TrailingNulls;
				// E.g. 8 fixed bytes, 2 remaining variable columns of 10 bytes and an empty arr
				// give 2+8+(2+10+2+2) = 26.
				long total = 2 + TotalFixedLen + (NumberofVarCol == 0 ? 0 :(2+TotalVarLen+NumberofVarCol+2));
				if(NumberofVarCol > 0 && TrailingNulls > 0)
				{
					// The last offset is copied into the slot just past the remaining variable
					// columns so the end offset survives, then the TrailingNulls entries after it
					// are removed.
					arroffset[NumberofVarCol] = arroffset[arroffset.Count - 1];
					arroffset.RemoveRange(NumberofVarCol + 1, TrailingNulls);
				}

				
				_SendBit = false;
				_SendBitCnt = 0;
				if(NumberofVarCol > 0)
				{
					if(arr.Count > 0)
					{
						// Each arr entry adds one byte, matching the bytes WriteOffSetTableAPL
						// writes for it.
						total = total + arr.Count; 
					}
				}

				_OutBfr.WriteShort((short)total);
				
				// After the total come a one-byte variable column count and a zero byte.
				_OutBfr.WriteByte((byte)NumberofVarCol);
			
				_OutBfr.WriteByte(0);
				if(TotalFixedLen > 0)
				{
					retValue = WriteFixedColumns(data, ColCount, Bits, bytesForBits);
				}
				if(NumberofVarCol > 0)
				{
					// As in SendDOL, the total is repeated before the variable data.
					_OutBfr.WriteShort((short)total);
					
					retValue = WriteVariableColumns(data, ColCount);
				
					WriteOffSetTableAPL(arr, arroffset);
					if(arrtext.Count > 0)
					{
						WriteTextAndImage(data, ColCount, arrtext);
					}
				}
				return retValue;
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				if(ColCount != TrailingNulls)
				{
					NumberofVarCol = NumberofVarCol + TrailingNulls;
				}
			}
		}



		/// <summary>
		/// Dispose and the finalizer do nothing.
		/// </summary>
		public void Dispose()
		{
		}

		~AseBulk()
		{
		}
	}
}
