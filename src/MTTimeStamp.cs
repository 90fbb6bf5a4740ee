/*
 * Sequential-layout date and time passed to and from the native library. It is built from a
 * DateTime field by field and turned back into one the same way.
 */
using System;
using System.Runtime.InteropServices;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Date and time as the native library takes and returns it. fraction is in nanoseconds.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MTTimeStamp
	{
		internal short year;
		internal ushort month;
		internal ushort day;
		internal ushort hour;
		internal ushort minute;
		internal ushort second;
		internal uint fraction;

		internal MTTimeStamp(DateTime value)
		{
			year = (short)value.Year;
			month = (ushort)value.Month;
			day = (ushort)value.Day;
			hour = (ushort)value.Hour;
			minute = (ushort)value.Minute;
			second = (ushort)value.Second;
			// Only whole milliseconds survive: 250 ms becomes 250,000,000 ns, and sub-millisecond
			// ticks of the DateTime are dropped.
			fraction = (uint)value.Millisecond * 1000000;
		}

		internal static DateTime MTTimeStampToDateTime(MTTimeStamp value)
		{
			// A tick is 100 ns, so 250,000,000 ns adds 2,500,000 ticks. The DateTime constructor
			// throws if any field is out of range.
			return new DateTime(value.year, value.month, value.day, value.hour, value.minute, value.second).AddTicks(value.fraction / 100);
		}
	}
}
