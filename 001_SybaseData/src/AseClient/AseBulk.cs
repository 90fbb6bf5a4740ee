/*
 * Encodes bulk-copy rows into a buffer bound to one command: Start begins it, SendAPL or SendDOL
 * writes one row in that layout, and Done sends the last bulk packet. Each row is a header
 * carrying the computed length, then the fixed columns, then, if there are variable columns, their
 * data, a reversed offset table and any text, image or unitext values. Every value passes through
 * WriteTdsBcpCol. Bit columns are packed by SetBitData using _SendBit and _SendBitCnt, which each
 * Send method resets per row.
 */
using System;
using System.Data.Common;
using System.Collections;

namespace Sybase.Data.AseClient
{
    internal class AseBulk : IDisposable
    {
        private AseCommand _command;
        /// <summary>
        /// Base for the per-column byte WriteTextAndImage writes as BOUNDARY - i; the column at
        /// index 3 gives 252.
        /// </summary>
        static int BOUNDARY = 255;
        /// <summary>
        /// Type codes written as one byte ahead of each text, image or unitext value; GetTdsType
        /// maps AseDbType onto them.
        /// </summary>
        static int TDS_IMAGE = 34;
        static int TDS_TEXT = 35;
        static int TDS_UNITEXT = 174;
        internal DataOutputStreamBuffer _OutBfr;
        /// <summary>
        /// _SendBit is true once the current run of Bit columns has emitted its byte; _SendBitCnt
        /// indexes the next entry of Bits.
        /// </summary>
        private bool _SendBit;
        private int _SendBitCnt;

        public AseBulk(AseCommand command)
        {
            _command = command;
            _OutBfr = new DataOutputStreamBuffer(command);
        }

        /// <summary>
        /// Begins the buffer; rows from SendAPL or SendDOL accumulate in it until Done sends the
        /// last bulk packet and returns that call's result.
        /// </summary>
        public void Start()
        {
            _OutBfr.Begin();
        }
        public int Done()
        {
            return _OutBfr.SendLastBulkPDU();
        }

        /// <summary>
        /// Writes one row in the DOL layout and returns the size from the last column write, not a
        /// row total. The header is the row length, two zero shorts, then the count of variable
        /// columns in the DOL offset table.
        /// </summary>
        public int SendDOL(AseBulkData[] data, int ColumnCount, long TotalFixedLen,
            int NumberofVarCol, long TotalVarLen, int numberofVarcolDOL, ArrayList arroffset,
            ArrayList arrtext, Double[] Bits, int bytesForBits)
        {
            int sendSize = 0;
            long lenDOL;
            _SendBit = false;
            _SendBitCnt = 0;

            // Example: TotalFixedLen 10, TotalVarLen 20 and numberofVarcolDOL 3 give 6 + 2 + 10 +
            // 20 + 6 = 44. The short cast keeps only the low 16 bits.
            lenDOL = (6 + ((numberofVarcolDOL == 0) ? 0 : 2)) + TotalFixedLen + TotalVarLen + (numberofVarcolDOL * 2);
            _OutBfr.WriteShort((short)lenDOL);
            _OutBfr.WriteShort(0);
            _OutBfr.WriteShort(0);
            _OutBfr.WriteShort((short)numberofVarcolDOL);

            if (TotalFixedLen > 0)
            {
                sendSize = WriteFixedColumns(data, ColumnCount, Bits, bytesForBits);
            }

            if (NumberofVarCol > 0)
            {

                _OutBfr.WriteShort((short)lenDOL);
                sendSize = WriteVariableColumns(data, ColumnCount);
                // Keeps only the first numberofVarcolDOL offsets. For example, 4 variable columns
                // with numberofVarcolDOL 2 keep offsets 0 and 1. A count of 0 leaves the list
                // whole.
                if ((numberofVarcolDOL > 0) && (numberofVarcolDOL < NumberofVarCol))
                {
                    ArrayList arrtemp = new ArrayList();
                    for (int i = 0; i < numberofVarcolDOL; i++)
                    {
                        arrtemp.Add(arroffset[i]);
                    }
                    arroffset = arrtemp;
                }

                WriteOffSetTableDOL(arroffset);
                // Text, image and unitext values follow the offset table and are written only when
                // the row has variable columns.
                if (arrtext.Count > 0)
                {
                    WriteTextAndImage(data, ColumnCount, arrtext);
                }
            }

            return sendSize;
        }

