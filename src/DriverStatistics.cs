using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Keeps whether statistics are collected for a connection and the time spent executing.
	/// </summary>
	internal class DriverStatistics
	{
		private bool _enabled;
		private DateTime _startExeTime;
		private TimeSpan _exeTime;

		internal void SetStatisticsStatus(IntPtr connectionHandle, bool enabled)
		{
			_enabled = enabled;
			Unmanaged.SetStatisticsStatus(connectionHandle, enabled ? 1 : 0);
		}

		internal bool GetStatisticsStatus()
		{
			return _enabled;
		}

		internal void EnableTdsStatStatus(IntPtr connectionHandle)
		{
			Unmanaged.SetStatisticsStatus(connectionHandle, 1);
		}

		internal void SetStartExeTime()
		{
			_startExeTime = DateTime.Now;
		}

		internal void AddExeTime()
		{
			_exeTime += DateTime.Now - _startExeTime;
		}
	}
}
