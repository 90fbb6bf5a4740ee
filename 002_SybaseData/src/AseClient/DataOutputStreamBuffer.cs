using System;
using System.Text;

namespace Sybase.Data.AseClient
{
    // This class is a helper for serializing data to an output stream.
    // This is similar to Java.io.DataOutputStream.
    internal class DataOutputStreamBuffer : IDisposable 
    {
        /// <summary>
        /// Bytes needed to store a numeric of each precision 0-38, including the sign byte; a
        /// precision above 38 throws IndexOutOfRangeException.
        /// </summary>
        private static int[] NUMERIC_PREC_TO_DATALEN = new int[]  {       
                                        1,                                                            // 0
                                2, 2, 3,                                                        // 1-3
                                3, 4, 4, 4, 5,                                          // 4-8
                                5, 6, 6, 6, 7,                                          // 9-13
                                7, 8, 8, 9, 9,                                          // 14-18
                                9, 10, 10, 11, 11,                                       // 19-23
                                11, 12, 12, 13, 13,                                     // 24-28
                                14, 14, 14, 15, 15,                                     // 29-33
                                16, 16, 16, 17, 17};                                                // 34-38
        /// <summary>
        /// Microseconds in one day, 86400 * 1000000.
        /// </summary>
        private static UInt64 MICROSECSINDAY=86400000000;
        private static int C300TH_P_HOUR = 1080000;   // 300th of a sec, per hour
        private static int C300TH_P_MIN = 18000;    //    300th of a sec, per min
        private static int C300TH_P_SEC = 300;
        private static int MILLISECINSEC = 1000;
        private static int MICROSECINSEC = 1000000;
        private static UInt64 DAYSINYEAR = 366;
        private static int MININHOUR = 60;
         
        private PduBuffer _currentBuffer;
        private static int PDUSIZE=512;
        private AseCommand _command;
        private IntPtr _TdsOutPutHandle = IntPtr.Zero;
        private IntPtr _CmdHandle = IntPtr.Zero;

        internal System.Text.Encoding _enc;

        // util arrays we will need so that we do not have to keep allocating them.
        private byte[] _singleByte;
        private System.Text.Encoding _unibytes = System.Text.Encoding.Unicode;

        // Constructor.
        public DataOutputStreamBuffer(AseCommand command)
        {
            _TdsOutPutHandle = IntPtr.Zero;
            _currentBuffer = new PduBuffer();
            _currentBuffer.BufferSize = PDUSIZE;
            _currentBuffer.buffer = new byte[PDUSIZE];
            _currentBuffer.Occupied = 0;
            _command = command;

            int codePage;
            command.GetCodePage(out codePage);
            _CmdHandle = command.CommandHandle;
            int win_codeid = UnilibToWinCharSetIDMap.GetWinIDfromUnilibID(codePage);
            _enc = Encoding.GetEncoding(win_codeid);

            // util arrays we will need so that we do not have to keep allocating them.
            _singleByte = new byte[1];
        }

        // Destructor
        ~DataOutputStreamBuffer()
        {
        }

        // start a Bulk operation and allocate all the memory required. 
        // allays returns success.
        public void Begin()
        {
            Unmanaged.CMD_Begin(out _TdsOutPutHandle, _CmdHandle);
        }

        // end the Bulk operation and release any memory allocated.
        // Take in a bool to tell us if we are ending after a successful operation or a failure.
        private void Done(bool isSucceeded)
        {
            // see if we have any data left to send and send it
            if (_currentBuffer.CurrentPos > 0)
            {
                // Sends the partly filled packet before ending, so trailing row data is not lost.
                byte[] buffer = _currentBuffer.buffer;
                int retVal = Unmanaged.CMD_WriteBytes(_TdsOutPutHandle, buffer, _currentBuffer.CurrentPos);
                if (retVal != 0)
                {
                    throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, _command.Connection);
                }
                
                _currentBuffer.CurrentPos = 0;
            }

            Unmanaged.CMD_Done(this._TdsOutPutHandle, isSucceeded);
        }

        // Prepare the output stream buffer for a flush
        // Used if for some reason, our buffer does not have a complete row for TDS to process
        private int Flush()
        {
            return Unmanaged.CMD_Flush(_TdsOutPutHandle);
        }

