/*
 * Represents an ASE numeric value as a sign byte, a 33-byte buffer whose first _length - 1 bytes
 * hold the unscaled magnitude in base 256 with the highest byte first, and a precision and scale;
 * a null buffer is the null value. Values are built from System.Decimal, from raw bytes of a given
 * precision and scale, or from text through BcdDecimal. Text, numeric read-outs and rescaled
 * copies pass through the private ToBcdDecimal, which splits the bytes into nibbles, runs them
 * through BcdMatrix.pmat to build a digit string, and then drops, rounds, floors or pads digits to
 * reach the requested scale. The conversion at the value's own precision and scale is cached in
 * _bcdValue. Comparisons decide by bytes when sign, scale and precision all match, and otherwise
 * order by sign and then compare magnitudes brought to a common scale.
 */
using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Provides encapsulation of facilities for Sybase ASE numeric data type. 
	/// </summary>
	public struct AseDecimal : System.IComparable
	{
		#region Public Static Fields

		/// <summary>
		///  Maximum input Precision.
		/// </summary>
		public static readonly byte	MAXPRECISION	= 38;
		
		/// <summary>
		///  Maximum input Scale.
		/// </summary>
		public static readonly byte	MAXSCALE		= MAXPRECISION;

		/// <summary>
		///  Maximum length of (numeric) decimal values.
		/// </summary>
		public static readonly byte	MAXLENGTH		= 33;

		/// <summary>
		///  internal Maximum Precision.
		/// </summary>
		public static readonly byte	MAXOUTPUTPRECISION	= 77;
		
		/// <summary>
		///  internal Maximum Scale.
		/// </summary>
		public static readonly byte	MAXOUTPUTSCALE = MAXOUTPUTPRECISION;

		/// <summary>
		/// Smallest byte length in the tables; ComputePrecisionFromLength subtracts it to index
		/// _lentoprec.
		/// </summary>
		private static readonly byte	NUME_MINLEN		= 2;
		private static readonly byte	NUME_MAXPREC	= 77;
		/// <summary>
		/// Size of the digit work arrays in ToBcdDecimal: one more than 77 digits, and more than
		/// the 64 nibbles that 32 data bytes split into.
		/// </summary>
		private static readonly byte	NUME_MAXBCDPREC = 78;
		/// <summary>
		/// Precision for each byte length from 2 to 33, indexed by length - 2; for example, length
		/// 17 gives 38.
		/// </summary>
		private static readonly byte[]	_lentoprec		=
			{					2,   4,   7,   9,   12,  14, 16, 19, 21, 24, 26,   28,   31, 
								33,  36,  38,  40,  43, 45, 48, 50, 52, 55, 57,   60,   62, 
								65,  67,  69,  72,  74, NUME_MAXPREC};
		/// <summary>
		/// Byte length for each precision from 0 to 77, indexed by the precision itself; precision
		/// 38 needs 17 bytes, precision 3 needs 3, and the largest entry, 33, equals MAXLENGTH.
		/// </summary>
		private static readonly int[]	_prectolen		=
			{	2,   2,   2,   3,   3,   4,   4,   4,   5,   5,   6,   6,   6,   7,   7,   
				8,   8,   9,   9,   9,  10,  10,  11,  11,  11,  12,  12,  13,  13,  14,  
				14,  14,  15,  15,  16,  16,  16,  17,  17,  18,  18,  19,  19,  19,  20,  
				20,  21,  21,  21,  22,  22,  23,  23,  24,  24,  24,  25,  25,  26,  26,  
				26,  27,  27,  28,  28,  28,  29,  29,  30,  30,  31,  31,  31,  32,  32,  
				33,  33,  33  };

		/// <summary>
		///  Smallest value that can be held.
		/// </summary>
		public static readonly AseDecimal	MinValue	= Parse("-99999999999999999999999999999999999999");

		/// <summary>
		///  Largest value that can be held.
		/// </summary>
		public static readonly AseDecimal	MaxValue	= Parse("99999999999999999999999999999999999999");

		/// <summary>
		///  Zero value.
		/// </summary>
		public static readonly AseDecimal	Zero		= Parse("0");
		#endregion // Public Static Fields

		#region Fields

		/// <summary>
		/// 0 for zero or positive values and nonzero for negative ones; the decimal constructor
		/// sets 1.
		/// </summary>
		internal byte		_sign;
		/// <summary>
		/// Always MAXLENGTH bytes when set; null marks the null value, which is also what
		/// default(AseDecimal) holds.
		/// </summary>
		internal byte[]		_value;
		/// <summary>
		/// Byte count from _prectolen for the precision; the magnitude occupies the first _length -
		/// 1 bytes.
		/// </summary>
		internal int		_length;
		int			_scale;
		int			_precision;

		/// <summary>
		/// Caches the conversion at the value's own precision and scale, filled by the
		/// parameterless ToBcdDecimal on first use.
		/// </summary>
		System.Nullable<BcdDecimal> _bcdValue;
		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Builds a zero of the given shape; precision 0 is stored as 1, and precisions outside 0
		/// to 77 throw from ComputeLengthFromPrecision. Scale is not checked against precision.
		/// </summary>
		public AseDecimal(int precision, int scale)
		{
			_length			= 0;
			_value			= null;
			_precision		= precision == 0 ? 1 : precision;
			_scale			= scale;
			_sign			= 0;

			_length			= ComputeLengthFromPrecision(_precision);
			_value			= new byte[MAXLENGTH];

			for (int j = 0; j < MAXLENGTH; j++)
			{
				_value[j] = 0x00;
			}
			_bcdValue		= null;
		}

		/// <summary>
		/// Copies the shape and the first _length bytes into a new buffer, so the two values share
		/// no storage, and clears the cache. A null input gives a zero with precision and length 0
		/// rather than a null, because a buffer is always allocated.
		/// </summary>
		public AseDecimal(AseDecimal inputDecimal)
			: this()
		{
			_sign = inputDecimal._sign;
			_value = null;
			_precision = inputDecimal._precision;
			_scale = inputDecimal._scale;
			_length = inputDecimal._length;

			_value = new byte[MAXLENGTH];
			for(int iValue = 0, j = 1; iValue < _length; iValue++, j++)
			{
				_value[iValue] = inputDecimal._value[iValue];
			}
			_bcdValue = null;
		}
		
		/// <summary>
		/// value must hold at least the length that _prectolen gives for precision, and only that
		/// many bytes are copied; unlike the two-argument constructor, precision 0 stays 0.
		/// </summary>
		public AseDecimal(int precision, int scale, byte[] value)
		{
			_length			= 0;
			_value			= null;
			_precision		= precision;
			_scale			= scale;
			_sign			= 0;

			int len = ComputeLengthFromPrecision(precision);

			_length			= len;
			_value			= new byte[MAXLENGTH];

			for (int j = 0; j < MAXLENGTH; j++)
			{
				_value[j] = 0x00;
			}

			for (int i = 0; i < len; i++)
			{
				_value[i] = value[i];
			}
			_bcdValue		= null;
		}

		public AseDecimal(decimal value)
		{
			_value = null;
			_length			= 0;
			_bcdValue		= null;

			decimal	magnitude;
			if (value < 0)
			{
				_sign	= 0x01;
				magnitude	= Decimal.Negate(value);
			}
			else
			{
				_sign	= 0x00;
				magnitude	= value;
			}
			_precision	= 0;
			_scale		= 0;

			int[] bits = Decimal.GetBits(magnitude);

			// Bits 16 to 23 of the flags word hold the scale of a System.Decimal. The digits stored
			// are those of the unscaled integer, so the precision counts the scale's digits too, and
			// is at least the scale and at least 1, as Parse gives.
			_scale = (byte)((bits[3] & 0xFF0000) >> 16);
			// Rebuilding from the three low words with scale 0 yields the unscaled integer, so
			// 3.00 becomes 300.
			magnitude = new decimal(bits[0], bits[1], bits[2], false, 0);
			_precision = Math.Max(ComputePrecision(magnitude), Math.Max(_scale, 1));
			if (_precision > MAXPRECISION)
			{
				throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW);
			}
			_length = ComputeLengthFromPrecision(_precision);

			_value = new byte[MAXLENGTH];
			System.Int64 intermediateResult	= 0;
			// The magnitude is written as base-256 bytes, highest byte first, in the first
			// _length - 1 bytes that ToBcdDecimal reads. Example: 3.00 (precision 3, length 3)
			// gives bytes 1 and 44.
			for(int iByte = _length - 2; iByte >= 0; iByte--)
			{
				intermediateResult	= (System.Int64)(magnitude % 256);
				_value[iByte]		= (byte)intermediateResult;
				// Dividing by 256 and truncating moves the next base-256 digit into place; bytes
				// at _length - 1 and beyond stay zero.
				magnitude				= Decimal.Truncate(magnitude / 256);
			}
		}
		#endregion // Constructors

		#region Public Static Methods

		/// <summary>
		/// Zero is tested before the sign byte, so a zero with sign 1 still gives 0; isValueEqual
		/// compares all 33 bytes against a fresh zero buffer.
		/// </summary>
		public static int Sign( AseDecimal value )
		{
			if( value.IsNull )
			{
				return 0;
			}

			AseDecimal zero = new AseDecimal(1,0);
			if (AseDecimal.isValueEqual(zero, value))
			{
				return 0;
			}

			if( !value.IsPositive )
			{
				return -1;
			}
			return 1;
		}
		
		/// <summary>
		/// Two nulls are equal, a null and a non-null are not, and anything that is not an
		/// AseDecimal, null included, gives false.
		/// </summary>
		public override bool Equals(Object value)
		{
			if( !( value is AseDecimal) )
			{
				return false;
			}

			AseDecimal n2 = (AseDecimal)value;
			if (n2.IsNull || this.IsNull)
				return (n2.IsNull && this.IsNull);

			return this == n2;
		}

		/// <summary>
		/// Both null gives true and one null gives false; otherwise isEqual decides, so 1.0 and
		/// 1.00 are equal although their shapes differ.
		/// </summary>
		public static bool
		operator == (AseDecimal a, AseDecimal b)
		{
			if (a.IsNull == false && b.IsNull == false)
				return AseDecimal.isEqual(a, b);

			if (a.IsNull == true && b.IsNull == true)
					return true;

			return false;
		}

		/// <summary>
		/// Unlike ==, a null on either side gives false here, so when exactly one side is null both
		/// == and != return false.
		/// </summary>
		public static bool
		operator != (AseDecimal a, AseDecimal b)
		{
			if (a.IsNull == false && b.IsNull == false)
				return (!AseDecimal.isEqual(a, b));
			return false;
		}

		/// <summary>
		/// Each ordering operator returns false when either side is null.
		/// </summary>
		public static bool
		operator <= (AseDecimal a, AseDecimal b)
		{
			if (a.IsNull == false && b.IsNull == false)
				return AseDecimal.isLessThanOrEqual(a, b);
			return false;
		}

		public static bool
		operator >= (AseDecimal a, AseDecimal b)
		{
			if (a.IsNull == false && b.IsNull == false)
				return AseDecimal.isGreaterThanOrEqual(a, b);
			return false;
		}

		public static bool
		operator < (AseDecimal a, AseDecimal b)
		{
			if (a.IsNull == false && b.IsNull == false)
				return AseDecimal.isLessThan(a, b);
			return false;
		}

		public static bool
		operator > (AseDecimal a, AseDecimal b)
		{
			if (a.IsNull == false && b.IsNull == false)
				return AseDecimal.isGreaterThan(a, b);
			return false;
		}

		/// <summary>
		/// An empty string gives a zero of precision 1 and scale 0; other text is parsed by
		/// BcdDecimal, and any exception it throws propagates.
		/// </summary>
		public static AseDecimal Parse(string s)
		{
			AseDecimal decimalValue;
			if( s.Length > 0 )
			{
				decimalValue = BcdDecimal.Parse(s).ToAseDecimal();		
			}
			else
			{
				decimalValue = new AseDecimal(1, 0);
			}

			return decimalValue;
		}

		/// <summary>
		/// Parse errors never escape: any exception from BcdDecimal becomes false, with result set
		/// to Zero. An empty string counts as success and yields Zero.
		/// </summary>
		public static bool TryParse(string s, out AseDecimal result)
		{
			AseDecimal decimalValue	= Zero;
			if( s.Length > 0 )
			{
				try
				{
					decimalValue = BcdDecimal.Parse(s).ToAseDecimal();

				}
				catch (System.Exception)
				{
					result = decimalValue;
					return false;
				}
			}

			result = decimalValue;
			return true;
		}
		#endregion // Public Static Methods

		#region IComparable Members

		/// <summary>
		/// A null value hashes to 0; otherwise the hash comes from the cached BcdDecimal at the
		/// value's own precision and scale, which is computed first.
		/// </summary>
		public override int GetHashCode()
		{
			if (this.IsNull)
				return 0;
			
			ToBcdDecimal();
			if (_bcdValue.HasValue)
				return _bcdValue.Value.Gethashcode();

			return 0;
		}

		/// <summary>
		/// Anything that is not an AseDecimal, null included, throws ERR_INVALID_NUMERIC instead of
		/// being ordered.
		/// </summary>
		public int CompareTo(Object value)
		{
			if(!(value is AseDecimal))
			{
				throw new AseException(DriverMsgNumber.ERR_INVALID_NUMERIC);
			}
			AseDecimal n2 = (AseDecimal)value;
			return this.CompareTo(n2);
		}

		/// <summary>
		/// A null sorts before every non-null value and equals another null; otherwise the &lt; and
		/// &gt; operators decide.
		/// </summary>
		public int CompareTo(AseDecimal value)
		{
			if(this.IsNull)
			{
				if (!value.IsNull)
					return -1;

				return 0;
			}

			if(value.IsNull)
				return 1;

			if(this < value)
			{
				return -1;
			}
			if(this > value)
			{
				return 1;
			}
			return 0;
		}
		#endregion // IComparable Members

		#region Public Properties

		public int Precision
		{
			get
			{
				return _precision;
			}
		}
		public int Scale
		{
			get
			{
				return _scale;
			}
		}

		public bool IsNull
		{
			get
			{
				return (_value == null);
			}
		}

		public bool IsNegative	
		{
			get
			{
				return _sign > 0;
			}
		}	

		/// <summary>
		/// A zero with sign 0 counts as positive here; Sign checks for zero before reading this.
		/// </summary>
		public bool IsPositive	
		{
			get
			{
				return _sign == 0;
			}
		}	
		#endregion // Public Properties

		#region Public Instance Methods

		/// <summary>
		/// Converts through a truncating ToBcdDecimal: a smaller scale drops digits, while a larger
		/// one appends zeros and throws ERR_DATA_OVERFLOW if they do not fit in outputPrecision.
		/// Example: 12.345 converted to (5, 1) gives 12.3.
		/// </summary>
		public AseDecimal ToAseDecimal(int outputPrecision, int outputScale)
		{
			BcdDecimal output = ToBcdDecimal(outputPrecision, outputScale, MathFunctions.NUME_TRUNCATE);
			return output.ToAseDecimal();
		}

		/// <summary>
		/// A null value yields a null string; otherwise the cached BcdDecimal does the formatting.
		/// </summary>
		public override string ToString()
		{
			if (this.IsNull)
				return null;

			ToBcdDecimal();

			if (_bcdValue.HasValue)
				return _bcdValue.Value.ToString();
			return null;
		}

		/// <summary>
		/// Reuses the cached conversion when present. A null value reaches the IsNull check in
		/// ToBcdDecimal, which throws ERR_INVALID_NUMERIC; range handling is left to BcdDecimal.
		/// The other To methods below follow the same pattern.
		/// </summary>
		public SByte ToSByte()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToSByte(_bcdValue.Value);

			return 0;
		}

		public Byte ToByte()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToByte(_bcdValue.Value);

			return 0;
		}

		public Int16 ToInt16()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToInt16(_bcdValue.Value);

			return 0;
		}

		public UInt16 ToUInt16()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToUInt16(_bcdValue.Value);

			return 0;
		}

		public UInt32 ToUInt32()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToUInt32(_bcdValue.Value);

			return 0;
		}

		public UInt64 ToUInt64()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToUInt64(_bcdValue.Value);

			return 0;
		}

		public Int32 ToInt32()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToInt32(_bcdValue.Value);

			return 0;
		}

		public Int64 ToInt64()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToInt64(_bcdValue.Value);

			return 0;
		}

		public float ToSingle()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToSingle(_bcdValue.Value);

			return Convert.ToSingle(0);
		}

		public double ToDouble()
		{
			if (!_bcdValue.HasValue)
				ToBcdDecimal();

			if (_bcdValue.HasValue)
				return BcdDecimal.ToDouble(_bcdValue.Value);

			return Convert.ToDouble(0);
		}
		#endregion // Public Instance Methods

		#region Internal & Private Instance Methods

		/// <summary>
		/// Because the output scale equals _scale, sizeToMove is 0, so no digit is dropped or
		/// added.
		/// </summary>
		private void ToBcdDecimal()
		{
			this._bcdValue = ToBcdDecimal(_precision, _scale, MathFunctions.NUME_TRUNCATE);
		}

		/*---------------------------------------------------------------------------
		* Function:		numecvtia
		*
		* Purpose:      converts a ASE decimal to an ASCII string
		*
		* Input:        datap    -- pointer to the NUMERIC data
		*				outputPrecision  -- precision of the NUMERIC data
		*               outputScale  -- scale of the NUMERIC data
		*
		* Output:       An ASCII string is returned
		*
		* Returns:      BcdDecimal -- conversion result in a BcdDecimal struture
		*
		*---------------------------------------------------------------------------
		*/
		private BcdDecimal ToBcdDecimal(int outputPrecision, int outputScale, MathFunctions mathFunction)
		{
			int				digit;
			int				mydigit;
			int				prevRemainder;
			int				resultLength;
			int				remainder		= 0;
			short			i				= 0;
			short			j				= 0;
			short			inputPrecision	= 0;
			Byte[]			decimalMantissa	= new Byte[NUME_MAXBCDPREC];
			Byte[]			valueMantissa	= new Byte[NUME_MAXBCDPREC];
			Int16			rescalc			= 0;

			byte[]			bcdMask;
			int				bcdLen;
			int				bytelen;
			int				bits;

			// This is the stored precision, not the output one: the digit passes below fill
			// exactly this many slots.
			Int32			neededLength	= _precision;
			BcdDecimal		outputValue		= new BcdDecimal(outputPrecision, outputScale);
			outputValue._sign				= _sign;
			byte[]			bcdValue		= outputValue._value;

			if (this.IsNull)
			{
				throw new AseException(DriverMsgNumber.ERR_INVALID_NUMERIC);
			}	

			// A zero buffer returns the empty output at once, keeping the sign copied above.
			if(IsZero(this))
			{
				return outputValue;
			}
			BcdMatrix.Initialize();
				
			bcdMask	= _value;
			bytelen = _length;
			j = 0;
			// Each stored byte gives two base-16 digits, high nibble first; 300 stored as bytes 1
			// and 44 gives 0, 1, 2, 12. The byte at _length - 1 is not read.
			while(j < bytelen - 1)	/* convert to ASE character digits */
			{
				decimalMantissa[2*j]		= (Byte)( bcdMask[j] >> 4 );
				decimalMantissa[2*j + 1]	= (Byte)( bcdMask[j] & 0x0f );
				j++;
			}
			inputPrecision = (short)(2  * j);
			/*
			* convert to base 256
			*/
			rescalc = 0;
			// Each pass runs the digits, most significant first, through BcdMatrix.pmat, indexed
			// by the running remainder and the digit. The results, with leading zeros dropped,
			// become the next pass's input, and the final remainder becomes the next digit
			// counting from the right end of the neededLength slots. The loop ends when a pass
			// leaves no nonzero result.
			while(inputPrecision > 0)
			{
				j = 0;
				remainder = 0;
				resultLength = 0;
				while(j < inputPrecision)
				{
					prevRemainder	= remainder;
					digit	= decimalMantissa [j];
					remainder = BcdMatrix.pmat[prevRemainder, digit].remainder;
					mydigit	= BcdMatrix.pmat[prevRemainder, digit].result;
					if(resultLength != 0 || mydigit != 0)
					{
						decimalMantissa[resultLength] = (Byte)(mydigit);
						resultLength++;
					}
					j++;
				}
				// A pass beyond the neededLength slots raises ERR_DATA_OVERFLOW instead of writing
				// in front of the array.
				if(rescalc >= neededLength)
				{
					throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW);
				}
				valueMantissa[(neededLength - 1) - rescalc] = (Byte)remainder;
				inputPrecision = (Int16)resultLength; 
				rescalc++;
			}
			// The digits stand right-aligned in the neededLength slots with zeros in front, so all
			// neededLength slots are the digit string that the scale change below works on.
			int significantDigits = rescalc;
			rescalc = (Int16)neededLength;

			int sizeToMove = outputScale - _scale;

			if (sizeToMove < 0)
			{
				/**************************************************************
				* Value should loose trailing digits
				***************************************************************/
				Byte[]	tempValue = new Byte[NUME_MAXPREC + 1];

				// Each branch writes sizeToMove zeros first and shifts the kept digits right, so
				// the last sizeToMove digits fall off. Example: 12.34, stored as 1,2,3,4,
				// truncated to scale 0 becomes 0,0,1,2.
				sizeToMove = (short)(-sizeToMove);
				int resvalue_i = 0, origValue_i = 0;	
				switch (mathFunction)
				{
					case MathFunctions.NUME_TRUNCATE:
						for (resvalue_i = 0; resvalue_i < sizeToMove; resvalue_i++)
							tempValue[resvalue_i] = 0;

						origValue_i = 0;
						while (resvalue_i < rescalc)
							tempValue[resvalue_i++] = valueMantissa[origValue_i++];
						break;

					case MathFunctions.NUME_ROUND:
						for (resvalue_i = 0; resvalue_i < sizeToMove; resvalue_i++)
							tempValue[resvalue_i] = 0;
					
						origValue_i	= 0;
						// One slot fewer is copied here, because RoundValue fills the last slot,
						// rescalc - 1, with the last kept digit plus any rounding.
						while (resvalue_i < rescalc - 1)
							tempValue[resvalue_i++] = valueMantissa[origValue_i++];

						// do some rounding.....
						int roundingPos = rescalc - sizeToMove;

						// roundingPos indexes the first dropped digit. Example: 12.35 (1,2,3,5)
						// rounded to scale 1 gives tempValue 0,1,2, and RoundValue writes 3 plus 1
						// for the dropped 5, so the result 0,1,2,4 is 12.4.
						RoundValue(valueMantissa, tempValue, 
							roundingPos, 
							resvalue_i,
							mathFunction);

						break;
					case MathFunctions.NUME_FLOOR:
						for (resvalue_i = 0; resvalue_i < sizeToMove; resvalue_i++)
							tempValue[resvalue_i] = 0;

						origValue_i = 0;
						while (resvalue_i < rescalc)
							tempValue[resvalue_i++] = valueMantissa[origValue_i++];

						// Example: -1.25 (1,2,5) floored to scale 0 keeps 0,0,1 and flooringPos is
						// 1; the dropped 2 and 5 are nonzero, so RoundValue writes 2, giving -2.
						int flooringPos	= rescalc - sizeToMove;
						// Only negative values (_sign 1) with a nonzero dropped digit are adjusted:
						// RoundValue adds one to the last kept digit, and with no digit kept the
						// result is 1. The dropped digits are the sizeToMove from flooringPos on.
						// Other values are truncated only.
						if (this._sign == 0x01 && Array.FindIndex(valueMantissa, flooringPos, sizeToMove, dropped => dropped != 0) >= 0)
						{
							if (flooringPos > 0)
								RoundValue(valueMantissa, tempValue, 
									flooringPos, 
									resvalue_i - 1,
									mathFunction);
							else
								tempValue[resvalue_i - 1] = 1;
						}
						break;
					default:
						break;				
				}

				// From here valueMantissa holds the adjusted digits, still rescalc long.
				valueMantissa	= tempValue;
			}
			else
			if (sizeToMove > 0)
			{
				/**************************************************************
				* Value shold loose add trail zero
				***************************************************************/
				Int32	resscale;
				// resscale is the digit count after padding; 1.5, stored as 1,5 with rescalc 2,
				// moved to scale 3 becomes 1,5,0,0 and needs outputPrecision of at least 4.
				resscale		= sizeToMove + rescalc;
				// The significant digits with sizeToMove zeros appended must still fit in
				// outputPrecision digits, or the conversion fails with an overflow.
				if (sizeToMove + significantDigits > outputPrecision)
				{
					throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW);

				}

				Byte[]	tempValue = new Byte[NUME_MAXPREC + 1];

				int resvalue_i = 0;

				for (; resvalue_i < rescalc; resvalue_i++)
					tempValue[resvalue_i] = valueMantissa[resvalue_i];

				for(;resvalue_i < resscale; resvalue_i++)
					tempValue[resvalue_i] = 0;

				valueMantissa	= tempValue;

			}

			i = 0;
			// The digit string, rescalc digits long or resscale once zeros are appended, is OR-ed
			// into the output buffer right-aligned in outputPrecision digits.
			int digitCount = (outputScale > _scale) ? outputScale - _scale + rescalc : rescalc;
			// k is where the digit string starts in the output. Positions with k below 0 are
			// skipped, so only the last outputPrecision digits are written; when outputPrecision
			// equals digitCount, k starts at 0.
			int k = outputPrecision - digitCount;

			while (i < digitCount)
			{
				if (k >= 0)
					bcdValue[k] |= valueMantissa[i];
				i++;
				k++;
			}
	
			return outputValue;
		}

		/// <summary>
		/// Example: -1.25 gives -2 and 1.25 gives 1, both at scale 0 with the input's precision.
		/// </summary>
		public static AseDecimal Floor(AseDecimal n)
		{
			// Scale 0 keeps whole digits only. Negative values with a fraction are moved one unit
			// down in magnitude terms by the floor branch.
			return n.ToBcdDecimal(n._precision, 0, MathFunctions.NUME_FLOOR).ToAseDecimal();
		}

		/// <summary>
		/// A negative position throws ERR_BAD_DATA, and a value whose scale is already at most
		/// position comes back unchanged, not padded. Otherwise digits past position are cut and
		/// the precision is kept: Truncate(12.345, 1) is 12.3 with precision 5.
		/// </summary>
		public static AseDecimal Truncate(AseDecimal n, int position)
		{
			if (position >= 0)
			{
				if (n._scale <= position)
					return n;
				return n.ToBcdDecimal(n._precision, position, MathFunctions.NUME_TRUNCATE).ToAseDecimal();
			}
			else
				throw new AseException(DriverMsgNumber.ERR_BAD_DATA);
		}

		/// <summary>
		/// Same rules as Truncate, but a dropped first digit of 5 to 9 raises the magnitude, so
		/// -12.35 rounded to 1 is -12.4 and 9.95 becomes 10.0.
		/// </summary>
		public static AseDecimal Round(AseDecimal n, int position)
		{
			if (position >= 0)
			{
				if (n._scale <= position)
					return n;
				return n.ToBcdDecimal(n._precision, position, MathFunctions.NUME_ROUND).ToAseDecimal();
			}
			else
				throw new AseException(DriverMsgNumber.ERR_BAD_DATA);
		}

		/// <summary>
		/// Writes the last kept digit, originalValue[roundPos - 1], into targetValue[targetPos]
		/// after adjusting it: rounding adds 1 when originalValue[roundPos] is 5 to 9, and flooring
		/// always adds 1. A result of 10 writes 0 and carries one place left, so 9.95 to scale 1
		/// gives 1,0,0. Nothing is written when either position is 0.
		/// </summary>
		private static void RoundValue(Byte[] originalValue, Byte[] targetValue, 
			int roundPos, int targetPos, MathFunctions mathFunction)
		{
			if (roundPos > 0 && targetPos > 0)
			{
				byte digit = originalValue[roundPos - 1];
				switch (mathFunction)
				{
					case MathFunctions.NUME_ROUND:
						if ((originalValue[roundPos] >= 5) 
							&& (originalValue[roundPos] <= 9))
						{
							digit = (digit <= 9) ? (byte)(digit + 1) : digit;
						}
						break;
					case MathFunctions.NUME_FLOOR:
						digit++;
						break;
					default:
						break;
				}

				targetValue[targetPos] = (digit == 10) 
					? (Byte)0	// handle case we have to push it up to next value (ie:5.9 --> 6.0)
					: digit;

				if (digit == 10)
				{
					if (roundPos == 1)
					{
						// We are at top of value field, so we have to store our rolled
						// over value in the previous position
						targetValue[targetPos - 1] = 1;
						return;
					}
					else
						RoundValue(originalValue, targetValue, 
							roundPos - 1, targetPos - 1, mathFunction);
				}
			}
		}
		#endregion // Internal & Private Instance Methods

		#region Private Instance Methods

		/// <summary>
		/// Counts the decimal digits of a non-negative integer by multiplying a power of ten until
		/// it passes the value: 300 gives 3 and 0 gives 0. For values of 10^28 and above, the next
		/// multiplication overflows System.Decimal, and the catch stops the count at 29.
		/// </summary>
		private int ComputePrecision(decimal value)
		{
			int	prec		= 0;
			decimal	fpValue = 1;

			while (fpValue <= value)
			{
				prec++;
				try
				{
					fpValue = fpValue * 10;
				}
				catch
				{
					break;
				}
			}
			return prec;
		}

		/// <summary>
		/// Precisions from 0 to 77 are accepted; larger ones throw ERR_DATA_OVERFLOW and negative
		/// ones throw ERR_INVALID_NUMERIC.
		/// </summary>
		private static int		ComputeLengthFromPrecision(int precision)
		{
			if (precision > MAXOUTPUTPRECISION)
			{
				throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW);
			}
			if (precision < 0)
			{
				throw new AseException(DriverMsgNumber.ERR_INVALID_NUMERIC);
			}

			return _prectolen[precision];
		}

		/// <summary>
		/// Lengths from 2 to 33 map into the table; above 33 throws ERR_DATA_OVERFLOW, and below 2
		/// gives a negative index into _lentoprec.
		/// </summary>
		private static int		ComputePrecisionFromLength(int length)
		{
			if (length > MAXLENGTH)
			{
				throw new AseException(DriverMsgNumber.ERR_DATA_OVERFLOW);
			}

			return _lentoprec[length - NUME_MINLEN];
		}


		#endregion // Private Instance Methods

		#region Private Static Fields

		private enum MathFunctions
		{
			NUME_TRUNCATE,
			NUME_ROUND,
			NUME_FLOOR
		}

		/// <summary>
		/// Negating a member's int value gives the opposite order, which Compare relies on.
		/// </summary>
		internal enum CompareValue
		{
			NUME_EQUAL		=  0,
			NUME_GREATER	=  1,
			NUME_SMALLER	= -1
		}

		#endregion // Private Static Fields

		#region Private Static Methods

		/// <summary>
		/// Only the first _length bytes are checked, so a zero-length value counts as zero.
		/// </summary>
		private static bool IsZero(AseDecimal a)
		{
			for (int i = a._length, j = 0; j < i; j++)
			{
				if (a._value[j] != 0x00)
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when the byte at _length - 1 equals val and every byte before it is zero.
		/// </summary>
		private static bool IsEqual(AseDecimal a, int val)
		{
			int		bcdLen;

			bcdLen	= a._length - 1;

			if (a._value[bcdLen] != val)
				return false;

			for (int i = 0; i < bcdLen; i++)
			{
				if (a._value[i] != 0x00)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The four ordering helpers share one shape: matching sign, scale, precision and bytes
		/// count as equal; a non-negative a against a negative b is decided at once; every other
		/// case goes to Compare.
		/// </summary>
		private static bool isGreaterThanOrEqual(AseDecimal a, AseDecimal b)
		{
			bool		isEqual = false;
			
			isEqual = ((a._sign == b._sign)			&& 
				(a._scale == b._scale)	&& 
				(a._precision == b._precision));

			if (isEqual)
			{
				isEqual = AseDecimal.isValueEqual(a, b);
				if (isEqual)
					return isEqual;
			}

			if (a._sign < b._sign)
				return true;

			CompareValue comparison = Compare(a, b);
			isEqual = ((comparison == CompareValue.NUME_EQUAL) ||
				(comparison == CompareValue.NUME_GREATER)) ? true : false;

			return isEqual;
		}

		private static bool isLessThanOrEqual(AseDecimal a, AseDecimal b)
		{
			bool		isEqual = false;
			
			isEqual = ((a._sign == b._sign)			&& 
				(a._scale == b._scale)	&& 
				(a._precision == b._precision));

			if (isEqual)
			{
				isEqual = AseDecimal.isValueEqual(a, b);
				if (isEqual)
					return isEqual;
			}

			if (a._sign < b._sign)
				return false;

			CompareValue comparison = Compare(a, b);

			isEqual = ((comparison == CompareValue.NUME_EQUAL) ||
				(comparison == CompareValue.NUME_SMALLER)) ? true : false;

			return isEqual;
		}

		private static bool isLessThan(AseDecimal a, AseDecimal b)
		{
			bool		isEqual = false;
			
			isEqual = ((a._sign == b._sign)			&& 
				(a._scale == b._scale)	&& 
				(a._precision == b._precision));

			if (isEqual)
			{
				isEqual = AseDecimal.isValueEqual(a, b);
				if (isEqual)
					return false;
			}

			if (a._sign < b._sign)
				return false;

			CompareValue comparison = Compare(a, b);
			if (comparison != CompareValue.NUME_SMALLER)
				return false;

			return true;
		}

		private static bool isGreaterThan(AseDecimal a, AseDecimal b)
		{
			bool		isEqual = false;
			
			isEqual = ((a._sign == b._sign)			&& 
				(a._scale == b._scale)	&& 
				(a._precision == b._precision));

			if (isEqual)
			{
				isEqual = AseDecimal.isValueEqual(a, b);
				if (isEqual)
					return false;
			}

			if (a._sign < b._sign)
				return true;

			CompareValue comparison = Compare(a, b);
			if (comparison != CompareValue.NUME_GREATER)
				return false;

			return true;
		}

		/// <summary>
		/// Matching shapes are decided by the bytes alone; otherwise different signs are unequal
		/// and Compare checks the magnitude, so 1 against 1.0 is rescaled to 1.0 and found equal.
		/// </summary>
		private static bool isEqual(AseDecimal a, AseDecimal b)
		{
			bool		isEqual = false;
			
			isEqual = ((a._sign == b._sign)			&& 
				(a._scale == b._scale)	&& 
				(a._precision == b._precision));

			if (isEqual)
			{
				isEqual = AseDecimal.isValueEqual(a, b);
				return isEqual;
			}

			if (a._sign != b._sign)
				return false;

			CompareValue comparison = Compare(a, b);
			isEqual = (comparison == CompareValue.NUME_EQUAL) ? true : false;
			return isEqual;
		}

		/// <summary>
		/// All MAXLENGTH bytes are compared, so bytes past _length take part; the constructors here
		/// leave them zero.
		/// </summary>
		private static bool isValueEqual(AseDecimal a, AseDecimal b)
		{
			bool		isEqual = true;
			short		i		= 0;

			for(i = 0; i < AseDecimal.MAXLENGTH; i++)
			{
				if (a._value[i] != b._value[i])
					break;
			}

			if (i < AseDecimal.MAXLENGTH)
				isEqual = false;

			return isEqual;
		}

		private static CompareValue Compare(AseDecimal a, AseDecimal b)
		{
			// A negative value is below a non-negative one. The magnitudes are compared from the
			// side of the operand with the smaller scale, and two negative values reverse the result.
			if (a._sign != b._sign)
				return (a._sign < b._sign) ? CompareValue.NUME_GREATER : CompareValue.NUME_SMALLER;
			bool swapped = a._scale > b._scale;
			CompareValue result = swapped ? CompareMagnitude(b, a) : CompareMagnitude(a, b);
			// Example: -1.5 against -2 is swapped to compare 2 with 1.5, which gives GREATER; the
			// swap and the negative sign cancel, so -1.5 is greater.
			return (swapped != (a._sign == 0x01)) ? (CompareValue)(-(int)result) : result;
		}

		private static CompareValue CompareMagnitude(AseDecimal a, AseDecimal b)
		{
			AseDecimal	aTemp,bTemp;
			int			cmpscale;
			Int32		diffLen;
			int			i,j,k;
			BcdDecimal	first, second;
			CompareValue cmpResult		= CompareValue.NUME_EQUAL;

			// aTemp is the operand with the smaller or equal scale; Compare always passes it
			// first, so the result orders a against b.
			aTemp = (a._scale <= b._scale) ? a : b;
			bTemp = (a._scale > b._scale) ? a : b;
				
			// When padding aTemp to bTemp's scale would pass 77 digits, both sides are truncated
			// to aTemp's scale instead, so bTemp's extra fraction digits are not compared.
			if (aTemp._precision + bTemp._scale > NUME_MAXPREC)
			{
				first		= aTemp.ToBcdDecimal(aTemp._precision, aTemp._scale, MathFunctions.NUME_TRUNCATE);
				second		= bTemp.ToBcdDecimal(bTemp._precision, aTemp._scale, MathFunctions.NUME_TRUNCATE);
			}
			else
			{
				// cmpprec leaves room for the padding zeros, so the overflow check in ToBcdDecimal
				// passes: 1 (precision 1) against 1.25 becomes 1.00 with precision 3.
				byte	cmpprec		= (Byte)(aTemp._precision + (bTemp._scale - aTemp._scale));
				first		= aTemp.ToBcdDecimal(cmpprec, bTemp._scale, MathFunctions.NUME_TRUNCATE);
				second		= bTemp.ToBcdDecimal(bTemp._precision, bTemp._scale, MathFunctions.NUME_TRUNCATE);
			}

			i = 0;
			j = 0;
			k = 0;

			BcdDecimal	elem1, elem2;
			if (first._length != second._length)
			{
				if (first._length > second._length)
				{
					elem1 = first;
					elem2 = second;
				}
				else
				{
					elem1 = second;
					elem2 = first;
				}
				// If any leading byte of the longer buffer, beyond the shorter one's length, is
				// nonzero, that byte settles the order.
				diffLen = elem1._length - elem2._length;
				while(k < diffLen)
				{
					if (elem1._value[k++] > 0)
					{
						if (first._length <= second._length)
							return CompareValue.NUME_SMALLER;
						return CompareValue.NUME_GREATER;
					}
				}

				// i stays 0 while diffLen advances with j, so each byte of elem2 is matched with
				// the byte of elem1 at the same distance from the end.
				diffLen = elem1._length - elem2._length;
				j = 0;
				for (j = 0; j < elem2._length; j++)
				{
					if (elem1._value[i + diffLen] != elem2._value[j])
					{
						cmpResult	= 
							(elem1._value[i + diffLen] > elem2._value[j]) ? CompareValue.NUME_GREATER : CompareValue.NUME_SMALLER;
						// When second is the longer buffer, elem1 is second, so the byte result is
						// reversed to order first against second.
						if (first._length <= second._length)
						{
							if (cmpResult != CompareValue.NUME_GREATER)
								return CompareValue.NUME_GREATER;
							return CompareValue.NUME_SMALLER;
						}
						else
							return cmpResult;
					}
					diffLen++;
				}
				return CompareValue.NUME_EQUAL;
			}

			i = 0;
			elem1 = first;
			elem2 = second;
			for (i = 0; i < elem1._length; i++)
			{
				if (elem1._value[i] != elem2._value[i])
				{
					if (elem1._value[i] <= elem2._value[i])
						return CompareValue.NUME_SMALLER;
					return CompareValue.NUME_GREATER;
				}
			}
			return CompareValue.NUME_EQUAL;
		}

		/// <summary>
		/// True for 0 and for anything above 77.
		/// </summary>
		private static bool IsInvalidPrecision(byte precision)
		{
			return ((precision > (Int32)NUME_MAXPREC) || (precision == 0));
		}

		/// <summary>
		/// Clears all MAXLENGTH bytes; _value must already be allocated.
		/// </summary>
		private void InitializeZero()
		{
			for (int i = 0; i < AseDecimal.MAXLENGTH; i++)
			{
				_value[i]	= 0x00;
			}
		}

		private void InitializeZero(byte[] value, int length)
		{
			for (int i = 0; i < length; i++)
			{
				value[i]	= 0x00;
			}
		}
		#endregion // Private Static Methods

	}
}
