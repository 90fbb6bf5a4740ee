/*
 * Gives LINQ to Entities queries access to ASE server functions through CLR stub methods. Each
 * public static method carries an EdmFunction attribute that pairs the namespace
 * "Sybase.Data.AseClient" with a store function name. When a query expression tree contains a call
 * to one of these methods, the Entity Framework translator matches the call by that pair and emits
 * the server function in its place, so the method body is never run as part of a translated query.
 * A body reached in ordinary code, such as a LINQ to Objects query over an in-memory list, throws
 * NotSupportedException. Several store names are bound to more than one overload so that a query
 * can pass columns of different CLR types to the same server function.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.Objects.DataClasses;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Allows the use of ASE specific functions in linq queries.
    /// Warning: if you are not using ASE enitities these functions will not work.
    /// Please use SqlFunctions for mapped types.
    /// </summary>
    public static class AseFunctions
    {
        #region Char Functions

        /// <summary>
        /// Only the attribute's namespace and name take part in binding; the body is a placeholder.
        /// The nullable int return lets a NULL result come back without a cast, and the parameter
        /// is a plain string, so any string-typed entity property can be passed.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ASCII")]
        public static int? Ascii(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Converts a byte array argument to a string result; it is the counterpart of the STRTOBIN
        /// mapping further down, which goes from string back to byte array.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "BINTOSTR")]	
        public static string BinaryToString(byte[] arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Takes a nullable int code, so a nullable integer property can be passed directly without
        /// unwrapping it first.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "CHAR")]
        public static string Char(int? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The return type here is long?, not int? as for ASCII; the declared CLR type is the type
        /// the query reads the result column as, so callers comparing it must use a long.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "CHAR_LENGTH")]
        public static long? CharLength(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both strings are passed to the server call in the order declared, string1 first and
        /// string2 second.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DIFFERENCE")]
        public static int? Difference(string string1, string string2) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The target string comes first and the repeat count second, in the same order the server
        /// call receives them.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "REPLICATE")]
        public static string Replicate(string target, int? count) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The C# name need not match the store name: this method is called SoundCode but binds to
        /// SOUNDEX, because only the attribute's name is used when the query is translated.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "SOUNDEX")]
        public static string SoundCode(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Takes a single nullable int count and returns a string.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "SPACE")]
        public static string Space(int? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Six overloads bind to STR, differing in the type of the number (double? or decimal?) and
        /// in arity, from one to three arguments. The C# compiler picks the overload from the call
        /// site and the translator passes that many arguments on, so StringConvert(x, 10, 2)
        /// becomes a three-argument STR call.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STR")]
        public static string StringConvert(double? number) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Decimal counterpart of the one-argument form, so decimal columns need no conversion to
        /// double before the call.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STR")]
        public static string StringConvert(decimal? number) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Adds the length argument as the second argument of the STR call.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STR")]
        public static string StringConvert(double? number, int? length) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Decimal counterpart of the two-argument form; the length argument is still an int?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STR")]
        public static string StringConvert(decimal? number, int? length) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The third argument, decimalArg, is passed after length, matching the argument order of
        /// the three-argument STR call.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STR")]
        public static string StringConvert(double? number, int? length, int? decimalArg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Decimal counterpart of the three-argument form.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STR")]
        public static string StringConvert(decimal? number, int? length, int? decimalArg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Returns byte[], a reference type, so a NULL result needs no nullable wrapper.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STRTOBIN")]	
        public static byte[] StringToBinary(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Argument order is input string, start, length, replacement string, and the translator
        /// passes them to STUFF in that order.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "STUFF")]
        public static string Stuff(string stringInput, int? start, int? length, string stringReplacement) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Takes a nullable int code, like CHAR, but binds to TO_UNICHAR.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "TO_UNICHAR")]
        public static string ToUnicodeChar(int? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The start position is a long? while the result is an int?, so callers pass a long or a
        /// value that widens to one.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "UHIGHSURR")]
        public static int? UnicodeHighSurrogate(string stringArg, long? start) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Same shape as the high-surrogate mapping: a string plus a long? start, returning int?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ULOWSURR")]
        public static int? UnicodeLowSurrogate(string stringArg, long? start) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Takes only a string and returns a string.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "USCALAR")]
        public static string UnicodeScalar(string stringArg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }
        #endregion

        #region Numeric Functions

        /// <summary>
        /// Most trigonometric and logarithmic mappings come in pairs, one taking Double? and one
        /// taking Decimal?, and both return Double?. A decimal column passed to Acos therefore
        /// yields a double result, not a decimal.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ACOS")]
        public static Double? Acos(Double? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Decimal overload of ACOS; same store name, same Double? result.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ACOS")]
        public static Double? Acos(Decimal? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both ASIN overloads return Double? whatever the argument type.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ASIN")]
        public static Double? Asin(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "ASIN")]
        public static Double? Asin(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both ATAN overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ATAN")]
        public static Double? Atan(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "ATAN")]
        public static Double? Atan(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Takes two arguments of the same type in each overload and passes them on in order, arg1
        /// then arg2; mixing a double and a decimal matches neither overload without a cast.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ATN2")]
        public static Double? Atn2(Double? arg1, Double? arg2) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "ATN2")]
        public static Double? Atn2(Decimal? arg1, Decimal? arg2) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both COS overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "COS")]
        public static Double? Cos(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "COS")]
        public static Double? Cos(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both COT overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "COT")]
        public static Double? Cot(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "COT")]
        public static Double? Cot(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Unlike the trigonometric pairs, the DEGREES overloads return the same type as their
        /// argument, for int?, long?, decimal? and double?, so an int column gives an int? result.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DEGREES")]
        public static int? Degrees(int? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "DEGREES")]
        public static long? Degrees(long? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "DEGREES")]
        public static decimal? Degrees(decimal? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "DEGREES")]
        public static double? Degrees(double? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both EXP overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "EXP")]
        public static Double? Exp(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "EXP")]
        public static Double? Exp(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both LOG overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "LOG")]
        public static Double? Log(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "LOG")]
        public static Double? Log(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both LOG10 overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "LOG10")]
        public static Double? Log10(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "LOG10")]
        public static Double? Log10(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// A call with no arguments is still translated, because the attribute alone identifies the
        /// store function.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "PI")]
        public static Double? Pi() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// As with DEGREES, each RADIANS overload returns the type of its argument, so integer
        /// inputs give integer results.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "RADIANS")]
        public static Int32? Radians(int? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "RADIANS")]
        public static Int64? Radians(long? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "RADIANS")]
        public static Decimal? Radians(decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "RADIANS")]
        public static Double? Radians(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// RAND and RAND2 each have a no-argument and a seeded overload bound to the same store
        /// name; which one is used depends only on whether the query passes a seed.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "RAND")]
        public static Double? Rand() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "RAND")]
        public static Double? Rand(int? seed) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Same two-overload pattern as RAND, bound to RAND2.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "RAND2")]
        public static Double? Rand2() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "RAND2")]
        public static Double? Rand2(int? seed) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Each SIGN overload returns its argument's type, across int?, long?, decimal? and
        /// double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "SIGN")]
        public static int? Sign(int? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "SIGN")]
        public static long? Sign(long? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "SIGN")]
        public static decimal? Sign(decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "SIGN")]
        public static double? Sign(double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The decimal overload is listed before the double one here; declaration order has no
        /// effect on overload choice.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "SIN")]
        public static double? Sin(decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "SIN")]
        public static double? Sin(double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both SQRT overloads return Double?; the C# name SquareRoot differs from the store name.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "SQRT")]
        public static Double? SquareRoot(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "SQRT")]
        public static Double? SquareRoot(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both SQUARE overloads return double?, including the one taking a decimal.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "SQUARE")]
        public static double? Square(double? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "SQUARE")]
        public static double? Square(decimal? arg1) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Both TAN overloads return Double?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "TAN")]
        public static Double? Tan(Double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        [EdmFunction("Sybase.Data.AseClient", "TAN")]
        public static Double? Tan(Decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        #endregion

        #region DateTime Functions

        /// <summary>
        /// All four current date and time mappings take no arguments and return DateTime?,
        /// including the time-only ones, so a time value is read back inside a DateTime.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "CURRENT_BIGDATETIME")]
        public static DateTime? CurrentBigDatetime() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Returns DateTime? like the other current-time mappings.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "CURRENT_BIGTIME")]
        public static DateTime? CurrentBigTime() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Returns DateTime? like the other current-time mappings.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "CURRENT_DATE")]
        public static DateTime? CurrentDate() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Returns DateTime? like the other current-time mappings.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "CURRENT_TIME")]
        public static DateTime? CurrentTime() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// The date part is passed as a string first, and three overloads accept the date as
        /// DateTime?, string or TimeSpan?, all returning a string.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATENAME")]
        public static string DateName(string datePartArg, DateTime? date) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// String overload for the date argument, for columns held as text.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATENAME")]
        public static string DateName(string datePartArg, string date) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// TimeSpan? overload for the date argument, for time-of-day columns.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATENAME")]
        public static string DateName(string datePartArg, TimeSpan? date) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        #endregion

        #region Misc Functions

        /// <summary>
        /// DATALENGTH has overloads for bool?, double?, decimal?, DateTime?, TimeSpan?, string,
        /// byte[] and Guid?, all returning int?, so a column of any of these types can be measured
        /// without conversion.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(bool? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Double overload of DATALENGTH.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(double? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Decimal overload of DATALENGTH.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(decimal? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// DateTime overload of DATALENGTH.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(DateTime? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// TimeSpan overload of DATALENGTH.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(TimeSpan? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// String overload; string is a reference type, so it needs no nullable wrapper.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(String arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Byte array overload of DATALENGTH.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(byte[] arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Guid overload of DATALENGTH.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "DATALENGTH")]
        public static int? DataLength(Guid? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// One overload passes a nullable int argument and the one below passes none; both bind to
        /// USER_NAME.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "USER_NAME")]
        public static string UserName(int? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// No-argument form of USER_NAME.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "USER_NAME")]
        public static string UserName() { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// BIGINTTOHEX and HEXTOBIGINT convert in opposite directions between long? and string, as
        /// do INTTOHEX and HEXTOINT for int?.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "BIGINTTOHEX")]
        public static string BigIntToHex(long? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Returns long?, the inverse direction of BIGINTTOHEX.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "HEXTOBIGINT")]
        public static long? HexToBigInt(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Returns int?, the inverse direction of INTTOHEX.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "HEXTOINT")]
        public static int? HexToInt(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Takes an int? and returns a string.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "INTTOHEX")]
        public static string IntToHex(int? arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// ISNUMERIC and ISDATE return int?, not bool?, so a query filters on them with an integer
        /// comparison rather than using the result directly as a condition.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ISNUMERIC")]
        public static int? IsNumeric(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        /// <summary>
        /// Same integer-result shape as ISNUMERIC.
        /// </summary>
        [EdmFunction("Sybase.Data.AseClient", "ISDATE")]
        public static int? IsDate(string arg) { throw new NotSupportedException("This function can only be invoked from LINQ to Entities."); }

        #endregion
    }
}