        internal int WriteByte(byte b)
        {
            _singleByte[0] = b;
            return WriteBytes(_singleByte, 1);
        }

        internal int WriteShort(Int16 argument)
        {
            byte[] short_array = BitConverter.GetBytes(argument);

            return WriteBytes(short_array, 2);
        }

        internal int WriteUnsignedShort(UInt16 argument)
        {
            byte[] ushort_array = BitConverter.GetBytes(argument);

            return WriteBytes(ushort_array, 2);
        }

        internal int WriteUnsignedInt(UInt32 argument)
        {
            byte[] uint_array = BitConverter.GetBytes(argument);

            return WriteBytes(uint_array, 4);
        }

        internal int WriteUnsignedBigInt(UInt64 argument)
        {
            byte[] ubigint_array = BitConverter.GetBytes(argument);

            return WriteBytes(ubigint_array, 8);
        }

        internal int WriteInt(Int32 argument)
        {
            byte[] int_array = BitConverter.GetBytes(argument);

            return WriteBytes(int_array, 4);
        }

        internal int WriteInt64(Int64 argument)
        {
            byte[] bytes = BitConverter.GetBytes(argument);

            return WriteBytes(bytes, 8);
        }

        internal int WriteString(string argument, out int len)
        {
            if (argument == null)
            {
                len = 0;
                return (int)CS_RETCODE.CS_SUCCEED;
            }

            // Bytes come from the command's code page, so len may differ from the character count
            // for multi-byte encodings.
            byte[] bytes =_enc. GetBytes(argument);

            int byteLength =_enc. GetByteCount(argument);

            len = byteLength;

            return WriteBytes(bytes, byteLength);

        }

        internal int WriteUniString(string argument)
        {
            // A null string writes nothing and reports success.
            if (argument == null)
                return (int)CS_RETCODE.CS_SUCCEED;

            byte[] bytes = _unibytes.GetBytes(argument);

            int byteLength = _unibytes.GetByteCount(argument);

            return WriteBytes(bytes, byteLength);
        }

