/*
 * Holds a signed decimal as an array of single decimal digits, one per byte and most significant
 * first, together with a digit count, a scale and a sign byte. Parse builds the digits from text,
 * and ToString turns them back into text. The float, double and integer conversions read the same
 * digit array. ToAseDecimal turns the whole unscaled digit string into packed base-16 nibbles by
 * repeated long division by 16, using the division table in BcdMatrix. IsValueEqual and
 * Gethashcode look at the raw digit bytes.
 */
using System;
using System.Security.Cryptography;
using System.Globalization;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// BcdDecimal is a decimal data type represented in the DBNUMERIC format
	/// (as expected by the server).
	/// </summary>
	internal struct BcdDecimal
	{
		/*
		 * Size of the byte array value for a Bcd Decimal.
		 */
		internal byte[] _value;
		/// <summary>
		/// Number of digits in use at the front of _value, counting both integer and fractional
		/// digits; the fractional digits are the last _scale of them.
		/// </summary>
		internal int _length;
		private int _scale;
		private int _precision;
		/// <summary>
		/// 1 marks a negative value; every other value is read as non-negative.
		/// </summary>
		internal byte _sign;
		/// <summary>
		/// Parse rejects text with more significant digits than this.
		/// </summary>
		private static readonly byte NUME_MAXPREC = 77;
		private static readonly byte MAXLENGTH = 77;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="precision">The precision requested when creating a Bcd decimal.</param>
		/// <param name="scale">The scale requested when creating a Bcd decimal.</param>
		internal BcdDecimal(int precision, int scale)
		{
			_length = 0;
			_value = null;
			// A precision of 0 is stored as 1 here, while _length below keeps the raw 0.
			_precision = (precision == 0) ? 1 : precision;
			_scale = scale;
			_sign = 0;
			_length = precision;
			_value = new byte[MAXLENGTH];
      
			for (int i = 0; i < MAXLENGTH; i++)
			{
			  _value[i] = 0;
			}
		}

		internal BcdDecimal(int precision, int scale, byte[] value)
		{
		   _length = 0;
		   _value = null;
		   _precision = precision;
		   _scale = scale;
		   _sign = 0;
		   _length = precision;
		   _value = new byte[MAXLENGTH];
		   for (int i = 0; i < MAXLENGTH; i++)
		   {
			  _value[i] = 0;
		   }
		   // value is copied into the front of the 77-byte array, so an input longer than
		   // MAXLENGTH throws IndexOutOfRangeException.
		   for (int i1 = 0; i1 < value.Length; i1++)
		   {
			 _value[i1] = value[i1];
		   }
		 }

		 internal BcdDecimal(byte sign, int precision, int scale, byte[] value)
		 {
		   _sign = sign;
       _length = 0;
       _value = null;
       _precision = precision;
       _scale = scale;
       _length = precision;
       _value = new byte[MAXLENGTH];
       for (int i = 0; i < MAXLENGTH; i++)
       {
         _value[i] = 0;
       }
       for (int i1 = 0; i1 < value.Length; i1++)
       {
         _value[i1] = value[i1];
       } 
		 }

		 /*
		  * Helper method to check to see if 2 values are equal.
		  */ 
		 internal bool IsValueEqual(byte[] comparevalue)
		 {
		   // Compares all MAXLENGTH digit bytes and ignores sign, scale and length. The loop
		   // leaves i below MAXLENGTH only when it finds a mismatch.
		   int i=0;
		   for (; i < MAXLENGTH; i++)
		   {
         if (this._value[i] != comparevalue[i])
         {
           break;
         }
		   }
		   if (i < MAXLENGTH)
			 return false;
		   else
			 return true;
		}
		 

		/// <summary>
		/// Converts BcdDecimal to an AseDecimal
		/// for passing to the server as a query param.
		/// </summary>
		internal AseDecimal ToAseDecimal()
		{
			short digitIndex = 0;
			short count = 0; 
			int num = 0; 
			short ichr = 0;
			int factor = 0; 
			int prod = 0;
			short ich = 0;
			byte[] aseintdec = new byte[MAXLENGTH];

			//Answer, result
			AseDecimal dec = new AseDecimal(_precision, _scale);
			dec._sign = this._sign;
			byte[] resultBytes = dec._value;

			//PackedDecimal, ppd
			byte[] intdec = _value;

			// Builds dmat on the first call, because the division loop below depends on it.
			BcdMatrix.Initialize();

			int length = _precision;

			int num2 = length + 1;
			num = length;

			// Skips leading zero digits, so num ends up as the count of significant digits. If
			// every digit is zero, num is 0 and the division loop never runs.
			for(digitIndex = 0; digitIndex < num2 - 1; digitIndex++)
			{
			if ((int)intdec[digitIndex] != 0)
				break;
			else
				num--;
			}
     
			// Copies the significant digits to the front of a scratch array, because each division
			// pass overwrites that array with its quotient.
			for(short index = 0; digitIndex < num2 - 1; index++)
			{
			aseintdec[index] = intdec[digitIndex];
			digitIndex++;
			}

			int numBytes = dec._length;

			int resultpos = numBytes - 1;

			count  = 0;
       		// Each pass long-divides the decimal digit string by 16, keeps the quotient for the
       		// next pass and emits the remainder as the next hex nibble, least significant first.
       		// Example: for 255 the first pass gives quotient 15 and remainder 15, and the second
       		// gives quotient 0 and remainder 15, so the byte becomes 0xFF.
       		while(num > 0)
			{
				ichr = 0;
				factor = 0;
				ich = 0;
				for ( ; ichr < num; ichr++)
				{
				// prod carries the previous remainder in. dmat[r,d] gives (r*10+d)/16 and
				// (r*10+d)%16. For example dmat[9,5] is 95, which gives 5 remainder 15.
				prod =factor;
				int value = (int)aseintdec[ichr];
				factor = BcdMatrix.dmat[prod,value].remainder;
				prod = BcdMatrix.dmat[prod,value].result;
				// Leading zero quotient digits are dropped, so ich counts the quotient's
				// significant digits.
				if ((ich > 0) || (prod > 0))
					{
					aseintdec[ich] = (byte) prod;
					ich++;
					}
				}
				// Even passes assign the low nibble of the current byte, and odd passes OR in the
				// high nibble and then move one byte to the left.
				if ((count % 2 ) > 0)
				{
				resultBytes[resultpos - 1] |= (byte)(factor<<4);
				resultpos--;
				}
				else 
				resultBytes[resultpos - 1] = (byte)factor;

				num = ich;
				count++;
			}
			return dec;
			
		}

		/// <summary>
		/// Convert object to a Single.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static float ToSingle(BcdDecimal b)
		{
			// An all-zero value parsed from text such as "0" has no digits, so ToString returns an
			// empty string and the value falls back to 0.
			string s = b.ToString();
			if (s.Length > 0)
      {
				return System.Convert.ToSingle(s, CultureInfo.InvariantCulture);
      }
      else
      {
        return System.Convert.ToSingle(0);
			}
		}

		/// <summary>
		/// Convert object to a Double.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static double ToDouble(BcdDecimal b)
		{
      string s = b.ToString();
      if(s.Length > 0)
      {
				return System.Convert.ToDouble( s, CultureInfo.InvariantCulture );
			}
      else
      {
        return System.Convert.ToDouble(0);
			}
		}


		internal static BcdDecimal Parse(string s)
		{
		   // Collects the digits before and after a single '.' into one array, and counts the
		   // fractional digits as the scale. Example: "12.5" gives digits 1,2,5 with precision 3
		   // and scale 1.
		   int stringlength = s.Length;
		   if (stringlength == 0)
		   {
			return new BcdDecimal(1,0);
		   }

		   byte sign = 0;
		   int digitCount = 0;
		   byte[] value = new byte[MAXLENGTH];

		   for(int j = 0;j<MAXLENGTH;j++)
		   {
			value[j]=0;
		   }

		   string st = s.Trim();
		   char[] str = st.ToCharArray();
		   int length = str.Length;
		   int scale = 0;
		   int total_digit = 0;
		   int startindex = 0;

		   if (length == 0)
		   {
			return new BcdDecimal(1,0);
		   }

		   // A leading '+' or '-' is consumed and length shrinks to match, so length + startindex
		   // still marks the end of the text.
		   char c = str[0];
		   if (c == '+') 
		   {
			 sign = 0;
			 startindex ++;
			 length --;
		   }
		   else if (c == '-')
		   {
			 sign = 1;
			 startindex ++;
			 length --;
		   }

		   int decimalIndex = -1;
		   int i;
		   // Advances past leading '0' characters, lowering length at each step. For example,
		   // "012" leaves startindex at 1 and length at 2, so only '1' and '2' are read.
		   for(i = startindex; i < length + startindex; length--, i++)
		   {
			 c = str[i];
			 if (c != '0')
			   break;
		   }
		   startindex = i;

      for (i = startindex; i < length + startindex; i++)
      {
         c = str[i]; 
         if (c <= '9' && c >= '0') 
         { 
            // The check comes before the write, so a 78th digit throws instead of running past the
            // array.
            if (digitCount >= MAXLENGTH)
            {
               throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
            }
            value[digitCount] = (byte) DigitFromChar(c); 
            
            total_digit ++;
            digitCount ++; 

            continue;
         }

         // At the point, length drops by one so that the fraction loop's inclusive bound stops at
         // the last character.
         if (c == '.')
         {
            decimalIndex = i; 
            length --; 
            break; 
         }

         throw new FormatException("The String to parse is not in the expected Format");
      } 

      if (decimalIndex >= 0)
      { 
         // Any character other than a digit, including a second '.', throws FormatException.
         for (int index = (decimalIndex+1); index <= (length + startindex); index++)
         { 
            c = str[index]; 
            if (c <= '9' && c >= '0') 
            {
               if (digitCount >= MAXLENGTH)
               {
                  throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
               }
               value[digitCount] = (byte) DigitFromChar(c);
               
               total_digit++; 
               scale++;
               digitCount ++; 
               continue; 
            }
           
            throw new FormatException("The String to parse is not in the expected Format");
         } 
      } 
      
      if (total_digit > NUME_MAXPREC)
      {
         throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
      } 
      // Trailing fractional zeros are kept, so "1.50" gets scale 2.
      return new BcdDecimal(total_digit,scale, value) {_sign = sign}; 
		}

		public override String ToString()
		{
			char[] charString = new Char[NUME_MAXPREC + 2];
			int iloop = 0;
			int i = 0;
			// z is the number of integer digits. Leading zeros among them are skipped, but the
			// last one is always kept, so [0,5,2] with scale 1 prints "5.2".
			int z = _length - _scale;

			for (iloop = 0; (iloop < (z-1)) && (_value[iloop] == 0); iloop ++)
			{} 

			for (; iloop < z; iloop ++, i++)
			{ 
					charString[i] = CharFromDigit(_value[iloop]); 
			} 

			int start = iloop; 

			int end = _length - 1; 

			if (iloop >= 0) 
			{ 
			if (_scale > 0) 
			{ 
				// When there is a fraction but no integer digit was written, a '0' is emitted
				// before the point.
				if (i == 0)
				{
						charString[i ++] = '0'; 
				} 

				if (end >= 0) 
				{ 
						charString[i ++] = '.';
				} 
			} 
			} 

			if ((start < end) && (start > 0) && (end >= 0)) 
			{
			end = (_length - 1); 
			}


			for ( ;start <= end; i++, start ++)
			{ 
				charString[i] = CharFromDigit(_value[start]); 
			} 

		    // One extra slot is reserved for the '-' sign. charString has room for 77 digits plus
		    // a '0' and a '.'.
		    int charArrayLength = (_sign == 1) ? i + 1 : i; 

			char[] output = new Char[charArrayLength]; 

		    int outputIndex = 0; 

		    if (_sign == 1) 
		       output[outputIndex ++] = '-'; 

		    for (iloop = 0;iloop < i; iloop ++, outputIndex ++) 
		    {
		       output[outputIndex] = charString[iloop]; 
		    } 

		    return new String(output);
		}

		/// <summary>
		/// Convert a BcdDecimal object to an Int64
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static Int64 ToInt64( BcdDecimal b )
		{
		   return ToIntegerValue(b, TypeCode.Int64);
		}

		/// <summary>
		/// Convert object to a Int32.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static int ToInt32( BcdDecimal b )
		{
		   int value = (int)ToIntegerValue(b, TypeCode.Int32);
		   return value;
		}

		/// <summary>
		/// Convert object to a Int16.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static Int16 ToInt16( BcdDecimal b )
		{
		   Int16 value = (Int16)ToIntegerValue(b, TypeCode.Int16);
		   return value;
		}

		/// <summary>
		/// Convert object to a sbyte.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static sbyte ToSByte( BcdDecimal b )
		{
		   sbyte value = (sbyte)ToIntegerValue(b, TypeCode.SByte);
		   return value;
		}

		/// <summary>
		/// Convert BcdDecimal to a unsigned Int64
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static UInt64 ToUInt64( BcdDecimal b )
		{
		   return ToUIntegerValue(b, TypeCode.UInt64);
		}

		/// <summary>
		/// Convert BcdDecimal to a unsigned Int32
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static UInt32 ToUInt32( BcdDecimal b )
		{
		   return (UInt32)ToUIntegerValue(b, TypeCode.UInt32);
		}

		/// <summary>
		/// Convert BcdDecimal to a unsigned Int16
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static UInt16 ToUInt16( BcdDecimal b )
		{
		   return (UInt16)ToUIntegerValue(b, TypeCode.UInt16);
		}

		/// <summary>
		/// Convert BcdDecimal to a unsigned byte 
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		internal static byte ToByte( BcdDecimal b )
		{
		   return (byte)ToUIntegerValue(b, TypeCode.Byte);
		}


		/// <summary>
		/// Converts BcdDecimal to Int64.
		/// </summary>
		/// <param name="b">A BcdDecimal object.</param>
		/// <param name="intType">The int type.</param>
		/// <returns>A Int64 type integer</returns>
		internal static Int64 ToIntegerValue(BcdDecimal b, TypeCode intType)
		{
		   UInt64 value = 0;
		   Int64 returnvalue;
		   Int64 min = 0;
		   Int64 max = 0;
		   UInt64 umax;
		   
		   switch (intType)
		   {
			  case TypeCode.SByte:
				 max = SByte.MaxValue;
				 min = SByte.MinValue;
				 break;
			  case TypeCode.Int16:
				 max = Int16.MaxValue;
				 min = Int16.MinValue;
				 break;
			  case TypeCode.Int32:
				 max = Int32.MaxValue;
				 min = Int32.MinValue;
				 break;
			  case TypeCode.Int64:
				 max = Int64.MaxValue;
				 min = Int64.MinValue;
				 break;
		   }

		   int index;
		   int zz;
		   // Only the integer digits are read, so the fraction is truncated and not rounded.
		   for (index = 0, zz = (b._length - b._scale); index < zz; index ++)
		   {
			  // A negative value may reach the magnitude of min, which is one more than max. For
			  // SByte, "-128" passes and returns -128, while "128" passes the first check (12 is
			  // not above 12) but fails the second (120 is above 127 - 8), so it throws.
			  umax = (UInt64)((b._sign == 1) ? -min : max); 
			  if (value > (umax/10))
			  {
				 throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
			  }
			  value *= 10;
			  // The check runs before the add, so value never goes past umax.
			  if (value > (umax - b._value[index]))
			  {
				 throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
			  } 
			  value += b._value[index];
		   }
		   returnvalue = (Int64)((b._sign == 1) ? (UInt64)(-(Int64)value) : value);

		   return returnvalue;
		}

		/// <summary>
		/// Converts BcdDecimal to UInt64.
		/// </summary>
		/// <param name="b">The BcdDecimal object to be converted.</param>
		/// <param name="intType">The unsigned int type.</param>
		/// <returns>A UInt64 type integer stored in a Int64</returns>
		internal static UInt64 ToUIntegerValue(BcdDecimal b, TypeCode intType) 
		{
		   // Any negative sign is rejected, even when the magnitude is zero.
		   if (b._sign == 1)
		   {
			  throw new AseException(DriverMsgNumber.ERR_BAD_CONVERT, null);
		   }

		   UInt64 value = 0;
		   UInt64 max = 0;

		   switch (intType)
		   {
			  case TypeCode.Byte:
				 max = Byte.MaxValue;
				 break;
			  case TypeCode.UInt16:
				 max = UInt16.MaxValue;
				 break;
			  case TypeCode.UInt32:
				 max = UInt32.MaxValue;
				 break;
			  case TypeCode.UInt64:
				 max = UInt64.MaxValue;
				 break;
		   }

		   int index;
		   int zz;
		   for (index = 0, zz = (b._length - b._scale); index < zz; index ++)
		   {
			  if (value > (max / 10))
			  {
				 throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
			  }
			  value *= 10;
			  if (value > (max - b._value[index]))
			  {
				 throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW, null);
			  }
			  value += b._value[index];
		   }

		   return value;
		}

		internal int Gethashcode()
		{
		   // A digit count of zero returns 0 without hashing.
		   if (_length == 0)
		   {
			  return 0;
		   }
		 
		   SHA1Managed sha = new SHA1Managed(); 
		   long hashKey = 0;
		   // Only the first _length digit bytes are hashed. The SHA-1 bytes are summed, then the
		   // scale is added and the result is negated for a negative sign, so equal digits, scale
		   // and sign give equal codes.
		   byte[] hash = sha.ComputeHash(this._value, 0, this._length);
		   int newkey = 0;
		   int hashvalue;
		   foreach (byte b in hash)
		   {
			hashvalue=(int)b;
			hashKey = hashvalue + newkey;
			if (hashKey > Int32.MaxValue)
			 newkey = 0;
			newkey += hashvalue;
		   }
		   hashKey = newkey + _scale;
		   if (hashKey < Int32.MaxValue)
			 newkey += this._scale;
		   if (_sign == 1)
		   {
			  newkey = -newkey;
		   }
			 return newkey;
		}
		private static char CharFromDigit(uint uDigit)
		{
			return (char)(uDigit + '0');
		}

		private static uint DigitFromChar(char a)
		{
			return (uint)a - (int)'0';
		}
	}
}
