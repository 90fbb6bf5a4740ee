/*
 * Decodes server column values from a byte buffer that the native layer refills one PDU at a time
 * through RS_* calls on a result-set handle. Each typed reader first takes its bytes straight from
 * the current PduBuffer at CurrentPos. When a value runs past the end of the loaded data,
 * ReadBufferBytes copies what is left, calls LoadPdu for the next PDU and carries on, staging the
 * bytes in a shared scratch array. Date, time, money and decimal readers build on these
 * primitives, with private calendar helpers turning server day numbers into year, month and day.
 * Blob readers hand the buffer to a native stream reader, and CheckResult turns native status
 * codes into exceptions or info-message events.
 */
using Drawing = System.Drawing;
using SD = System.Data;
using System;
using System.IO;
using System.Text;
using System.Timers;
using Microsoft.Win32;
namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Holds one PduBuffer whose CurrentPos and Occupied are advanced by the managed readers and
    /// rewritten by the native loads. Values that fit in the loaded data are read in place; longer
    /// ones go through ReadBufferBytes.
    /// </summary>
    internal class DataInputStreamBuffer : System.IDisposable //implements IDisposible.
    {
        private PduBuffer _currentBuffer;

        //If the client wants to load the first pdu, it needs to set this to true. if not
        private bool _isFirstLoad;

        /// <summary>
        /// Size of the scratch array used when a value straddles two PDUs; longer strings and
        /// decimals get a fresh array instead.
        /// </summary>
        private const int cached_read_buffer_size = 32768;   // page size which is same as ADO.NET. It usually works for Blob objects
        /// <summary>
        /// Shared scratch space reused by every slow-path read, so a value staged here must be
        /// decoded before the next read overwrites it. ReadNumeric also hands it to MTNumeric as
        /// its digit array.
        /// </summary>
        private byte[] cached_read_buffer = new byte[cached_read_buffer_size];

        /// <summary>
        /// Twelve-byte work area holding decimal magnitude bytes after they are reversed into
        /// low-to-high order; it is cleared before each use.
        /// </summary>
        internal byte[] cached_decimal_buffer = new byte[DECIMAL_MAX_LEN];   //for decimal reset byte to zero

        /// <summary>
        /// Code-page encoding looked up once in the constructor and used by ReadString and
        /// GetMultiBytes.
        /// </summary>
        System.Text.Encoding _enc;

        AseCommand _command;

        /// <summary>
        /// Native result-set handle passed to every RS_* call that loads, repositions or streams
        /// data.
        /// </summary>
        private nint _ursHandle = IntPtr.Zero;

        /// <summary>
        /// The handle must already be usable here, because the code page is fetched from it at
        /// once.
        /// </summary>
        public DataInputStreamBuffer(nint userHandle, AseCommand command, int bufferSize, int occupied)
        {
            //Initialize members
            _ursHandle = userHandle;
            // The first buffer is sized to the occupied count rather than to bufferSize; later
            // loads grow or shrink it to BufferSize.
            _currentBuffer = new PduBuffer();
            _currentBuffer.BufferSize = bufferSize;
            _currentBuffer.buffer = new byte[occupied];
            _currentBuffer.Occupied = occupied;
            _isFirstLoad = true;
            _command = command;
            int id = -1;
            // RS_GetCodePage reports the server character set as a Unilib ID, which is mapped to a
            // Windows code page ID before Encoding.GetEncoding resolves it.
            Unmanaged.RS_GetCodePage(_ursHandle, out id);
            int setID = UnilibToWinCharSetIDMap.GetWinIDfromUnilibID(id);
            _enc = System.Text.Encoding.GetEncoding(setID);
        }

        ~DataInputStreamBuffer() { }

        /// <summary>
        /// Asks the native layer to fill _currentBuffer.buffer and to set CurrentPos and Occupied
        /// through the out parameters. Returns the native status; the callers here treat any
        /// nonzero value as failure and throw the collected server errors.
        /// </summary>
        public int LoadPdu(bool isNextPdu)
        {
            // The reload argument is 1 only on the very first call after construction and 0 on
            // every later call.
            int reload = 1;
            // After the first load the buffer is reallocated whenever its length differs from
            // BufferSize, so the native side always gets an array of the agreed size.
            if (!_isFirstLoad)
            {
                //refresh Buffer according to bufferSize
                if (_currentBuffer.buffer == null || _currentBuffer.buffer.Length != _currentBuffer.BufferSize)
                    _currentBuffer.buffer = new byte[_currentBuffer.BufferSize];
                reload = 0;
            }
            // isNextPdu selects 1 for the next PDU; otherwise 0 is passed.
            int nextPdu = 0;
            if (isNextPdu)
                nextPdu = 1;   // 1 is "next PDU" in .Net and 2 is current PDU in jconnect
            // Cleared before the native call, so even a failed first load counts as done and the
            // blob readers will not treat the next call as a first load.
            _isFirstLoad = false;
            return Unmanaged.RS_LoadPDU(_ursHandle, nextPdu, reload, _currentBuffer.buffer,
                                        out _currentBuffer.CurrentPos, out _currentBuffer.Occupied);
        }


        /// <summary>
        /// Encodes text with the server code page chosen in the constructor; a null string gives
        /// null rather than an empty array.
        /// </summary>
        public byte[] GetMultiBytes(string inStr)
        {
            if (inStr == null)
                return null;
            else
                return _enc.GetBytes(inStr);
        }
        /// <summary>
        /// Lets the caller move the read cursor directly, for example after native code has
        /// consumed part of the buffer; no bounds check is made here.
        /// </summary>
        public void SetCurrentPos(int curPos)
        {
            if (_currentBuffer != null)
                _currentBuffer.CurrentPos = curPos;
        }

        public void SetCurrentOccupied(int curOccupied)
        {
            if (_currentBuffer != null)
                _currentBuffer.Occupied = curOccupied;
        }

        public int GetCurrentPos()
        {
            return _currentBuffer.CurrentPos;

        }

        public int GetCurrentOccupied()
        {
            return _currentBuffer.Occupied;

        }
        /// <summary>
        /// Looks at the next byte without advancing. It never loads another PDU: when the current
        /// buffer is used up it returns 0, which cannot be told apart from a real zero byte.
        /// </summary>
        public byte PeekByte()
        {
            if (_currentBuffer.AvailableToRead() >= 1)
                return _currentBuffer.buffer[_currentBuffer.CurrentPos];
            else
                return 0;

        }

        /// <summary>
        /// Swaps the native handle used by later loads; the encoding chosen in the constructor is
        /// left as it was.
        /// </summary>
        public void SetResultSetHandle(nint userHandle)
        {
            _ursHandle = userHandle;
        }

        /// <summary>
        /// When the flag is set, hands the managed CurrentPos back to the native stream so it
        /// resumes from there; otherwise nothing is called and 0 is returned.
        /// </summary>
        public int ResetBuffer(bool isUpdateTdsStreamPos)
        {
            int res = 0;
            if (isUpdateTdsStreamPos)
                res = Unmanaged.RS_SetCurrentBufferPos(_ursHandle, _currentBuffer.CurrentPos);
            return res;
        }


        //SkipBytes:  moves the current position for given number of bytes. If we have data not enough in the buffer, it loads next pdu.
        public bool SkipBytes(int numberOfBytes)
        {
            int bytesRead = 0;
            int bytesRemaining = numberOfBytes;
            int bytesToRead = 0;
            int bytesNext = 0;

            // Each pass consumes min(remaining, available) bytes and loads the next PDU only while
            // bytes are still owed. A count of zero or less returns true at once, without touching
            // the buffer.
            while (bytesRemaining > 0)
            {
                byte[] source = _currentBuffer.buffer;
                if (source == null)
                    throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, _command.Connection);

                // Worked example: skipping 10 bytes with 3 left in the buffer skips 3, loads the
                // next PDU, then skips the remaining 7.
                bytesToRead = _currentBuffer.AvailableToRead();

                bytesNext = (bytesRemaining < bytesToRead) ? bytesRemaining : bytesToRead;

                _currentBuffer.SkipBytes(bytesNext);

                bytesRemaining = bytesRemaining - bytesNext;
                bytesRead = bytesRead + bytesNext;

                if (bytesRemaining > 0)
                {
                    // A nonzero status means the next PDU could not be loaded, so the server
                    // errors held for the command are thrown and the cursor stays at the end of
                    // the old data.
                    int res = LoadPdu(true);
                    if (res != 0)
                    {
                        AseErrorCollection errors = AseErrorCollection.GetErrors(_command);
                        throw new AseException(errors);
                    }

                }


            }
            return true;
        }


        /// <summary>
        /// Core slow-path copy used by every typed reader. It fills output from offset 0, crosses
        /// as many PDU boundaries as needed and either fills all numberOfBytes or throws. The
        /// method never returns false.
        /// </summary>
        public bool ReadBufferBytes(byte[] output, int numberOfBytes)
        {
            int bytesRead = 0;
            int bytesRemaining = numberOfBytes;
            int bytesToRead = 0;
            int bytesNext = 0;
            while (bytesRemaining > 0)
            {
                byte[] source = _currentBuffer.buffer;
                if (source == null)
                    throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, _command.Connection);

                bytesToRead = _currentBuffer.AvailableToRead();

                bytesNext = (bytesRemaining < bytesToRead) ? bytesRemaining : bytesToRead;

                // bytesRead is also the write offset into output, so pieces from successive PDUs
                // land end to end.
                _currentBuffer.ReadByte(output, bytesRead, bytesNext);

                bytesRemaining = bytesRemaining - bytesNext;
                bytesRead = bytesRead + bytesNext;
                // The next PDU is loaded only while bytes are still owed, so a read ending exactly
                // at the end of the buffer leaves the old PDU in place.
                if (bytesRemaining > 0)
                {
                    int res = LoadPdu(true);
                    if (res != 0)
                    {
                        AseErrorCollection errors = AseErrorCollection.GetErrors(_command);
                        throw new AseException(errors);
                    }

                }
            }
            return true;
        }


        /// <summary>
        /// Allocates a new array of exactly length bytes, so the result is not shared with the
        /// scratch buffer.
        /// </summary>
        public byte[] ReadBytes(int length)
        {
            byte[] ret1 = new byte[length];
            ReadBufferBytes(ret1, length);
            return ret1;
        }

        /// <summary>
        /// Fast path bumps CurrentPos and returns the byte just passed; if the buffer is used up, a
        /// one-byte ReadBufferBytes loads the next PDU first.
        /// </summary>
        public byte ReadByte()
        {
            if (_currentBuffer.AvailableToRead() >= 1)
            {
                _currentBuffer.CurrentPos += 1;
                return _currentBuffer.buffer[_currentBuffer.CurrentPos - 1];

            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 1);
                return cached_read_buffer[0];
            }



        }

        public bool ReadBoolean()
        {
            byte BVal = ReadByte();
            if (BVal == 0)
                return false;
            else
                return true;

        }


        public short ReadShort()
        {
            if (_currentBuffer.AvailableToRead() >= 2)
            {
                _currentBuffer.CurrentPos += 2;
                // Assembles a little-endian 16-bit value by hand: bytes 0x34 then 0x12 give
                // 0x1234, or 4660.
                return (short)((_currentBuffer.buffer[_currentBuffer.CurrentPos - 1] << 8) | (_currentBuffer.buffer[_currentBuffer.CurrentPos - 2]));
            }
            else
            {
                // The slow path uses the same low-byte-first order on the staged copy, so the
                // result does not depend on where the PDU boundary fell.
                ReadBufferBytes(cached_read_buffer, 2);
                return (short)((cached_read_buffer[1] << 8) | (cached_read_buffer[0]));
            }
        }
        //The int value to be returned is the 32 bit signed integer that was previously put on the stream.

        public int ReadInt()
        {
            //if we have 4 bytes left in the buffer, update the index
            if (_currentBuffer.AvailableToRead() >= 4)
            {
                // Same hand-built little-endian order for 32 bits: bytes 01 00 00 00 give 1 and FF
                // FF FF FF give -1.
                _currentBuffer.CurrentPos += 4;
                return (_currentBuffer.buffer[_currentBuffer.CurrentPos - 1] << 24 | _currentBuffer.buffer[_currentBuffer.CurrentPos - 2] << 16 |
                        _currentBuffer.buffer[_currentBuffer.CurrentPos - 3] << 8 | _currentBuffer.buffer[_currentBuffer.CurrentPos - 4]);
            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 4);
                return (cached_read_buffer[3] << 24 | cached_read_buffer[2] << 16 | cached_read_buffer[1] << 8 | cached_read_buffer[0]);
            }


        }


        /// <summary>
        /// Unlike ReadShort and ReadInt, this and the other BitConverter-based readers decode in
        /// the host machine's byte order.
        /// </summary>
        public Int64 ReadInt64()
        {
            if (_currentBuffer.AvailableToRead() >= 8)
            {
                // BitConverter reads at CurrentPos before the cursor moves, so the value comes
                // from the bytes that are about to be consumed.
                Int64 result = BitConverter.ToInt64(_currentBuffer.buffer, _currentBuffer.CurrentPos);
                _currentBuffer.CurrentPos += 8;
                return result;
            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 8);
                return BitConverter.ToInt64(cached_read_buffer, 0);
            }
        }

        public UInt16 ReadUInt16()
        {
            if (_currentBuffer.AvailableToRead() >= 2)
            {
                UInt16 result = BitConverter.ToUInt16(_currentBuffer.buffer, _currentBuffer.CurrentPos);
                _currentBuffer.CurrentPos += 2;
                return result;
            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 2);
                return BitConverter.ToUInt16(cached_read_buffer, 0);
            }
        }

        public UInt32 ReadUInt32()
        {
            if (_currentBuffer.AvailableToRead() >= 4)
            {
                UInt32 result = BitConverter.ToUInt32(_currentBuffer.buffer, _currentBuffer.CurrentPos);
                _currentBuffer.CurrentPos += 4;
                return result;
            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 4);
                return BitConverter.ToUInt32(cached_read_buffer, 0);
            }
        }

        public UInt64 ReadUInt64()
        {
            if (_currentBuffer.AvailableToRead() >= 8)
            {
                UInt64 result = BitConverter.ToUInt64(_currentBuffer.buffer, _currentBuffer.CurrentPos);
                _currentBuffer.CurrentPos += 8;
                return result;
            }
            else
            {

                ReadBufferBytes(cached_read_buffer, 8);
                return BitConverter.ToUInt64(cached_read_buffer, 0);
            }
        }


        public float ReadFloat()
        {
            if (_currentBuffer.AvailableToRead() >= 4)
            {
                float result = BitConverter.ToSingle(_currentBuffer.buffer, _currentBuffer.CurrentPos);
                _currentBuffer.CurrentPos += 4;
                return result;
            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 4);
                return BitConverter.ToSingle(cached_read_buffer, 0);
            }
        }

        public double ReadDouble()
        {
            if (_currentBuffer.AvailableToRead() >= 8)
            {
                double result = BitConverter.ToDouble(_currentBuffer.buffer, _currentBuffer.CurrentPos);
                _currentBuffer.CurrentPos += 8;
                return result;
            }
            else
            {
                ReadBufferBytes(cached_read_buffer, 8);
                return BitConverter.ToDouble(cached_read_buffer, 0);
            }
        }

        /// <summary>
        /// numOfBytes counts encoded bytes, not characters; with a multibyte code page the string
        /// can hold fewer characters than that.
        /// </summary>
        public string ReadString(int numOfBytes)
        {
            string retString;
            if (_currentBuffer.AvailableToRead() >= numOfBytes)
            {
                retString = _enc.GetString(_currentBuffer.buffer, _currentBuffer.CurrentPos, numOfBytes);
                _currentBuffer.CurrentPos += numOfBytes;
                return retString;
            }
            else
            {
                // A string too long for the 32 KB scratch array gets a freshly allocated buffer of
                // its exact byte length.
                byte[] local_buffer = cached_read_buffer;
                if (cached_read_buffer_size < numOfBytes)
                {
                    local_buffer = new byte[numOfBytes];
                }

                ReadBufferBytes(local_buffer, numOfBytes);
                retString = _enc.GetString(local_buffer, 0, numOfBytes);
                return retString;
            }


        }

        /// <summary>
        /// Decodes with Encoding.Unicode, which is UTF-16 little-endian, so numOfBytes is normally
        /// twice the character count.
        /// </summary>
        public string ReadUnicodeString(int numOfBytes)
        {
            Encoding enc = System.Text.Encoding.Unicode;
            string retString;
            if (_currentBuffer.AvailableToRead() >= numOfBytes)
            {
                retString = enc.GetString(_currentBuffer.buffer, _currentBuffer.CurrentPos, numOfBytes);
                _currentBuffer.CurrentPos += numOfBytes;
                return retString;
            }
            else
            {
                byte[] local_buffer = cached_read_buffer;
                if (cached_read_buffer_size < numOfBytes)
                {
                    local_buffer = new byte[numOfBytes];
                }

                ReadBufferBytes(local_buffer, numOfBytes);
                retString = enc.GetString(local_buffer, 0, numOfBytes);
                return retString;
            }


        }

        /// <summary>
        /// Reads a signed 32-bit day number in which 0 is 1900-01-01. Numbers below -53690, dates
        /// before 1753-01-01, go through the year-1 based helper; the rest use the 1753-based one.
        /// </summary>
        public DateTime ReadDate()
        {

            int dayNum;
            dayNum = this.ReadInt();

            int[] dateArray = new int[3];

            // Worked example: day 0 passes this test, and ToYearMonthDay0 yields 1900, month 1,
            // day 1.
            if (dayNum < BASEDAYS * (-1))
            {
                ToYearMonthDayBefore1753(dayNum, dateArray);
            }
            else
            {
                ToYearMonthDay0(dayNum, dateArray);
            }
            return new DateTime(dateArray[0], dateArray[1], dateArray[2], 0, 0, 0, 0);
        }

        /// <summary>
        /// Reads a 32-bit count of 1/300-second ticks since midnight and returns it on the date
        /// 1900-01-01.
        /// </summary>
        public DateTime ReadTime()
        {
            int timeNum;
            timeNum = this.ReadInt();

            // Only the low 25 bits are kept; any bits above them are dropped before the split into
            // hours, minutes and seconds.
            timeNum &= TIMEMASK;
            // Worked example: 1,098,301 ticks gives hour 1, minute 61 % 60 = 1, second 3661 % 60 =
            // 1, and remainder 1 tick, which is 10 / 3 = 3 milliseconds.
            int hours = timeNum / C300TH_P_HOUR;
            int minutes = (timeNum / C300TH_P_MIN) % 60;
            int seconds = (timeNum / 300) % 60;
            int MS300 = (timeNum % 300) * 10 / 3;

            return new DateTime(1900, 1, 1, hours, minutes, seconds, MS300);
        }

        /// <summary>
        /// Combines the ReadDate day number with the ReadTime tick count; the two 32-bit values are
        /// read in that order.
        /// </summary>
        public DateTime ReadDateTime()
        {
            int dayNum;
            dayNum = this.ReadInt();

            int[] dateArray = new int[3];

            if (dayNum < BASEDAYS * (-1))
            {
                ToYearMonthDayBefore1753(dayNum, dateArray);
            }
            else
            {
                ToYearMonthDay0(dayNum, dateArray);
            }

            int timeNum;
            timeNum = this.ReadInt();

            timeNum &= TIMEMASK;
            int hours = timeNum / C300TH_P_HOUR;
            int minutes = (timeNum / C300TH_P_MIN) % 60;
            int seconds = (timeNum / 300) % 60;
            int MS300 = (timeNum % 300) * 10 / 3;

            return new DateTime(dateArray[0], dateArray[1], dateArray[2], hours, minutes, seconds, MS300);
        }

        /// <summary>
        /// Takes a 64-bit microsecond count and keeps only the time of day, placed on 0001-01-01.
        /// The value is built as text and parsed back, so the microseconds survive as fractional
        /// seconds.
        /// </summary>
        public DateTime ReadBigTime()
        {
            UInt64 totalTime = ReadUInt64();
            int hour, minute, second;
            long micros;
            hour = minute = second = 0;
            micros = 0;
            ParseBigTime(ref hour, ref minute, ref second, ref micros, totalTime);
            // micros is padded to six digits so that 5 microseconds reads as .000005 rather than
            // .5.
            String bigTimeStr = "0001-01-01 " + hour + ":" + minute + ":" + second + "." + micros.ToString("000000");
            return DateTime.Parse(bigTimeStr);
        }

        /// <summary>
        /// Reads a 64-bit microsecond count whose whole days give the date and whose remainder
        /// gives the time of day.
        /// </summary>
        public DateTime ReadBigDateTime()
        {
            UInt64 totalTime = ReadUInt64();
            int[] dateArray = new int[3];
            // One day in microseconds, 86,400,000,000.
            UInt64 microsecondsPerDay = 24UL * 60 * 60 * 1000 * 1000;
            // Worked example: 693,961 whole days minus 693,595 and then 366 gives day 0, which
            // converts to 1900-01-01.
            Int32 totalDays = (Int32)(totalTime / microsecondsPerDay);
            dateArray[0] = 1;
            dateArray[1] = 1;
            dateArray[2] = 1;

            int hour, minute, second;
            long micros;
            hour = minute = second = 0;
            micros = 0;
            // A count below one full day leaves the date at year 1, month 1, day 1 and keeps only
            // the time part.
            if (totalDays > 0)
            {
                totalDays = totalDays - BASEDAYS2;
                totalDays -= 366;
                if (totalDays < BASEDAYS * (-1))
                {
                    ToYearMonthDayBefore1753(totalDays, dateArray);
                }
                else
                {
                    ToYearMonthDay0(totalDays, dateArray);
                }
            }

            ParseBigTime(ref hour, ref minute, ref second, ref micros, totalTime);
            String bigTimeStr = dateArray[0] + "-" + dateArray[1] + "-" + dateArray[2] + " " + hour + ":" + minute + ":" + second + "." + micros.ToString("000000");
            return DateTime.Parse(bigTimeStr);
        }

        /// <summary>
        /// Splits a microsecond count into time parts. Worked example: 3,723,000,005 µs gives hour
        /// 1, minute 2, second 3, and micros = 5, the microsecond remainder 0..999999.
        /// </summary>
        public void ParseBigTime(ref int hour, ref int minute, ref int second, ref long micros, UInt64 totalMicroSeconds)
        {

            UInt64 MILLIS_TO_MICROS = 1000;
            UInt64 SECONDS_TO_MICROS = 1000000;

            UInt64 totalMillis, totalSeconds, totalMinutes;
            UInt64 totalHours;
            totalMillis = totalMicroSeconds / MILLIS_TO_MICROS;
            totalSeconds = totalMillis / MILLIS_TO_MICROS;
            totalMinutes = totalSeconds / 60;
            totalHours = totalMinutes / 60;
            // hour is taken modulo 24, so a full date-time count still gives only the time of day
            // here.
            hour = (int)(totalHours % 24);
            minute = (int)(totalMinutes % 60);
            second = (int)(totalSeconds % 60);
            micros = (long)(totalMicroSeconds % SECONDS_TO_MICROS);

        }

        /// <summary>
        /// Both parts are unsigned 16-bit, so the day number is never negative and the 1753-based
        /// converter is always used; seconds and milliseconds are always zero.
        /// </summary>
        public DateTime ReadSmallDateTime()
        {  /* day is day_number and minute is the number of minutes since dawn time */
            int dayNum = ReadUInt16();

            int[] dateArray = new int[3];

            // Worked example: day 0 with minute 615 gives 1900-01-01 10:15:00.
            ToYearMonthDay0(dayNum, dateArray);

            int timeNum = ReadUInt16();

            int hours = timeNum / 60;
            int minutes = timeNum % 60;
            int seconds = 0;
            int MS300 = 0;
            return new DateTime(dateArray[0], dateArray[1], dateArray[2], hours, minutes, seconds, MS300);
        }


        /// <summary>
        /// length includes one leading sign byte, and the magnitude follows most significant byte
        /// first. A sign byte of 1 makes the result negative, and a length of 1 or less yields zero
        /// without reading anything.
        /// </summary>
        public decimal ReadDecimal(byte precision, byte scale, int length)
        {
            decimal retval;
            if (length <= 1)
            {
                retval = 0;
                return retval;
            }

            byte signByte = ReadByte();
            int realLen = length - 1; /* length of value in bytes on wire */

            /* it should never be more... If it is, something is wrong.
            But to be compatible with native driver, we just back off to sizeof(decimal)  * if realLen > 12 */
            int zero_length = realLen > DECIMAL_MAX_LEN ? realLen : DECIMAL_MAX_LEN;
            // At least 12 bytes are cleared, so a magnitude shorter than 12 bytes is zero-padded
            // after it is reversed.
            byte[] local_buffer = cached_read_buffer;
            if (cached_read_buffer_size < zero_length)
            {
                local_buffer = new byte[zero_length];
            }
            Array.Clear(local_buffer, 0, zero_length);
            ReadBufferBytes(local_buffer, (int)realLen);

            int start = 0;
            // Any bytes beyond the 12 that a decimal can hold are the most significant ones; they
            // must all be zero or an OverflowException is thrown, and they are then skipped.
            if (realLen > DECIMAL_MAX_LEN)
            {
                //In .Net decimal type is 16 bytes, but in Sybase the long is 8 bytes,
                //So 12 bytes + 4 extra; check the last byte and have them ignored if that is zero.
                for (int i = 0; i < realLen - DECIMAL_MAX_LEN; i++)
                    if (local_buffer[i] != 0)
                        throw new System.OverflowException("Value was either too large or too small for a Decimal.");
                start = (int)(realLen - DECIMAL_MAX_LEN);
            }
            int datalen = realLen - start;

            Array.Clear(cached_decimal_buffer, 0, DECIMAL_MAX_LEN);
            Array.Copy(local_buffer, start, cached_decimal_buffer, 0, datalen);
            // Reversing turns the wire order into least-significant-first. Worked example: length
            // 3 with bytes 04 D2 becomes D2 04, so lo = 1234, and with scale 2 the result is
            // 12.34.
            Array.Reverse(cached_decimal_buffer, 0, datalen);
            //The byte[] gotten from user's buffer is in big endian. To use it, it has to be copied as right endian,
            int lo = cached_decimal_buffer[0] | cached_decimal_buffer[1] << 8 | cached_decimal_buffer[2] << 16 | cached_decimal_buffer[3] << 24;
            int mid = cached_decimal_buffer[4] | cached_decimal_buffer[5] << 8 | cached_decimal_buffer[6] << 16 | cached_decimal_buffer[7] << 24;
            int hi = cached_decimal_buffer[8] | cached_decimal_buffer[9] << 8 | cached_decimal_buffer[10] << 16 | cached_decimal_buffer[11] << 24;
            // The three 32-bit words fill the 96-bit decimal mantissa, and the scale places the
            // decimal point.
            return new decimal(lo, mid, hi, (signByte == (byte)1), scale);

        }


        /// <summary>
        /// Decodes through MTNumeric rather than building a decimal directly. Unlike ReadDecimal,
        /// the sign byte is read even when length is 1 or less.
        /// </summary>
        public decimal ReadNumeric(byte precision, byte scale, int length)
        {
            MTNumeric myNum = new MTNumeric(precision, scale);
            byte signByte = ReadByte();
            // The flag is inverted on the way in: a wire sign byte of 1 sets sign to 0, and any
            // other value sets it to 1.
            if (signByte == (byte)1)
            {
                myNum.sign = 0;
            }
            else
            {
                myNum.sign = 1;
            }

            // The first 16 bytes of the shared scratch array are zeroed and become MTNumeric's
            // digit storage, so the conversion must finish before any other read reuses that
            // array.
            for (int i = 0; i < SQL_MAX_NUMERIC_LEN; i++)
                cached_read_buffer[i] = 0;

            myNum.val = cached_read_buffer;

            if (length <= 1)
            {
                return MTNumeric.MTNumericToDecimal(myNum);
            }


            byte[] tmpVal = new byte[length - 1];
            ReadBufferBytes(tmpVal, (int)(length - 1));

            int start = 0;
            // More than 16 magnitude bytes is allowed only if the surplus leading bytes are zero;
            // otherwise a bad-response error is thrown.
            if (length > SQL_MAX_NUMERIC_LEN + 1)
            {
                for (int i = 0; i < length - SQL_MAX_NUMERIC_LEN - 1; i++) //If long, in Sybase it is 8 bytes; +1 is to roll back the byes incrment in previous loop
                {
                    if (tmpVal[i] != 0)
                    {
                        throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, _command.Connection);
                    }
                }
                start = (int)(length - SQL_MAX_NUMERIC_LEN - 1);

            }
            int dataLen = (int)(length - 1 - start);
            // Copies from the end of tmpVal backwards, so val[0] gets the least significant wire
            // byte and the skipped leading zeros are left out.
            for (int i = 0; i < dataLen; i++)
            {
                myNum.val[i] = tmpVal[length - 1 - 1 - i];
            }

            return MTNumeric.MTNumericToDecimal(myNum);

        }
        /// <summary>
        /// A length of 1 or less returns a default AseDecimal without reading the sign byte.
        /// </summary>
        public AseDecimal ReadAseDecimal(byte precision, byte scale, int length)
        {
            AseDecimal decVal = new AseDecimal();
            if (length <= 1)
            {
                return decVal;
            }

            byte aseSign = ReadByte();
            byte[] data = cached_read_buffer;
            if (cached_read_buffer_size < length - 1)
            {
                data = new byte[Math.Max(length - 1, AseDecimal.MAXLENGTH)];
            }
            // Clears AseDecimal.MAXLENGTH bytes before the read, so shorter values arrive
            // zero-padded after their wire bytes.
            Array.Clear(data, 0, AseDecimal.MAXLENGTH);
            ReadBufferBytes(data, (int)(length - 1));
            // For oversized input the leading surplus bytes must be zero or a bad-response error
            // is thrown; the whole array, surplus included, is then given to AseDecimal.
            if (length > AseDecimal.MAXLENGTH)
            {
                for (int i = 0; i < length - AseDecimal.MAXLENGTH - 1; i++)
                {
                    if (data[i] != 0)
                    {
                        throw new AseException(DriverMsgNumber.ERR_BAD_RESPONSE, _command.Connection);
                    }
                }
            }

            //we need not transfer the byte order here because AseDecimal has the some byte order as output buffer
            decVal = new AseDecimal((int)precision, (int)scale, data);
            // The raw wire sign byte is stored unchanged, without the mapping ReadDecimal and
            // ReadNumeric apply.
            decVal._sign = aseSign;
            return decVal;
        }
        /// <summary>
        /// Reads an 8-byte money value as a 64-bit count of ten-thousandths.
        /// </summary>
        public decimal ReadMoney()
        {
            //ASE pattern: 1*10^64 + 2*10^32 + 3*10^0 + 4*10^(-32)
            //ASE data:    1234
            //real input:  0x 0000 0000 0000 04d2
            byte[] Array8 = new byte[8];

            ReadBufferBytes(Array8, 8);
            //Need to modify the byte order from ASE (big endian) to .Net
            byte tmp;
            // Swaps the two 4-byte halves, so wire bytes 4..7 become the low half that
            // BitConverter reads first. Worked example on a little-endian host: bytes 4..7 of D2
            // 04 00 00 and zero elsewhere give 1234, and the result is 0.1234.
            for (int i = 0; i < 4; i++)
            {
                tmp = Array8[i];
                Array8[i] = Array8[4 + i];
                Array8[4 + i] = tmp;
            }
            //.Net conrertion (Little endian pattern):
            // 3*10^64 + 4*10^0

            //.Net conversion - reality :
            //0x 0000 0000 04d2 0000
            //assume data is :1234. This cause overflow, as conevrt it to decimal, not accurate.

            decimal retDecVal = BitConverter.ToInt64(Array8, 0);
            retDecVal /= 10000;  //At present decimal has 28 digitals, no overflow concern
            return retDecVal;
        }


        public decimal ReadShortMoney()
        {
            // Reads the 4-byte money form as a signed int and scales it the same way; 123456
            // becomes 12.3456.
            decimal decVal = (decimal)(this.ReadInt());  //need to be correctly cast
            decVal /= 10000;
            return decVal;
        }

        #region "Blob reader functions"
        //Create a stream reader for Blob data type - image,text
        public byte[] ReadBlobBinaries(int dataLen, int dataType, byte tdsType, int userType, int blobType)
        {
            // Performs the same buffer-size check that LoadPdu makes, because the native stream
            // reader refills this buffer and updates CurrentPos and Occupied itself.
            if (_isFirstLoad == false)
            {
                if (_currentBuffer.buffer.Length != _currentBuffer.BufferSize)
                    _currentBuffer.SetBuffer(_currentBuffer.BufferSize);
            }
            else
            {
                _isFirstLoad = false;
            }
            nint blobReader;
            ulong bytesRead;
            uint outputLength;
            // The native stream reader reports in bytesRead how much blob data is ready. A failing
            // status is turned into an exception by CheckResult before any data is copied.
            int res = Unmanaged.RS_CreateStreamReader(_ursHandle, out blobReader, dataType, tdsType,
                        userType, blobType, dataLen, this._currentBuffer.buffer, out _currentBuffer.CurrentPos, out _currentBuffer.Occupied, out bytesRead);
            CheckResult(res);
            byte[] blobData = null;
            // With zero bytes ready, null is returned rather than an empty array.
            if (bytesRead > 0)
            {
                blobData = new byte[bytesRead];
                res = Unmanaged.RS_GetBlobBytes(blobReader, 0, blobData, 0, (uint)bytesRead, out outputLength);
                try
                {
                    CheckResult(res);
                }
                catch
                {
                    // The reader is closed before the error is rethrown, so a failed copy does not
                    // leave it open.
                    Unmanaged.RS_CloseStreamReader(blobReader);
                    throw;
                }
            }

            // On success the reader is closed after the copy; the status of the close is not
            // checked.
            res = Unmanaged.RS_CloseStreamReader(blobReader);
            return blobData;
        }

        /// <summary>
        /// Character counterpart of ReadBlobBinaries. The array has bytesRead slots, but
        /// actualLength reports how many chars were written, and callers must use that count.
        /// </summary>
        public char[] ReadBlobChars(int dataLen, int dataType, byte tdsType, int userType, int blobType, out int actualLength)
        {
            actualLength = 0;
            if (_isFirstLoad == false)
            {
                if (_currentBuffer.buffer.Length != _currentBuffer.BufferSize)
                    _currentBuffer.SetBuffer(_currentBuffer.BufferSize);
            }
            else
            {
                _isFirstLoad = false;
            }
            nint blobReader = System.IntPtr.Zero;
            ulong bytesRead = 0;
            uint outputLength = 0;
            int res = Unmanaged.RS_CreateStreamReader(_ursHandle, out blobReader, dataType, tdsType,
                        userType, blobType, dataLen, this._currentBuffer.buffer, out _currentBuffer.CurrentPos, out _currentBuffer.Occupied, out bytesRead);
            CheckResult(res);
            char[] blobData = null;
            if (bytesRead > 0)
            {
                blobData = new char[bytesRead];
                res = Unmanaged.RS_GetBlobChars(blobReader, 0, blobData, 0, (uint)bytesRead, out outputLength);
                try
                {
                    CheckResult(res);
                }
                catch
                {
                    Unmanaged.RS_CloseStreamReader(blobReader);
                    throw;
                }
                // actualLength stays 0 when no data was ready, and the method then returns null.
                actualLength = Convert.ToInt32(outputLength);
				/* For CHINESE_CHARSET, there's some empty space in char array. we have to get
				    *  the actual data without those empty space */
            }
            res = Unmanaged.RS_CloseStreamReader(blobReader);

            return blobData;
        }

        #endregion


        #region " IDisposable Support "

        /// <summary>
        /// Has no body, so the buffers and the native handle are neither released nor reset here.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion


        /// <summary>
        /// Converts a day number below -53690 to a proleptic Gregorian date by counting days from
        /// 0001-01-01. The result is written into dateArray as year, month and day.
        /// </summary>
        private void ToYearMonthDayBefore1753(int dayNum, int[] dateArray)
        {
            int datenum;
            int dayOfYear;

            // Adding 693,595 shifts day 0 from 1900-01-01 to a count starting at 0001-01-01, and
            // the increment makes the count 1-based.
            datenum = dayNum + BASEDAYS2;
            datenum++;

            // Starts from an estimate of the year and steps one year at a time until the day of
            // year fits. Worked example: day -53691 gives count 639,905; the guess 1754 yields
            // -365, then 1753 yields 0, and 1752 yields day 366 of a leap year, which is December
            // 31.
            int tmpyear = datenum / 365 + 1;
            int valid_daysofyear;
            int leapcount1;

            int count = 0;
            do
            {
                leapcount1 = LeapCountStart0001(tmpyear - 1);
                dayOfYear = datenum - ((tmpyear - 1) * 365 + leapcount1);

                valid_daysofyear = (LEAPYEAR(tmpyear)) ? 366 : 365;

                if ((dayOfYear <= valid_daysofyear) && (dayOfYear > 0))
                {
                    break;
                }
                else
                {
                    if (dayOfYear <= 0)
                    {
                        tmpyear--;
                    }
                    else
                    {
                        tmpyear++;
                    }
                }
                /*prevent the deadloop already*/
                count++;
            } while (count <= 100000);

            /* I don't want to be rude. Really I don't. But this is more dangerous than being rude.  */
            if (count > 100000)
            {
                // If the search has not settled within the bound, dateArray is left as the caller
                // supplied it.
                return;
            }

            // The month walk subtracts whole months from the day of year until what remains fits,
            // using the leap-year table when needed.
            dateArray[0] = tmpyear;
            int month;
            int tmpDay = dayOfYear;
            if (LEAPYEAR(tmpyear))
            {
                month = 0;
                while (tmpDay > LMONTHDAYS[month])
                {
                    tmpDay -= LMONTHDAYS[month];
                    month++;
                }
            }
            else
            {
                month = 0;
                while (tmpDay > MONTHDAYS[month])
                {
                    tmpDay -= MONTHDAYS[month];
                    month++;
                }
            }
            dateArray[1] = month + 1;
            dateArray[2] = tmpDay;
        }

        /// <summary>
        /// Converts a day number of -53690 or more to a date by counting whole years from 1753.
        /// Years are kept as offsets from BASEYEAR until the end.
        /// </summary>
        private void ToYearMonthDay0(int dayNum, int[] dateArray)
        {
            /* in Sybase, day_number 0 was Jan 1 1900.
             * now I need to convert it to month_number 0 was Jan 1 1753.
             * That is to add 53690. */
            int datenum;
            int dayOfYear;

            // Worked example: day 0 gives count 53,691, and the first guess, year offset 147,
            // gives 53,691 - (147 * 365 + 35) = 1, so the date is day 1 of 1900.
            datenum = dayNum + BASEDAYS;
            datenum++;                 /* 1900.1.1 is 0. all mathmethios is from 1 */


            int tmpyear = datenum / 365;
            int valid_daysofyear; /*because base year is 1,753, it will >= 365,  */
            int leapcount1;

            /* do not worry. It will not be 0 */


            int count = 0;
            do
            {
                // LeapCount(tmpyear - 1) counts the leap years from 1753 through 1753 + tmpyear -
                // 1, so the subtracted total is the day count of all whole years before this one.
                leapcount1 = LeapCount(tmpyear - 1);
                dayOfYear = datenum - (tmpyear * 365 + leapcount1);

                // Leap-year status is tested on the real year, so offset 147 checks 1900, which is
                // not a leap year.
                valid_daysofyear = (LEAPYEAR(tmpyear + BASEYEAR)) ? 366 : 365;

                if ((dayOfYear <= valid_daysofyear) && (dayOfYear > 0))
                {
                    break;
                }
                else
                {
                    if (dayOfYear <= 0)
                    {
                        tmpyear--;
                    }
                    else
                    {
                        tmpyear++;
                    }
                }
                count++;

            } while (count <= 100000);
            /*prevent the deadloop alerady*/

            /* I don't want to be rude. Really I don't. But this is more dangerous than being rude.  */
            if (count > 100000)
            {
                // If the search has not settled within the bound, dateArray is left as the caller
                // supplied it.
                return;
            }


            // Turns the offset back into a calendar year before the leap test that picks the month
            // table.
            tmpyear += BASEYEAR;
            dateArray[0] = tmpyear;

            int month;
            int tmpDay = dayOfYear;
            if (LEAPYEAR(tmpyear))
            {
                month = 0;
                while (tmpDay > LMONTHDAYS[month])
                {
                    tmpDay -= LMONTHDAYS[month];
                    month++;
                }
            }
            else
            {
                month = 0;
                while (tmpDay > MONTHDAYS[month])
                {
                    tmpDay -= MONTHDAYS[month];
                    month++;
                }
            }
            dateArray[1] = month + 1;
            dateArray[2] = tmpDay;
        }


        /// <summary>
        /// Gregorian rule: a year is leap if divisible by 400, or by 4 but not by 100.
        /// </summary>
        private bool LEAPYEAR(int year)
        { return ((year % 400) == 0 || ((year % 4) == 0 && (year % 100) != 0)); }

        /// <summary>
        /// Counts the Gregorian leap years from year 1 through realYear. Worked example: 1752 gives
        /// 438 - 17 + 4 = 425.
        /// </summary>
        private int LeapCountStart0001(int realYear)
        {
            int year_100_dev = realYear / 100;  //should be int
            int year_400_dev = realYear / 400;

            int year_4_dev = realYear / 4;
            return year_4_dev - year_100_dev + year_400_dev;
        }

        /// <summary>
        /// year is an offset from 1753. Counts the leap years from 1753 through 1753 + year by
        /// adding the multiples of 4, subtracting the century years and adding back the multiples
        /// of 400.
        /// </summary>
        private int LeapCount(int year)
        { /* This algorithm assumes 'year' will be less that INT_MAX - CENTURY_ADJUST. */
            int lpCount = (year + CENTURY_ADJUST) / 100;
            // Worked example: offset 146 (1899) gives 36 years divisible by 4 from 1756 on, minus
            // 1 for 1800, which is 35; 2000 is added back once the offset reaches 247.
            lpCount = ((year < CENTURY_400) ? 0 : (((year - CENTURY_400) / 400) + 1)) + ((year < 3) ? 0 : (((year - 3) / 4) + 1)) - lpCount;

            return lpCount;
        }

        /// <summary>
        /// Status 0 is success. Codes from 30001 up are thrown as driver messages. TDS errors throw
        /// the collected server errors, or an AseFailoverException for failover codes. TDS info
        /// codes raise the connection's info-message event without throwing, and any other nonzero
        /// code is ignored.
        /// </summary>
        void CheckResult(int res)
        {
            if (res != 0)
            {
                if (res >= 30001)
                {
                    throw new AseException((DriverMsgNumber)res, _command.Connection);
                }
                else if (Unmanaged.IsTdsError(res))
                {
                    if (!Unmanaged.IsTdsFailover(res))
                    {
                        AseErrorCollection errors = AseErrorCollection.GetErrors(_command);
                        for (int i = 0; i < errors.errorList.Count; i++)
                        {
                            AseError aseError1 = (AseError)errors.errorList[i];
                            // If any collected error has message number 30046, the connection is
                            // closed before the exception is thrown.
                            if (aseError1.MessageNumber == 30046)
                            {
                                _command.Connection.Close();
                            }
                        }
                        throw new AseException(errors);
                    }
                    else
                    {
                        throw new AseFailoverException(AseErrorCollection.GetErrors(_command));
                    }

                }
                else if (Unmanaged.IsTdsInfo(res))
                {
                    _command.Connection.OnInfoMessage(AseInfoMessageEventArgs.Create(_command));
                }
            }
        }


        static int BASEYEAR = 1753; //base year is for jConnect is 1753.
        /// <summary>
        /// Number of days from 1753-01-01 to 1900-01-01, so day -53690 is 1753-01-01.
        /// </summary>
        static int BASEDAYS = 53690; //corresponding to BASEYEAR

        /// <summary>
        /// Number of days from 0001-01-01 to 1900-01-01; the two converters and ReadBigDateTime use
        /// it to move between the two origins.
        /// </summary>
        static int BASEDAYS2 = 693595;

        /// <summary>
        /// With offsets from 1753, (year + 53) / 100 counts the century years 1800, 1900 and so on
        /// that fall in range.
        /// </summary>
        static int CENTURY_ADJUST = 53;
        /// <summary>
        /// Offset of the year 2000 from 1753, which is 247; it is the first multiple of 400 in
        /// range.
        /// </summary>
        static int CENTURY_400 = (2000 - BASEYEAR); // Added 2000 to avoid negative results

        /// <summary>
        /// Time values count 1/300-second ticks, so an hour is 1,080,000 ticks and a minute 18,000.
        /// </summary>
        static int C300TH_P_HOUR = 60 * 60 * 300;
        static int C300TH_P_MIN = 60 * 300;
        static int TIMEMASK = (1024 * 1024 * 32 - 1); // '1FFFFFF' .If time is larger than this, need another number. (Original code in jConnect)
        /// <summary>
        /// Largest magnitude length MTNumeric accepts; longer wire values must carry only leading
        /// zeros beyond it.
        /// </summary>
        internal static int SQL_MAX_NUMERIC_LEN = 16;
        internal static int DECIMAL_MAX_LEN = 12;


        /// <summary>
        /// Month lengths for common years; LMONTHDAYS differs only in February's 29 days.
        /// </summary>
        static int[] MONTHDAYS = { 31, 28, 31, 30, 31, 30,
                                       31, 31, 30, 31, 30, 31 };
        static int[] LMONTHDAYS = { 31, 29, 31, 30, 31, 30,
                                       31, 31, 30, 31, 30, 31 };
    }
}
