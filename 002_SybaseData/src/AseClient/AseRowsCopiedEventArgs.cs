using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// The SqlRowsCopiedEventArgs class is the sole argument to SqlRowsCopiedEventHandler. 
	/// https://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlrowscopiedeventargs
	/// </summary>
	public class AseRowsCopiedEventArgs : EventArgs
	{ 
		public int RowCopied
		{
			get
			{
				return(_numOfRows);
			}
			set
			{
				_numOfRows = value;
			}

		}

		// Gets a value that sets abort flag to true -if true, the bulk 
		//  copy operation aborts.  
		public bool Abort 
		{
			get
			{
				return(_isAbort);
			}
			set
			{
				_isAbort  = value;
			}

		}

		private int _numOfRows;
		private bool _isAbort;

		// Constructor that takes the number of rows copies so far 
		//  an initializes the Abort flag to false 
		public AseRowsCopiedEventArgs(int num)
		{
			_numOfRows = num;
			_isAbort = false; 
		}

	}
}
