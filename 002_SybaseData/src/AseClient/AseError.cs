/*
 * Wraps a native error or warning handle from the unmanaged driver layer and exposes its fields as
 * read-only properties. Either constructor copies every field out of the handle at once through
 * GetIweInformation, so later property reads return cached managed values. The setup check in each
 * getter re-reads only if that copy has not happened. GetIweFromMsgNumber builds a handle for a
 * driver message number and marks it for release, while the single-argument constructor leaves
 * release to whoever supplied the handle.
 */
using System;
using System.Resources;

namespace Sybase.Data.AseClient
{
	public class AseError : IDisposable
	{
		/// <summary>
		/// Native handle read by GetIweInformation; Dispose releases it only when _mustDestroy is
		/// set.
		/// </summary>
		private IntPtr			_tdsIweHandle;
		/// <summary>
		/// True only for handles this instance must free; cleared after the first release, so a
		/// second Dispose call does nothing.
		/// </summary>
		private bool			_mustDestroy;
		private bool			_isSetup;
		private DriverMsgNumber _messageNumber;
		private string			_sqlState;
		private string			_messageString;
		private int				_state;
		private int				_severity;
		private string			_serverName;
		private string			_procName;
		private int				_lineNum;
		private int				_status;
		private int				_tranState;
		/// <summary>
		/// These five flag fields hold native integers; the matching bool properties treat only the
		/// value 1 as true, so 2 reads as false.
		/// </summary>
		private int				_isFromServer;
		private int				_isFromClient;
		private int				_isError;
		private	int				_isWarning;
		private int				_isInformation;

		/// <summary>
		/// Asks the unmanaged layer for a handle describing msgNum in the given language, and wraps
		/// it with destroy set so the returned object owns and frees it.
		/// </summary>
		internal static AseError GetIweFromMsgNumber(DriverMsgNumber msgNum, string language)
		{
			IntPtr iwe;
			Unmanaged.GetIweFromMsgNumber(out iwe, msgNum, language);

			return new AseError(iwe, true);
		}

        ResourceManager _resources = ResourceManager.CreateFileBasedResourceManager("Messages", "resources", null);

		/// <summary>
		/// Leaves _mustDestroy false, so the caller keeps responsibility for releasing
		/// tdsIweHandle.
		/// </summary>
		internal AseError(IntPtr tdsIweHandle)
		{
			_tdsIweHandle = tdsIweHandle;
			GetIweInformation();
		}

		internal AseError(IntPtr tdsIweHandle, bool destroy)
		{
			_tdsIweHandle = tdsIweHandle;
			_mustDestroy  = destroy;
			GetIweInformation();
		}

		~AseError()
		{
			this.Dispose(true);
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Frees the handle at most once; SuppressFinalize then keeps the finalizer from repeating
		/// the work.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (_mustDestroy)
			{
				Unmanaged.DestroyIwe(_tdsIweHandle);
				_mustDestroy = false;
			}
			System.GC.SuppressFinalize(this);
		}

		private void GetIweInformation()
		{
			if (!_isSetup)
			{
				// Each text field gets a 1024-character buffer, and its capacity is passed with it
				// to tell the native call how much it may write.
				System.Text.StringBuilder sqlState		= new System.Text.StringBuilder(1024);
				System.Text.StringBuilder messageString = new System.Text.StringBuilder(1024);
				System.Text.StringBuilder serverName	= new System.Text.StringBuilder(1024);
				System.Text.StringBuilder procName		= new System.Text.StringBuilder(1024);
				int messageNumber;

				// Numeric fields are written straight into the instance fields; the message number
				// comes back as an int and is cast to DriverMsgNumber below.
				Unmanaged.GetIweInformation(_tdsIweHandle, out messageNumber, out _state, out _severity, out _lineNum,
					out _status, out _tranState, out _isFromServer, out _isFromClient, out _isError, out _isWarning, out _isInformation,
					sqlState, sqlState.Capacity, messageString, messageString.Capacity, serverName, serverName.Capacity, procName, procName.Capacity);

				_sqlState		= sqlState.ToString();
				_messageString	= messageString.ToString();
				_serverName		= serverName.ToString();;
				_procName		= procName.ToString();
				_messageNumber	= (DriverMsgNumber)messageNumber;
			    _isSetup		= true;
            }
		}

		public int MessageNumber
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return (int)_messageNumber; 
			}
		}
		
		public string SqlState
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _sqlState; 
			}
		}

		public string Message
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
                // A bare internal-error text carries no detail, so the message number is appended,
                // giving "Internal Error: " followed by the number.
                if(_messageString == "Internal Error")
				{
					_messageString = _messageString + ": " + MessageNumber;
				}
				return _messageString;
			}
		}

		public int State
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _state; 
			}
		}

		public int Severity
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _severity; 
			}
		}

		public string ServerName
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _serverName; 
			}
		}

		public string ProcName
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _procName; 
			}
		}

		public int LineNum
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _lineNum; 
			}
		}

		public int Status
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _status; 
			}
		}

		public int TranState
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return _tranState; 
			}
		}

		public bool IsFromServer
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return (_isFromServer == 1); 
			}
		}

		public bool IsFromClient
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return (_isFromClient == 1); 
			}
		}

		public bool IsError
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return (_isError == 1); 
			}
		}

		public bool IsWarning
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return (_isWarning == 1); 
			}
		}

		public bool IsInformation
		{
			get 
			{
				if (!_isSetup)
				{
					GetIweInformation();
				}
				return (_isInformation == 1); 
			}
		}

		public override string ToString()
		{
			return "AseError: " + Message; 
		}
	}
}