        /// <summary>
        /// Walks every non-fixed, non-null column in order. Text, image and unitext columns get 16
        /// zero bytes here, and WriteTextAndImage appends their bytes later. Returns the size from
        /// the last WriteTdsBcpCol call only.
        /// </summary>
        private int WriteVariableColumns(AseBulkData[] data, int ColumnCount)
        {
            int sendSize = 0;
            for (int i = 0; i < ColumnCount; i++)
            {
                if ((!data[i].fixedData) && (data[i].Data != null) && (data[i].Data != System.DBNull.Value))
                {
                    AseDbType aseType = data[i].cType;
                    if ((aseType == AseDbType.Unitext) || (aseType == AseDbType.Image) ||
                        (aseType == AseDbType.Text))
                    {
                        _OutBfr.WriteInt64(0);
                        _OutBfr.WriteInt64(0);
                    }
                    else
                    {
                        sendSize = WriteTdsBcpCol(data[i]);
                    }
                }
            }
            return sendSize;
        }

        /// <summary>
        /// Writes the arrOffset count as a byte, then the arr entries, then the arrOffset entries,
        /// each list from last to first and each entry cut to its low byte. arr must hold boxed
        /// ints and arrOffset boxed longs, or unboxing throws InvalidCastException. An empty
        /// arrOffset writes nothing, even when arr has entries.
        /// </summary>
        private void WriteOffSetTableAPL(ArrayList arr, ArrayList arrOffset)
        {
            if (arrOffset.Count > 0)
            {
                _OutBfr.WriteByte((byte)arrOffset.Count); // No of variable columns
                if (arr.Count > 0)
                {
                    for (int i = arr.Count - 1; i >= 0; --i)
                    {
                        int len = (int)arr[i];
                        byte val = (byte)len;
                        _OutBfr.WriteByte(val);
                    }
                }

                for (int i = arrOffset.Count - 1; i >= 0; --i)
                {
                    long len = (long)arrOffset[i];
                    byte val = (byte)len;
                    _OutBfr.WriteByte(val);
                }
            }
        }

        /// <summary>
        /// Writes each boxed long entry from last to first as a 16-bit value; an empty list writes
        /// nothing.
        /// </summary>
        private void WriteOffSetTableDOL(ArrayList arr)
        {
            if (arr.Count > 0)
            {
                for (int i = arr.Count - 1; i >= 0; --i)
                {
                    long len = (long)arr[i];
                    short val = (short)len;
                    _OutBfr.WriteShort(val);
                }
            }
        }

        /// <summary>
        /// Returns 0 for any type other than Image, Text and Unitext; WriteTextAndImage calls it
        /// only for those three.
        /// </summary>
        private int GetTdsType(AseDbType dbtype)
        {
            switch (dbtype)
            {
                case AseDbType.Image:
                    return TDS_IMAGE;
                case AseDbType.Text:
                    return TDS_TEXT;
                case AseDbType.Unitext:
                    return TDS_UNITEXT;
            }
            return 0;
        }

