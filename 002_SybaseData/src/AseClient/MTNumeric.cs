/*
 * Holds a fixed-point number in the sequential layout passed to unmanaged code: precision, scale,
 * a sign byte where 1 means non-negative and 0 negative, and a 16-byte little-endian integer. One
 * constructor reverses the byte order of an AseDecimal's stored value, and another derives scale,
 * precision and bytes from a .NET decimal. A third makes an all-zero value with a given precision
 * and scale. MTNumericToDecimal sums the bytes back into an integer and divides by ten to the
 * scale.
 */
using System.Runtime.InteropServices;

namespace Sybase.Data.AseClient
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct MTNumeric
    {
        internal byte precision;
        internal byte scale;
        internal byte sign;
        /// <summary>
        /// Marshals as exactly 16 inline bytes, so val must hold 16 elements before the struct is
        /// passed on; every constructor allocates it at that size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        internal byte[] val;

        internal MTNumeric(AseDecimal inDecimal, int usePrecision, int useScale)
        {
            // The AseDecimal sign convention is inverted here: _sign 0 becomes sign byte 1
            // (non-negative), and any other value becomes 0.
            sign = (inDecimal._sign == 0) ? (byte)1 : (byte)0;

            // A positive useScale or usePrecision overrides the decimal's own value; zero or
            // negative keeps it.
            scale = (useScale > 0) ? (byte)useScale : (byte)inDecimal.Scale;
            precision = (usePrecision > 0) ? (byte)usePrecision : (byte)inDecimal.Precision;

            // Bytes 0 through _length-2 of the source are copied in reverse, so the first source
            // byte lands highest: with _length 3, tdsValue[0] goes to val[1] and tdsValue[1] to
            // val[0].
            int mapinx = inDecimal._length - 2;
            byte[] tdsValue = inDecimal._value;

            // Reset the val array to 0.
            val = new byte[16];
            for (int i = 0; i < 16; ++i)
            {
                val[i] = (byte)0;
            }
            for (int n = mapinx; n > -1; n--)
            {
                val[n] = tdsValue[mapinx - n];
            }
        }

        internal MTNumeric(decimal decval, int usePrecision, int useScale, AseDbType aseDbType)
        {
            decimal decOut;
            bool isBelowOne = false;
            bool sign_neg = false;

            bool isMoney = (aseDbType == AseDbType.Money || aseDbType == AseDbType.SmallMoney);

            // From here on the code works on the magnitude; sign_neg remembers the original sign
            // for the money handling below.
            if (decval < (decimal)0)
            {
                this.sign = 0;
                decOut = System.Decimal.Negate(decval);
                sign_neg = true;
            }
            else
            {
                this.sign = 1;
                decOut = decval;
            }

            if (decOut < (decimal)1)
            {
                isBelowOne = true;
            }

            scale = 0;
            // Shifts the decimal point right until no fraction remains, counting digits: 12.345
            // ends as 12345 with scale 3.
            while ((decOut - System.Decimal.Truncate(decOut)) > (decimal)0)
            {
                scale++;
                decOut = decOut * (decimal)10;
            }

            // Pads with zeros up to the requested scale: with useScale 5, 12345 becomes 1234500
            // with scale 5.
            while (scale < useScale)
            {
                scale++;
                decOut = decOut * (decimal)10;
            }

            // Negative Money and SmallMoney values go back to a negative integer, so the byte loop
            // below writes them in two's-complement form rather than as a magnitude.
            if (sign_neg == true)
            {
                if (isMoney == true)
                {
                    decOut = System.Decimal.Negate(decOut);
                }
            }

            #region Calculate the precision
            // For values below one the digit count is the scale, with a minimum of one: 0.05 gives
            // precision 2, and 0 gives 1.
            if (isBelowOne)
            {
                this.precision = this.scale;
                if (this.precision <= 0)
                {
                    this.precision++;
                }
            }
            else
            {
                this.precision = 0;
                // Counts decimal digits by comparing against growing powers of ten: 1234500 passes
                // 1 through 1000000, giving 7. If the power of ten overflows decimal, the count
                // stops there.
                decimal decCmp = (decimal)1;
                while (decCmp <= decOut)
                {
                    this.precision++;
                    try
                    {
                        decCmp = decCmp * (decimal)10;
                    }
                    catch
                    {
                        break;
                    }
                }
            }

            // Raises precision to usePrecision when that is larger; it is never lowered here.
            while (this.precision < usePrecision)
            {
                this.precision++;
            }

            // AseDecimal.MAXPRECISION (38) is the maximum number of digits this layout accepts.
            if (this.precision > AseDecimal.MAXPRECISION)
            {
                throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, (AseConnection)null);
            }
            #endregion

            this.val = new byte[16];
            long calcbit = 0;

            // Writes the integer least significant byte first. For negative money the remainder is
            // negative, and the byte cast keeps its two's-complement low byte. Subtracting one
            // after a nonzero byte turns the truncating division into a floor, so -1 fills all 16
            // bytes with 255.
            for (int i = 0; i < 16; i++)
            {
                calcbit = (long)(decOut % (decimal)256);
                this.val[i] = (byte)calcbit;
                decOut = System.Decimal.Truncate(decOut / (decimal)256);
                if (sign_neg == true)
                {
                    if ((isMoney == true) && (this.val[i] != 0))
                        decOut = decOut - (decimal)1;
                }
            }
        }

        /// <summary>
        /// Zero value with the given precision and scale and a non-negative sign byte.
        /// </summary>
        internal MTNumeric(byte prec, byte scale)
        {
            this.val = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                this.val[i] = (byte)0;
            }
            this.precision = prec;
            this.scale = scale;
            this.sign = 1;
        }

        /// <summary>
        /// Finds the highest nonzero byte, then adds each byte's low and high nibble at increasing
        /// powers of 16, which totals the bytes as a little-endian integer. For example, val[0]
        /// 0x39 and val[1] 0x30 give 12345, and scale 2 turns that into 123.45. The multiplier
        /// stops at the last used byte, and an all-zero array returns 0.
        /// </summary>
        internal static decimal MTNumericToDecimal(MTNumeric mtnum)
        {
            decimal decOut = new decimal(0);
            decimal decMul = new decimal(1);

            int lastbyte = 0;
            int i;
            for (i = 15; i >= 0; i--)
            {
                if (mtnum.val[i] != 0)
                {
                    lastbyte = i;
                    break;
                }
            }

            for (int n = 0; n <= lastbyte; n++)
            {
                byte tdsByte = mtnum.val[n];
                int nibbleOne = tdsByte % 16;
                int nibbleTwo = tdsByte / 16;

                decOut = decOut + (decMul * (decimal)nibbleOne);
                decMul = decMul * (decimal)16;
                decOut = decOut + (decMul * (decimal)nibbleTwo);
                if (lastbyte != n)
                {
                    decMul = decMul * (decimal)16;
                }
            }

            decimal decScale = new decimal(1);
            int scale = mtnum.scale;

            for (int sc = 0; sc < scale; sc++)
            {
                decScale = decScale * (decimal)10;
            }

            decOut = decOut / decScale;

            // Sign byte 0 means negative; any other value leaves the result positive.
            if (mtnum.sign == 0)
            {
                decOut = System.Decimal.Negate(decOut);
            }
            return decOut;
        }
    }
}