        internal int WriteBytes(byte[] barray, long size)
        {
            long returnedBytesOut = 0;
            long lSize = size;
            long consumed;
            int retVal = 0;

            while(lSize > 0)
            {  
                // Read each pass because the buffer array may be replaced while writing.
                byte[] buffer = _currentBuffer.buffer; //declare here because its value maybe changed in Calloc
                consumed = _currentBuffer.AvailableToWrite(PDUSIZE);
                // When the data does not fit, the packet is filled to PDUSIZE, sent, and the rest
                // of the data is copied into a new array for the next pass.
                if (lSize > consumed)
                {
                    returnedBytesOut = consumed;
                    _currentBuffer.WriteBytes(barray, returnedBytesOut);
                    lSize -= returnedBytesOut;

                    //Filing of our packet is complete, send to TDS
                    //Not handled for TDS returning CS_SENSITIVE and CS_MEM_ERROR
                    retVal = Unmanaged.CMD_WriteBytes(_TdsOutPutHandle, buffer, PDUSIZE);
                    if (retVal != 0)
                    {
                        throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, _command.Connection);
                    }

                    // The packet is reset only after a successful send.
                    _currentBuffer.CurrentPos = 0;

                    byte[] temporaryBuffer = new byte[lSize];
                    System.Array.Copy(barray,returnedBytesOut, temporaryBuffer,0,lSize);
                    barray = temporaryBuffer;
                }
                else
                {
                    returnedBytesOut = lSize;
                    _currentBuffer.WriteBytes(barray,returnedBytesOut);
                    lSize -= returnedBytesOut;
                }
            }
            return retVal;

        }

        internal int WriteFloat(Single argument)
        {
            byte[] floatBytes = BitConverter.GetBytes(argument);

            return WriteBytes(floatBytes, 4);
        }

        internal int WriteDouble(Double argument)
        {
            byte[] doubleBytes = BitConverter.GetBytes(argument);

            return WriteBytes(doubleBytes, 8);
        }

        internal int WriteDateTime(DateTime argument)
        {
            int numDays = GetNumDays(argument);

            WriteInt(numDays);
            int timeTicks = GetTimeIn300thsOfSecond(argument);
            // Milliseconds become microseconds and then 300ths of a second, rounded to nearest:
            // 999 ms gives 299.7 rounded to 300, which is capped at 299 so the time never reaches
            // the next second.
            UInt32 tmsec=(UInt32) (argument.Millisecond*MILLISECINSEC%MICROSECINSEC*MILLISECINSEC);
            tmsec=(tmsec*3+ 5000000)/10000000;
            if(tmsec==300)
                tmsec=299;
            timeTicks += (int )tmsec;
            WriteInt(timeTicks);
            return 0;
        }
        
        // converts written date to the number of days from year 1900
        private int GetNumDays(DateTime argument)
        {
            DateTime argument_offset = new DateTime(1900,1,1);
            TimeSpan ts = argument.Date - argument_offset;
            return ts.Days;
        }

        internal int WriteDate(DateTime argument)
        {
            // get number of days from year 1900
            int numDays = GetNumDays(argument);

            WriteInt(numDays);

            return 0;
        }

        // Gets the time of day as the number of 300ths of a second since midnight.
        private int GetTimeIn300thsOfSecond(DateTime argument)
        {
            return argument.Hour * C300TH_P_HOUR + argument.Minute * C300TH_P_MIN + argument.Second*C300TH_P_SEC;
        }

        internal int WriteTime(DateTime argument)
        {
            int timeTicks = GetTimeIn300thsOfSecond(argument);
            return WriteInt(timeTicks);
        }

        internal int WriteBigDateTime(DateTime argument)
        {
            // adjust for difference in data that begin time from 0001/1/1 instead of 1900/1/1
            long ticks = argument.Ticks;
            // ticks is using 100 ns as unit. Convert it from 100ns to microseconds
            UInt64 temp = (UInt64)ticks / 10;
            // Adds 366 days of microseconds to the ticks-based count, which starts at 0001-01-01.
            temp += MICROSECSINDAY * DAYSINYEAR;
            return WriteUnsignedBigInt(temp);
        }
        
        internal int WriteSmallDateTime(DateTime argument)
        {
            // days since 1900
            int numDays = GetNumDays(argument);
            // A short holds only days up to 32767, about 1989, past 1900; later dates are
            // truncated by the cast.
            WriteShort((short)numDays);

            int minutes = argument.Hour*MININHOUR + argument.Minute;
            WriteShort((short)minutes);
            return 0;
        }

        // writes positive/negative sign + numeric
        internal int WriteNumeric(MTNumeric argument)
        {
            int retVal=0;
            // The server sign byte is the reverse of MTNumeric: 1 means positive here.
            if (argument.sign == 0)
                retVal = WriteByte(1); //Positive sign
            else 	//Negative
                retVal = WriteByte(0);
            int precision = argument.precision;
            int dataLength = NUMERIC_PREC_TO_DATALEN[precision];

            // Writes dataLength-1 value bytes in reverse order; the sign byte already written
            // makes up the full dataLength.
            for (int i = dataLength - 1 - 1; i >= 0; i--)
            {
                retVal = WriteByte(argument.val[i]);
            }

            return retVal;
        }

        // Swaps the two 4-byte halves of the money value and writes it
        internal int WriteMoney(MTNumeric argument)
        {
            byte[] bytelongarray = argument.val;
            byte temp = 0;
            // Swaps the two 4-byte halves in place, so argument.val is changed by this call.
            for (int i = 0; i < 4; i++)
            {
                temp = bytelongarray[i];
                bytelongarray[i] = bytelongarray[4 + i];
                bytelongarray[4 + i] = temp;
            }
            return WriteBytes(bytelongarray, 8);
        }

        internal int WriteShortMoney(MTNumeric argument)
        {
            byte[] intvalue = argument.val;
            return WriteBytes(intvalue, 4);
        }

        // Sends the last packet, however it knows about the states of length and buffer
        internal int SendLastBulkPDU(bool isSucceeded)
        {
            // Pending data is flushed and the operation ended only on success; on failure the last
            // packet is sent with isSucceeded false.
            if(isSucceeded)
                Done(isSucceeded);
            return Unmanaged.CMD_SendLastBulkPDU(this._TdsOutPutHandle,isSucceeded);
        }

#region " IDisposable  "

        public void Dispose()
        {
        }

#endregion
    }

}