        /// <summary>
        /// Each non-null text, image or unitext column takes the next arrText entry in column
        /// order; once arrText runs out, later columns are skipped.
        /// </summary>
        private void WriteTextAndImage(AseBulkData[] data, int ColumnCount, ArrayList arrText)
        {
            int idx = 0;
            for (int i = 0; i < ColumnCount; i++)
            {
                if ((data[i].Data != null) && (data[i].Data != System.DBNull.Value) &&
                    (idx < arrText.Count))
                {
                    if ((data[i].cType == AseDbType.Image) || (data[i].cType == AseDbType.Unitext) ||
                        (data[i].cType == AseDbType.Text))
                    {
                        // Each value gets a zero short, the type code, BOUNDARY minus the column
                        // index, the arrText length as a short, then data.len as an int. An image
                        // in column 3 starts 0, 0, 34, 252.
                        _OutBfr.WriteShort(0);
                        _OutBfr.WriteByte((byte)GetTdsType(data[i].cType));
                        _OutBfr.WriteByte((byte)(BOUNDARY - i));
                        long len = (long)arrText[idx++];
                        _OutBfr.WriteShort((short)len);
                        _OutBfr.WriteInt((int)data[i].len);
                        // Image writes exactly data.len bytes; text and unitext write the whole
                        // string regardless of data.len.
                        if (data[i].cType == AseDbType.Image)
                        {
                            _OutBfr.WriteBytes((byte[])data[i].Data, (int)data[i].len);
                        }
                        else if (data[i].cType == AseDbType.Unitext)
                        {
                            _OutBfr.WriteUniString((string)data[i].Data);
                        }
                        else
                        {
                            int letterCount = 0;
                            _OutBfr.WriteString((string)data[i].Data, out letterCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For Char and Binary only, shrinks data.len to the length of the actual char[], string or
        /// byte[] value when that is shorter, and never grows it. For example, len 10 with the
        /// value "abc" gives len 3.
        /// </summary>
        private void SetLength(AseBulkData data)
        {
            long len = 0;

            switch (data.cType)
            {
                case AseDbType.Binary:
                case AseDbType.Char:
                    if (data.Data is char[])
                    {
                        char[] val = (char[])data.Data;
                        len = val.Length;
                        if (len < data.len)
                        {
                            data.len = len;
                        }
                    }
                    else if (data.Data is string)
                    {
                        string val = (string)data.Data;
                        len = val.Length;
                        if (len < data.len)
                        {
                            data.len = len;
                        }
                    }
                    else if (data.Data is byte[])
                    {
                        byte[] val = (byte[])data.Data;
                        len = val.Length;
                        if (len < data.len)
                        {
                            data.len = len;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes fixed-width columns in order and returns the last WriteTdsBcpCol size. When Bits
        /// is non-null and bytesForBits is positive, Bit columns go to SetBitData instead of the
        /// switch.
        /// </summary>
        private int WriteFixedColumns(AseBulkData[] data, int ColumnCount, Double[] Bits, int bytesForBits)
        {
            long padneeded;
            int sendSize = 0;
            for (int i = 0; i < ColumnCount; i++)
            {
                if ((data[i].fixedData)
                    && (!SetBitData(data[i].cType, Bits, bytesForBits)))
                {
                    // A non-bit column ends the current Bit run, so the next Bit column writes a
                    // fresh byte.
                    _SendBit = false;
                    switch (data[i].cType)
                    {
                        case AseDbType.Char:
                            SetLength(data[i]);
                            sendSize = WriteTdsBcpCol(data[i]);
                            padneeded = data[i].columnlen - data[i].len;
                            if (padneeded > 0)
                            {
                                for (int j = 0; j < padneeded; j++)
                                {
                                    _OutBfr.WriteByte(0x20);
                                }
                            }
                            break;
                        case AseDbType.UnsignedBigInt:
                        case AseDbType.UnsignedInt:
                        case AseDbType.UnsignedSmallInt:
                        case AseDbType.TinyInt:
                        case AseDbType.BigInt:
                        case AseDbType.Numeric:
                        case AseDbType.Integer:
                        case AseDbType.SmallInt:
                            // Autoincrement columns send len zero bytes in place of their value;
                            // len 4 gives four 0x00 bytes.
                            if (data[i].isAutoincrement)
                            {
                                for (int j = 0; j < (int)data[i].len * 1; j++)
                                {
                                    _OutBfr.WriteByte(0x00);
                                }
                            }
                            else
                            {
                                sendSize = WriteTdsBcpCol(data[i]);
                            }
                            break;
                        case AseDbType.Binary:
                            {
                                // A columnlen of 8 and a 5-byte value add 3 zero bytes.
                                SetLength(data[i]);
                                sendSize = WriteTdsBcpCol(data[i]);
                                padneeded = data[i].columnlen - data[i].len;
                                if (padneeded > 0)
                                {
                                    byte[] newdata = new byte[padneeded];
                                    for (int j = 0; j < padneeded; j++)
                                    {
                                        newdata[j] = 0x00;
                                    }
                                    _OutBfr.WriteBytes(newdata, padneeded);
                                }
                                break;
                            }
                        default:
                            sendSize = WriteTdsBcpCol(data[i]);
                            break;
                    }
                }
            }
            return sendSize;
        }

        /// <summary>
        /// Returns true for every Bit column but writes only for the first of each run, emitting
        /// Bits[_SendBitCnt] up to bytesForBits bytes per row. For example, the columns Bit, Bit,
        /// Int, Bit write Bits[0], the int, then Bits[1]. With null Bits or bytesForBits 0 it
        /// returns false, and WriteTdsBcpCol, which has no Bit case, throws AseException.
        /// </summary>
        private bool SetBitData(AseDbType type, double[] Bits, int bytesForBits)
        {

            if ((type == AseDbType.Bit) && (bytesForBits > 0) && (Bits != null))
            {
                if ((!_SendBit) && (_SendBitCnt < bytesForBits))
                {
                    _OutBfr.WriteByte((byte)Bits[_SendBitCnt]);
                    _SendBit = true;
                    _SendBitCnt = _SendBitCnt + 1;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Data must be boxed as exactly the type cast below, such as a boxed int for Integer, or
        /// unboxing throws InvalidCastException. Zero-length character writes return 0.
        /// </summary>
        private int WriteTdsBcpCol(AseBulkData data)
        {
            int sendSize = 0;

            // Null and DBNull both throw, with the column name as the parameter name.
            if ((data.Data == null) || (data.Data == System.DBNull.Value))
            {
                throw new ArgumentNullException(data.columnName,
                    "Could not write data because of null value to Tds. Check column mappings and schema defintion.");
            }
            switch (data.cType)
            {
                case AseDbType.TinyInt:
                    sendSize = _OutBfr.WriteByte((byte)data.Data);
                    break;

                case AseDbType.SmallInt:
                    sendSize = _OutBfr.WriteShort((short)data.Data);
                    break;

                case AseDbType.Integer:
                    sendSize = _OutBfr.WriteInt((int)data.Data);
                    break;

                case AseDbType.BigInt:
                    sendSize = _OutBfr.WriteInt64((long)data.Data);
                    break;

                case AseDbType.UnsignedSmallInt:
                    sendSize = _OutBfr.WriteUnsignedShort((ushort)data.Data);
                    break;

                case AseDbType.UnsignedInt:
                    sendSize = _OutBfr.WriteUnsignedInt((uint)data.Data);
                    break;

                case AseDbType.UnsignedBigInt:
                    sendSize = _OutBfr.WriteUnsignedBigInt((ulong)data.Data);
                    break;

                case AseDbType.Real:
                    sendSize = _OutBfr.WriteFloat((float)data.Data);
                    break;

                case AseDbType.Double:
                    sendSize = _OutBfr.WriteDouble((double)data.Data);
                    break;

                case AseDbType.SmallMoney:
                    sendSize = _OutBfr.WriteShortMoney((MTNumeric)data.Data);
                    break;

                case AseDbType.Money:
                    sendSize = _OutBfr.WriteMoney((MTNumeric)data.Data);
                    break;

                case AseDbType.Char:
                case AseDbType.VarChar:
                    // An empty value still sends one space byte, or 0x20 0x00 for the Unicode
                    // types.
                    if (data.len == 0)
                    {
                        _OutBfr.WriteByte(0x20);
                    }
                    else
                    {
                        int letterCount = 0;
                        sendSize = _OutBfr.WriteString((string)data.Data, out letterCount);
                    }
                    break;

                case AseDbType.UniVarChar:
                case AseDbType.UniChar:
                    if (data.len == 0)
                    {
                        _OutBfr.WriteByte(0x20);
                        _OutBfr.WriteByte(0x00);
                    }
                    else
                    {
                        sendSize = _OutBfr.WriteUniString((String)data.Data);
                    }
                    break;
                case AseDbType.Date:
                    sendSize = _OutBfr.WriteDate((DateTime)data.Data);
                    break;
                case AseDbType.Time:
                    sendSize = _OutBfr.WriteTime((DateTime)data.Data);
                    break;
                case AseDbType.SmallDateTime:
                    sendSize = _OutBfr.WriteSmallDateTime((DateTime)data.Data);
                    break;

                case AseDbType.DateTime:
                    // A declared length of 26 or 15 selects WriteBigDateTime; any other length
                    // uses WriteDateTime.
                    if ((data.len == 26) || (data.len == 15))
                    {
                        sendSize = _OutBfr.WriteBigDateTime((DateTime)data.Data);
                    }
                    else
                    {
                        sendSize = _OutBfr.WriteDateTime((DateTime)data.Data);
                    }
                    break;

                case AseDbType.Numeric:
                case AseDbType.Decimal:
                    sendSize = _OutBfr.WriteNumeric((MTNumeric)data.Data);
                    break;

                case AseDbType.VarBinary:
                case AseDbType.Binary:
                    sendSize = _OutBfr.WriteBytes((Byte[])data.Data, data.len);
                    break;

                // Types without a case, including Bit, Text, Image and Unitext, throw
                // AseException.
                default:
                    throw (new AseException(DriverMsgNumber.ERR_DATATYPE_INFO, (AseConnection)null));
            }

            return sendSize;
        }

        /// <summary>
        /// Writes one row in the APL layout and returns the last column write's size. The header is
        /// the length as a short, the variable column count as a byte, then a zero byte.
        /// </summary>
        public int SendAPL(AseBulkData[] data, int ColCount, long TotalFixedLen,
            int NumberofVarCol, long TotalVarLen, ArrayList arr, ArrayList arroffset,
            ArrayList arrtext, Double[] Bits, int bytesForBits)
        {
            int sendSize = 0;
            long lenAPL;
            _SendBit = false;
            _SendBitCnt = 0;

            // Example: TotalFixedLen 10, two variable columns, TotalVarLen 12 and an empty arr
            // give 2 + 10 + (2 + 12 + 2 + 2) = 30. Each arr entry adds one byte.
            lenAPL = 2 + TotalFixedLen + ((NumberofVarCol == 0) ? 0 :
                    (2 + TotalVarLen + NumberofVarCol + 2));

            if ((NumberofVarCol > 0) && (arr.Count > 0))
            {
                lenAPL = lenAPL + arr.Count;
            }

            _OutBfr.WriteShort((short)lenAPL);
            _OutBfr.WriteByte((byte)NumberofVarCol);
            _OutBfr.WriteByte(0);

            if (TotalFixedLen > 0)
            {
                sendSize = WriteFixedColumns(data, ColCount, Bits, bytesForBits);
            }

            if (NumberofVarCol > 0)
            {
                _OutBfr.WriteShort((short)lenAPL);
                sendSize = WriteVariableColumns(data, ColCount);
                WriteOffSetTableAPL(arr, arroffset);

                if (arrtext.Count > 0)
                {
                    WriteTextAndImage(data, ColCount, arrtext);
                }
            }

            return sendSize;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases nothing; the buffer is neither flushed nor disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        ~AseBulk()
        {
        }
    }
}
