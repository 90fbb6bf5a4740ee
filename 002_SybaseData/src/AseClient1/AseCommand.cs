/*
 * Manages one ASE command for a public command object (ThisCommand), holding its text, type,
 * timeout, encryption flag, transaction and parameters, and drives a native command handle through
 * Unmanaged calls. Execution checks state, sends either a text statement or an RPC, binds each
 * parameter by its CLR type, executes, and streams image and character-array data when the native
 * side asks for it. Native result codes go through CheckResult, which either throws or forwards
 * info messages. The handle is created lazily and released by Close, CloseTdsCmd or
 * DisassociateConnection. A counter copied from the connection lets the Connection getter find and
 * drop a handle left from an earlier use of that connection, and most members send enter and exit
 * trace events to the connection when it has a tracer.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Xml;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient1
{
	/// <summary>
	/// Each instance serves one public command passed to its constructor. _cmdHandle stays
	/// IntPtr.Zero until a native command is first needed, and the methods that call native code
	/// create it on demand through CreateCommand. Most setters and the execution paths throw
	/// ObjectDisposedException once _commandState is Disposed. Dispose sets that state only when no
	/// native handle is left.
	/// </summary>
	internal sealed class AseCommand
	{
		/// <summary>
		/// When Unmanaged.ExecuteCommand returns this value, Execute streams pending parameter data
		/// through SendBlobs before it checks the result.
		/// </summary>
		private static int MTNEEDDATA = 1;
		/// <summary>
		/// Starting value of _commandTimeout and the value ResetCommandTimeout restores; it is
		/// passed unchanged to Unmanaged.CreateCommand and CMD_SetTimeout.
		/// </summary>
		private static int DEFAULT_TIMEOUT = 30;

		/// <summary>
		/// Keeps the enum default until a non-null connection is assigned, which sets Open, or
		/// until Dispose ends with no handle, which sets Disposed.
		/// </summary>
		internal AseCommandState	_commandState;
		private bool				_namedParameters = true;
		/// <summary>
		/// Set once NamedParameters is assigned directly; after that, assigning a connection no
		/// longer copies the connection's NamedParameters into _namedParameters.
		/// </summary>
		private bool				_namedParametersSet = false;
		private string				_commandText = string.Empty;
		private int					_commandTimeout = DEFAULT_TIMEOUT;
		private CommandType			_commandType = CommandType.Text;
		/// <summary>
		/// DisassociateConnection keeps this reference while a reader is open or the connection is
		/// closing, and clears it otherwise.
		/// </summary>
		internal Sybase.Data.AseClient.AseConnection		_connection = null;
		private AseTransaction		_transaction = null;
		private UpdateRowSource		_updatedRowSource = UpdateRowSource.Both;
		/// <summary>
		/// Created lazily by the Parameters getter and set back to null by Close(false), so the
		/// next access yields a new, empty collection.
		/// </summary>
		private AseParameterCollection _parameters = null;
		/// <summary>
		/// Native command handle; IntPtr.Zero means none has been created yet or it was released by
		/// Close, CloseTdsCmd or DisassociateConnection.
		/// </summary>
		internal IntPtr				_cmdHandle = IntPtr.Zero;
		/// <summary>
		/// Copy of the connection's _connCount taken when the command last synced with it; -1 means
		/// not synced. The Connection getter compares the two values to tell whether the handle
		/// belongs to an earlier use of the connection.
		/// </summary>
		internal long				_connCount = -1;
		/// <summary>
		/// Reader registered through RegisterReader; while it is set, DisassociateConnection(false)
		/// leaves both the native handle and the connection reference in place.
		/// </summary>
		private Sybase.Data.AseClient.AseDataReader		_dataReader = null;
		/// <summary>
		/// The public command this instance serves; error collections, readers and the parameter
		/// collection are all built from it.
		/// </summary>
		private AseClient.AseCommand	ThisCommand = null;
		/// <summary>
		/// Requested encryption flag. It drops back to false when the native layer refuses it at
		/// handle creation or in the setter, or when CheckResult sees error 30324 or info message
		/// 33004.
		/// </summary>
		private bool				_commandEncryption = false;


		/// <summary>
		/// Only stores the public command. No connection is assigned here, so the command state
		/// keeps its default and no native handle is made.
		/// </summary>
		internal AseCommand (AseClient.AseCommand realCommand)
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("AseCommand", null);

			ThisCommand = realCommand;

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("AseCommand", null);
		}
		
		/// <summary>
		/// Goes through the CommandText setter, so bracketed text is parsed into a dotted procedure
		/// name and CommandType becomes StoredProcedure. A null cmdText fails at the setter's Trim.
		/// </summary>
		internal AseCommand (AseClient.AseCommand realCommand, string cmdText)
		{
			ThisCommand = realCommand;

			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("AseCommand", new object [] {cmdText});

			CommandText = cmdText;

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("AseCommand", null);
		}
		
		internal AseCommand (AseClient.AseCommand realCommand, string cmdText, Sybase.Data.AseClient.AseConnection connection)
		{
			// The connection is assigned before tracing, so the enter trace below already reaches
			// it. The setter marks the command Open, records the connection's counter and, unless
			// NamedParameters was set directly, copies its NamedParameters.
			Connection = connection;
			ThisCommand = realCommand;

			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("AseCommand", new object [] {cmdText, connection});

			CommandText = cmdText;

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("AseCommand", null);
		}
		
		internal AseCommand (AseClient.AseCommand realCommand, string cmdText, Sybase.Data.AseClient.AseConnection connection, AseTransaction transaction)
		{
			Connection = connection;
			ThisCommand = realCommand;

			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("AseCommand", new object [] {cmdText, connection, transaction});

			CommandText = cmdText;
			// The Transaction setter only stores the value; DisassociateConnection clears it again
			// whenever the command leaves a connection.
			Transaction = transaction;

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("AseCommand", null);
		}
		
		/// <summary>
		/// Passes false, so Dispose skips the Connection getter and finalization suppression and
		/// only releases a remaining native handle through Close(true).
		/// </summary>
		~AseCommand()
		{
			Dispose (false);
		}

		/// <summary>
		/// Zero means success and returns at once. For a TDS failover code, AseFailoverException is
		/// thrown. For any other TDS error, the errors are scanned first: 30046 closes the
		/// connection without returning it to the pool, and 30324 turns encryption off. Then
		/// AseException is thrown. A TDS info code passes the messages to the connection's
		/// OnInfoMessage, clears encryption on 33004 and returns without throwing. A nonzero code
		/// that is neither error nor info is ignored.
		/// </summary>
		internal void CheckResult(int res)
		{
			if (res != 0)
			{
				if (Unmanaged.IsTdsError (res))
				{
					// check for any failover errors
					if(Unmanaged.IsTdsFailover(res))
					{
						throw new AseFailoverException(AseErrorCollection.GetErrors(ThisCommand));

					}
					else
					{
						AseErrorCollection bColl = AseErrorCollection.GetErrors(ThisCommand);
						for (int i=0; i < bColl.errorList.Count; i++) 
						{
							AseError err = (AseError)bColl.errorList[i];
							if (err.MessageNumber == 30046)
							{
								_connection.CloseWithoutReturningToPool();
							}
							//Clear any commandEncryption errors
							if (err.MessageNumber == 30324)
							{
								_commandEncryption = false;
							}

						}

						throw new AseException(bColl);
					}
				}
				else if (Unmanaged.IsTdsInfo(res))
				{
					// Reading Connection runs its getter, which can close a stale native handle
					// before the info message is forwarded.
					if (Connection != null)
					{
						((Sybase.Data.AseClient.AseConnection)Connection).OnInfoMessage(AseInfoMessageEventArgs.Create(ThisCommand));
					}
					AseErrorCollection errors = AseErrorCollection.GetErrors(ThisCommand);
					//Clear any commandEncryption errors
					for(int i=0; i < errors.errorList.Count; i++) 
					{
						AseError err = (AseError)errors.errorList[i];
						if (err.MessageNumber == 33004)         
						{
							_commandEncryption = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// With disposing true and a live connection, cleanup goes through Close(), which also
		/// clears the text and parameters. Otherwise only a remaining handle is released through
		/// Close(true). The state becomes Disposed only when _cmdHandle ends up zero, so a handle
		/// kept for an open reader leaves the command usable, and a later Dispose runs the cleanup
		/// again.
		/// </summary>
		internal void Dispose (bool disposing)
		{
			if (_commandState == AseCommandState.Disposed)
				return;

			if (disposing && Connection != null)
				Close();
			else if (_cmdHandle != IntPtr.Zero)
				Close(true);

			// Suppresses finalization of the public command object, not of this instance, and only
			// on explicit disposal.
			if (disposing)
				GC.SuppressFinalize(ThisCommand);

			if(_cmdHandle == IntPtr.Zero)
				_commandState = AseCommandState.Disposed;
		}

		internal AseCommandState GetCommandState ()
		{
			return _commandState;
		}

		// Does not connection open or closed.
		// Only the connection being closed that applies.
		private void DisassociateConnection (bool connectionClosing)
		{
			// When the connection is closing, an open reader is disposed and the handle is closed
			// against the connection handle. A handle that remains is then closed with a zero
			// connection handle. When the connection is not closing, the handle is closed only if
			// no reader is open. The transaction is always dropped; the connection reference is
			// dropped only when the connection is not closing and no reader remains.
			if (connectionClosing && _dataReader != null)
			{
				_dataReader.oldReader.Dispose(false);
				_dataReader = null;

				Unmanaged.CloseCommand (_connection.ConnectionHandle, _cmdHandle);
				_cmdHandle = IntPtr.Zero;
			}

			if (_cmdHandle != IntPtr.Zero)
			{
				if (!connectionClosing && _dataReader == null)
				{
					Unmanaged.CloseCommand (_connection.ConnectionHandle, _cmdHandle);	
					_cmdHandle = IntPtr.Zero;
				}
				else if (connectionClosing)
				{
					// The connection is going away on this path, so the handle is closed without
					// passing its connection handle.
					IntPtr tmp = IntPtr.Zero;
					Unmanaged.CloseCommand (tmp, _cmdHandle);
					_cmdHandle = IntPtr.Zero;
				}
			}

			_transaction = null;

			if (_connection != null && !connectionClosing && _dataReader == null)
				_connection = null;
		}

		/// <summary>
		/// When a reader is open, each parameter's Value is read first and any exception is
		/// swallowed, so output and return values are picked up as in ProcessOutParams. With
		/// connectionClosing false, the text and parameter collection are cleared too; with true,
		/// they survive for use after reconnecting. _connCount always goes back to -1 so the
		/// Connection getter resyncs with the connection's counter.
		/// </summary>
		internal void Close(bool connectionClosing)
		{
			//remove registered output params and return values
			if (_parameters != null && _dataReader != null) 
			{
				foreach (AseParameter p in _parameters) 
				{
					try 
					{
						object o = p.Value;
					} 
					catch (Exception) 
					{
						//ignore any exceptions generated while processing parameters in Close
					}
				}
			}

			DisassociateConnection(connectionClosing);

			if (!connectionClosing)
				_commandText = string.Empty;

			if (_parameters != null && !connectionClosing)
			{
				_parameters.Clear();
				_parameters = null;
			}

			_connCount = -1;
		}

		internal void Close ()
		{
			Close(false);
		}

		internal void CloseTdsCmd (bool isCmdDisposeOpt)
		{
			// Does nothing unless the caller passes the connection's _isCmdDisposeOpt as true. In
			// that case the reader is disposed before the native handle is closed against the live
			// connection handle, and the next execution creates a fresh handle. Text, parameters
			// and connection are left as they are.
			if(isCmdDisposeOpt)
			{
				if(_dataReader != null)
				{
					_dataReader.oldReader.Dispose(false);
					_dataReader = null;
				}
				if (_cmdHandle != IntPtr.Zero)
				{
					Unmanaged.CloseCommand(_connection.ConnectionHandle, _cmdHandle);
				}

				_cmdHandle = IntPtr.Zero;
			}
		}

		// This method checks for any registered parameters
		//  - output parameters
		//  - return values
		// For  any of the above, it calls Value which forces the value
		// to be processed and set
		internal void ProcessOutParams() 
		{
			// A command whose Parameters was never read has a null collection, so there is nothing
			// to read.
			if (_parameters != null) 
			{
				foreach (AseParameter p in _parameters) 
				{
					try 
					{
						object o = p.Value;
					} 
					catch (Exception) 
					{
						//ignore any exceptions generated while processing parameters in Close
					}
				}
			}
		}

		/// <summary>
		/// Setting this pins the value, so a later Connection assignment does not replace it with
		/// the connection's default.
		/// </summary>
		internal bool NamedParameters
		{
			get 
			{ 	
				if(_connection != null && _connection._tracer != null)
				{	
					OnTraceEnterEvent("Get: NamedParameters", null);
					OnTraceExitEvent("Get: NamedParameters", _namedParameters);
				}
				return _namedParameters; 
			}
			set 
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: NamedParameters", new object [] {value});

				_namedParameters = value;
				_namedParametersSet = true;

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: NamedParameters", null);
			}
		}

		[Category("Data"), Editor (typeof (AseClient.CommandEditor), typeof (UITypeEditor))]
		internal string CommandText
		{
			get 
			{
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: CommandText", null);
					OnTraceExitEvent("Get: CommandText", _commandText);
				}
				return _commandText; 
			}
			set
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: CommandText", new object [] {value});

				// The disposed check runs before the text is touched. _commandText is then nulled
				// so the parsing below can tell whether it produced a name.
				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

				_commandText = null;

				string updatedStr = value.Trim();
				// Text that starts with '[' is read as bracketed name parts joined by "].[", with
				// "]]" unescaped in each part. For "[dbo].[my]]proc]", the first separator sits at
				// index 4 and yields "dbo". The final ']' at index 15 then yields "my]]proc",
				// which becomes "my]proc", so the stored text is "dbo.my]proc".
				if(updatedStr.Length > 0 && updatedStr [0] == '[')
				{
					string val;
					int partStart = 1;
					int partEnd = updatedStr.IndexOf ("].[", partStart);
					while (partStart < updatedStr.Length && partEnd > 0) 
					{
						val = updatedStr.Substring (partStart, partEnd-partStart).Trim().Replace("]]", "]");			
						if (_commandText == null)
							_commandText = val;
						else
							_commandText += "." + val;
						// Adding 3 skips the three-character "].[" separator.
						partStart = partEnd + 3; 
						partEnd = updatedStr.IndexOf ("].[", partStart);
					}
					// The last part runs up to the final ']' and is added only if it has a
					// position after partStart. So "[]" yields no part, and the raw text is kept,
					// while CommandType still becomes StoredProcedure.
					partEnd = updatedStr.LastIndexOf(']');
					if (partStart < updatedStr.Length && partEnd > partStart) 
					{
						val = updatedStr.Substring (partStart, partEnd-partStart).Trim().Replace("]]", "]");	
						if (_commandText == null)
							_commandText = val;
						else
							_commandText += "." + val;
					}
					CommandType = CommandType.StoredProcedure;
				}
				// Text that does not start with '[' is stored exactly as given, without trimming.
				if (_commandText == null)
					this._commandText = value;

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: CommandText", null);
			}
		}

		[Category("Behavior")]
		internal bool CommandEncryption
		{
			get
			{
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: CommandEncryption", null);
					OnTraceExitEvent("Get: CommandEncryption", _commandEncryption);
				}
				return _commandEncryption;
			}
			set
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: CommandEncryption", new object [] {value});

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

				_commandEncryption = value;

				// With no handle yet, the flag waits for CreateCommand. With a handle, it is
				// pushed to the native command, and a nonzero code turns it off before CheckResult
				// either throws or reports an info message.
				if(_cmdHandle != IntPtr.Zero)
				{
					int err = Unmanaged.CMD_SetCommandEncryption(_cmdHandle, _commandEncryption);
					if (err != 0)
					{
						//Does not support CommandEncryption
						_commandEncryption = false;
					}
					CheckResult (err);
				}

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: CommandEncryption", null);
			}
		}

		[Category("Behavior")]
		internal int CommandTimeout
		{
			get 
			{
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: CommandTimeout", null);
					OnTraceExitEvent("Get: CommandTimeout", _commandTimeout);
				}
				return _commandTimeout; 
			}
			set
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: CommandTimeout", new object [] {value});

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

				_commandTimeout = value;

				// An existing handle gets the new value at once; otherwise the value is used when
				// CreateCommand builds the handle.
				if (_cmdHandle != IntPtr.Zero)
					Unmanaged.CMD_SetTimeout (_cmdHandle, this.CommandTimeout);

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: CommandTimeout", null);
			}
		}


		internal void ResetCommandTimeout ()
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("ResetCommandTimeout", null);

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

			// Goes through the CommandTimeout setter, so an existing native handle is updated as
			// well.
			CommandTimeout = DEFAULT_TIMEOUT;

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("ResetCommandTimeout", null);
		}

		[Category("Data")]
		internal CommandType CommandType 
		{
			get 
			{
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: CommandType", null);
					OnTraceExitEvent("Get: CommandType", _commandType);
				}
				return _commandType; 
			}
			set
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: CommandType", new object [] {value});

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));
				
				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: CommandType", null);

				// Only stores the value. A type other than Text or StoredProcedure is rejected
				// later by SetCommandStatement with NotSupportedException.
				this._commandType = value;
			}
		}

		[Category("Behavior")]
		internal Sybase.Data.AseClient.AseConnection Connection 
		{ 
			get 
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Get: Connection", null);

				// The getter also syncs the command with the connection. A disposed connection
				// triggers DisassociateConnection(true). An unsynced counter (-1) is copied once
				// the connection is open. A closed connection releases the handle through
				// Close(true). A changed counter other than -1 releases the handle and adopts the
				// new value; for example, a command synced at 3 that next sees 4 closes its handle
				// and records 4.
				if (_connection != null)
				{
					// check the connection states
					if (_connection._disposed == true)
					{
						DisassociateConnection (true);
					}
					else
					{
						if (_connCount == -1)
						{
							if (_connection.State == ConnectionState.Open) 
							{
								// starting external connection
								_connCount = _connection._connCount;
							}
						}
						else if (_connection.State == ConnectionState.Closed)
						{
							Close(true);
						}
						else if (_connection._connCount != _connCount 
								&& _connection._connCount != -1) 
						{
							Close(true);
							_connCount = _connection._connCount;
						}
					}
				}

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Get: Connection", _connection);

				return _connection; 
			}
			set 
			{
				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

				// The old connection is left the normal way only if it is open and its counter
				// still matches. Otherwise the closing-connection path runs, which also disposes
				// any open reader.
				if (_connection != null)
				{
					// set the connection on the command
					if (_connection.State == ConnectionState.Open && _connCount == _connection._connCount)
						DisassociateConnection (false);
					else
						DisassociateConnection (true);
				}

				_connection = value;

				// Assigning null only detaches. A non-null connection marks the command Open,
				// copies NamedParameters unless it was set directly, and records the connection's
				// counter.
				if (_connection != null)
				{
					_commandState = AseCommandState.Open;

					if (_namedParametersSet == false) 
						_namedParameters = _connection.NamedParameters;

					// update local connCount
					_connCount = _connection._connCount;
				}

				// Tracing runs after the assignment, so it goes to the new connection's tracer.
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: Connection", new object [] {value});
					OnTraceExitEvent("Set: Connection", null);
				}
			}
		}

		[Category("Behavior")]
		internal AseTransaction Transaction 
		{ 
			get 
			{
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: Transaction", null);
					OnTraceExitEvent("Get: Transaction", _transaction);
				}
				return _transaction; 
			}
			set 
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: Transaction", new object [] {value});

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

				_transaction = value;

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: Transaction", null);
			}
		}

		[Category("Behavior")]
		internal UpdateRowSource UpdatedRowSource 
		{     
			get 
			{
				if(_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: UpdatedRowSource", null);
					OnTraceExitEvent("Get: UpdatedRowSource", _updatedRowSource);
				}
				return _updatedRowSource; 
			}
			set 
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Set: UpdatedRowSource", new object [] {value});
			
				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

				_updatedRowSource = value;

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Set: UpdatedRowSource", null);
			}
		}

		[Category("Data")]
		internal AseParameterCollection Parameters 
		{
			get 
			{
				if(_connection != null && _connection._tracer != null)
					OnTraceEnterEvent("Get: Parameters", null);

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException (string.Concat("AseCommand: ", this.CommandText));

				// Created on demand for the public command. Even reading throws once the command
				// is disposed.
				if (_parameters == null)
					_parameters = new AseParameterCollection (ThisCommand);

				if(_connection != null && _connection._tracer != null)
					OnTraceExitEvent("Get: Parameters", _parameters);

				return _parameters;
			}
		}

		internal void Cancel()
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("Cancel", null);

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

			// Reading Connection first can already close a stale handle. Beyond that, the native
			// command is closed only when the connection's _isCmdDisposeOpt is set; otherwise
			// Cancel changes nothing.
			if (Connection != null && _connection.State == ConnectionState.Open)	
				CloseTdsCmd(_connection._isCmdDisposeOpt);


			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("Cancel", null);
		}


		internal AseParameter CreateParameter()
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("CreateParameter", null);

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

			// The new parameter is not added to Parameters; it belongs to no command until the
			// caller adds it.
			AseParameter parameter = new AseParameter();

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("CreateParameter", parameter);

			return parameter;
		}

		internal int ExecuteNonQuery()
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("ExecuteNonQuery", null);

			Execute(CommandBehavior.Default);

			// A reader over the public command is drained with NextResult, so RecordsAffected is
			// read only after every result has been consumed.
			Sybase.Data.AseClient.AseDataReader dataReader = new Sybase.Data.AseClient.AseDataReader (ThisCommand, CommandBehavior.Default);
			do
			{
			} while (dataReader.NextResult ());

			int recordsAffected = dataReader.RecordsAffected;

			// The reader closes first; CloseTdsCmd then releases the native handle only when the
			// connection's _isCmdDisposeOpt is set.
			dataReader.Close (false);

			CloseTdsCmd(_connection._isCmdDisposeOpt);

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("ExecuteNonQuery", recordsAffected);

			return recordsAffected;
		}

		internal Sybase.Data.AseClient.AseDataReader ExecuteReader()
		{
			Sybase.Data.AseClient.AseDataReader retval = null;

			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("ExecuteReader", null);

			// Both ExecuteReader overloads trace and then share _ExecuteReader; this one uses
			// CommandBehavior.Default.
			retval = _ExecuteReader(CommandBehavior.Default);

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("ExecuteReader", retval);

			return retval;
		}


		internal Sybase.Data.AseClient.AseDataReader ExecuteReader (CommandBehavior commandBehavior)
		{
			Sybase.Data.AseClient.AseDataReader retval = null;

			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("ExecuteReader", null);

			retval = _ExecuteReader(commandBehavior);

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("ExecuteReader", retval);

			return retval;
		}

		private Sybase.Data.AseClient.AseDataReader _ExecuteReader (CommandBehavior commandBehavior)
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("ExecuteReader", new object [] {commandBehavior});

			// A reader still registered on this command is closed first, so the new execution does
			// not run while an earlier reader is attached.
			if (_dataReader != null)
			{
				_dataReader.Close();
				_dataReader = null;
			}

			// Unlike ExecuteNonQuery and ExecuteScalar, this path leaves the native handle open
			// for the returned reader and registers the public command with the connection
			// afterwards.
			Execute(commandBehavior);

			// Create a new dataReader
			Sybase.Data.AseClient.AseDataReader reader = new Sybase.Data.AseClient.AseDataReader (ThisCommand, commandBehavior);

			// Register the reader with the connection
			_connection.RegisterCommand (ThisCommand);
			
			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("ExecuteReader", reader);

			return reader;
		}

		internal object ExecuteScalar ()
		{
			if(_connection != null && _connection._tracer != null)
				OnTraceEnterEvent("ExecuteScalar", null);
		
			object val = null;
			Execute(CommandBehavior.Default);
			Sybase.Data.AseClient.AseDataReader reader = new Sybase.Data.AseClient.AseDataReader (ThisCommand, CommandBehavior.Default);
			// Only the first column of the first row is read. With no rows the result is null, not
			// DBNull, and remaining rows and result sets are left unread when the reader closes.
			if (reader.Read()) 
			{
				val = reader.GetValue(0);
			}

			reader.Close (false);

			CloseTdsCmd(_connection._isCmdDisposeOpt);

			if(_connection != null && _connection._tracer != null)
				OnTraceExitEvent("ExecuteScalar", val);

			return val;
		}

		internal XmlReader ExecuteXmlReader()
		{
			Sybase.Data.AseClient.AseDataReader dataReader = ExecuteReader();
			try
			{
				// The document must come back as a single column in the first row. A second column
				// raises ERR_INVALID_RESULTSET, and a type other than varchar, char, nvarchar,
				// nchar, text or unitext raises ERR_SQL_TYPE. The type names are compared without
				// regard to case.
				dataReader.Read();
				if(dataReader.oldReader._fieldCount > 1)
					throw new AseException (DriverMsgNumber.ERR_INVALID_RESULTSET, ThisCommand.Connection);
				string typeName = dataReader.GetDataTypeName(0);
				if(String.Compare(typeName, "varchar", true) == 0 || String.Compare(typeName,"char", true) == 0 || String.Compare(typeName, "nvarchar", true) == 0 || String.Compare(typeName, "nchar", true) == 0 )
					return CreateXmlReader(dataReader.GetString(0));
				else if(String.Compare(typeName, "text", true) == 0 || String.Compare(typeName, "unitext", true) == 0) 
					return CreateXmlReader(dataReader.GetString(0));
				else
					throw new AseException(DriverMsgNumber.ERR_SQL_TYPE, ThisCommand.Connection);
			}
			finally
			{
				// The string is copied out before the reader closes here, so the returned
				// XmlReader does not depend on the open result.
				dataReader.Close();
			}
		}

		private static XmlReader CreateXmlReader (string xml)
		{
			// The XML is parsed from an in-memory StringReader; the caller must dispose the
			// returned reader.
			XmlTextReader xmlReader = new XmlTextReader(new StringReader(xml));
			// do not resolve external entities
			xmlReader.XmlResolver = null;
			return xmlReader;
		}
		
		private void Execute(CommandBehavior commandBehavior)
		{
			// The checks run in a fixed order: disposed, no connection, empty text, connection not
			// open. Each one raises its own exception before any native call is made.
			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException(string.Concat("AseCommand: ", this.CommandText));

			if (_connection == null)
				throw new InvalidOperationException("Cannot execute a command without setting Connection");

			if (CommandText.Length == 0)
				throw new InvalidOperationException ("Cannot execute a command without setting CommandText");

			if (_connection.State != ConnectionState.Open)
				throw new InvalidOperationException ("Cannot execute a command without opening the Connection");

			// The statement is set before binding, because SetCommandStatement can empty the
			// parameter list and binding walks whatever is left.
			SetCommandStatement(commandBehavior);
			BindParameters();
			
			int res = Unmanaged.ExecuteCommand (_cmdHandle);

			// A need-data result means parameters bound without their data, such as images and
			// char arrays, are waiting. They are streamed first, and CheckResult still receives
			// the original code afterwards.
			if (res == MTNEEDDATA)
				SendBlobs();

			CheckResult (res);
		}

		private void SendBlobs ()
		{
			// The native command names, one at a time, the ordinal of the next parameter it needs;
			// -1 ends the loop.
			int idx = RetrieveNeededIndex();

			while (NeedMoreData(idx))
			{

				PutData(idx);
				idx = RetrieveNeededIndex();
			}
		}

		private int RetrieveNeededIndex ()
		{
			// Ensures a handle exists, and checks the native code before the index is returned.
			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int index;
			int res = Unmanaged.CMD_GetNeedDataParamIndex (_cmdHandle, out index);
			CheckResult(res);

			return index;
		}

		private bool NeedMoreData (int idx)
		{
			return idx != -1;
		}

		private void PutData (int ordinal)
		{
			// The native ordinal indexes Parameters by position, so it has to match the
			// collection's order.
			AseParameter param = (AseParameter)Parameters[ordinal];

			// A byte[] goes to PutBytes. A char[] goes to PutUniChars for Unitext, UniVarChar and
			// UniChar, and to PutChars otherwise. A null or DBNull value is allowed only for
			// Image, VarBinary and Binary and is sent as null with length 0. Any other value
			// raises ERR_BAD_DATA.
			if (param.Value is byte[])
			{
				PutBytes (ordinal, (byte[])Parameters[ordinal].Value);
			}
			else if (param.Value is char[])
			{
				if (param.AseDbType == AseDbType.Unitext ||
					param.AseDbType == AseDbType.UniVarChar ||
					param.AseDbType == AseDbType.UniChar)
					PutUniChars (ordinal, (char[])Parameters[ordinal].Value);
				else 
					PutChars (ordinal, (char[])Parameters[ordinal].Value);
			}
			else if (param.Value == null || param.Value == System.DBNull.Value)
			{
				if (param.AseDbType == AseDbType.Image ||
					param.AseDbType == AseDbType.VarBinary || 
					param.AseDbType == AseDbType.Binary)
						PutBytes (ordinal, null);
				else
					throw new AseException (DriverMsgNumber.ERR_BAD_DATA, ThisCommand.Connection);
			}
			else
				throw new AseException (DriverMsgNumber.ERR_BAD_DATA, ThisCommand.Connection);
		}

		private void PutBytes (int ordinal, byte[] bytes)
		{
			// A null array is sent with length 0.
			int bytesLength = 0;
			if (bytes != null)
				bytesLength = bytes.Length;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int res = Unmanaged.CMD_PutBytes (_cmdHandle, ordinal, bytes, bytesLength);
			CheckResult(res);
		}

		internal void GetCodePage (out int unilibCodePage)
		{
			// Creates the native handle if needed so the code page can be read; the value comes
			// back through the out parameter.
			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();
			
			Unmanaged.CMD_GetCodePage (_cmdHandle, out unilibCodePage);
		}

		private void PutChars (int ordinal, char[] chars)
		{
			int charsLength = 0;
			if (chars != null)
				charsLength = chars.Length;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int res = Unmanaged.CMD_PutChars (_cmdHandle, ordinal, chars, charsLength);
			CheckResult(res);
		}

		private void PutUniChars (int ordinal, char[] chars)
		{
			int charsLength = 0;
			if (chars != null)
				charsLength = chars.Length;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			// Same as PutChars but through the native Unicode entry point, which PutData picks for
			// Unitext, UniVarChar and UniChar.
			int res = Unmanaged.CMD_PutUniChars (_cmdHandle, ordinal, chars, charsLength);
			CheckResult(res);
		}

		private void CreateCommand()
		{
			if (_connection == null)
				throw new AseException (DriverMsgNumber.ERR_NOT_CONNECTED, ThisCommand.Connection);

			// The handle is built with the current timeout and encryption flag. A nonzero code is
			// taken to mean encryption is unsupported, so the flag is cleared before CheckResult
			// decides whether to throw.
			int err = Unmanaged.CreateCommand (_connection.ConnectionHandle, this.CommandTimeout, _commandEncryption, out _cmdHandle);
			if (err != 0)
			{
				//Does not support CommandEncryption
				_commandEncryption = false;
			}
			CheckResult(err);
		}

		private void CreateCommand(CommandBehavior commandBehavior)
		{
			if (_connection == null)
				throw new AseException (DriverMsgNumber.ERR_NOT_CONNECTED, ThisCommand.Connection);
			// For .Net 2.0 GetSchema implementation using Execute Reader method.
			if ((commandBehavior & CommandBehavior.SchemaOnly) == CommandBehavior.SchemaOnly)
				_connection.GetSchemaConnection();
			// Same as CreateCommand, except that SchemaOnly first calls the connection's
			// GetSchemaConnection. Only the Text path of SetCommandStatement uses this overload.
			int err = Unmanaged.CreateCommand (_connection.ConnectionHandle, this.CommandTimeout, _commandEncryption, out _cmdHandle);
			if (err != 0)
			{
				//Does not support CommandEncryption
				_commandEncryption = false;
			}
			CheckResult(err);
		}

		private void SetCommandStatement (CommandBehavior commandBehavior) 
		{
			int res = 0;
			switch (CommandType)
			{
				case CommandType.Text:			
					int numParams = -1;
					int numParamsValidated = -1;
					// -1 for CMD_SetStatement causes the number 
					// of params to be validated.
					// 0 for CMD_SetStatement turns off
					// param validation.
					if (this.Parameters.ParameterMode == AseParameterMode.Name)
					{
						numParams = this.Parameters.Count;
						if (!_connection.oldConnection._validateNumOfParams)
							numParamsValidated = numParams;
					}
						
					if (_cmdHandle == IntPtr.Zero)
						CreateCommand(commandBehavior);

					string tmpCommandText = GetCommandText(commandBehavior);

					res = Unmanaged.CMD_SetStatement (_cmdHandle, tmpCommandText, out numParamsValidated, numParams);
					CheckResult (res);
				
					// If the native layer reports no validated parameters while some were
					// expected, the collection is emptied before BindParameters runs. In
					// positional mode numParams stays -1, which also counts as expected. For
					// example, three named parameters with a validated count of 0 leave nothing to
					// bind.
					if (numParamsValidated == 0 && numParams != 0) 				
					{
						this.Parameters.Clear ();
					}
					break;
				// A stored procedure is sent as an RPC named by CommandText, which the setter may
				// have built from bracketed parts. This path uses the parameterless CreateCommand
				// and the unmodified text, so SchemaOnly has no effect on it.
				case CommandType.StoredProcedure:
					numParams = this.Parameters.Count;
					if (_cmdHandle == IntPtr.Zero)
						CreateCommand();

					res = Unmanaged.CMD_SetDBRPC(_cmdHandle, CommandText, numParams);
					CheckResult (res);
					break;
				default:
					throw new System.NotSupportedException("AseCommand does not support CommandType: " + CommandType);
			}
		}
		
		private string GetCommandText (CommandBehavior commandBehavior)
		{
			// Only the Text path calls this. With SchemaOnly the text is rewritten natively;
			// otherwise it is returned unchanged.
			if ((commandBehavior & CommandBehavior.SchemaOnly) == CommandBehavior.SchemaOnly)
				return ModifyCommandTextForSchemaOnly (_commandText);
			else 
				return _commandText;
		}

		public static string ModifyCommandTextForSchemaOnly (string commandText)
		{
			//When GetSchemaTable runs for .net 2.0, use the query with 0=1.
			StringBuilder tmpCommText = new StringBuilder((commandText.Length+32)*2);
			Unmanaged.ModifyCommandTextForSchemaOnly(commandText, tmpCommText, tmpCommText.Capacity);
			return tmpCommText.ToString();
		}

		// Length of the string as a serialized binary stream:
		// stream header, string record with length prefix, stream end.
		private static long GetSerializedStringLength (string value)
		{
			// The length prefix grows by one byte for each further 7 bits of the UTF-8 byte count,
			// and 23 bytes cover the fixed parts. For "abc": 3 bytes, a prefix of 1, and a result
			// of 27. For 200 bytes, 200 >> 7 is 1, so the prefix is 2 and the result is 225.
			int byteCount = Encoding.UTF8.GetByteCount(value);
			int prefixLength = 1;
			for (uint rest = (uint)byteCount >> 7; rest != 0; rest >>= 7)
				prefixLength++;
			return 23 + prefixLength + byteCount;
		}
		
		private void BindParameters()
		{
			// The mode decides for every parameter whether it is bound by name or by index; the
			// two Unmanaged overloads otherwise receive the same arguments.
			AseParameterMode mode = this.Parameters.ParameterMode;
			int err;
			
			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			// Each parameter is normalised by PreBindParameters and marked bound, then dispatched.
			// A non-null value that is not Output-only is bound by its CLR type; everything else
			// goes through the null/output branch. CheckResult runs after each bind, so an error
			// code stops the remaining parameters from being bound.
			foreach (AseParameter parameter in this.Parameters)
			{			
				int isNull = 0;

				this.PreBindParameters(parameter);

				if (parameter.parameterValue == null)
					isNull = 1;
				else if (parameter.parameterValue == System.DBNull.Value) 
					isNull = 1;

				parameter._bound = true;
				if (isNull == 0 && parameter.Direction != ParameterDirection.Output)
				{
					// A boxed enum is taken here only when AseDbType is explicitly SmallInt. The
					// cast below then unboxes it, which needs an Int16 underlying type or throws
					// InvalidCastException. The same pattern holds for the other integer branches.
					// An enum with no matching AseDbType reaches the final else and raises
					// NotSupportedException.
					if (parameter.parameterValue is System.Int16 || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.SmallInt )  )
					{
						// An Unsupported type is replaced with the type that matches the CLR
						// value. The choice is written back to the parameter, so it sticks for
						// later executions.
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.SmallInt;
						System.Int16 val = (System.Int16)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Int32 || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.Integer)  )
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.Integer;
						System.Int32 val = (System.Int32)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Double)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.Double;
						System.Double val = (System.Double)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.String)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.VarChar;
						
						// Strings bound to DateTime, SmallDateTime, Date or Time are parsed with
						// DateTime.Parse under the current culture, so unparsable text throws
						// FormatException before any native call.
						if (parameter.AseDbType == AseDbType.DateTime || parameter.AseDbType == AseDbType.SmallDateTime || parameter.AseDbType == AseDbType.DateTime || parameter.AseDbType == AseDbType.Date || parameter.AseDbType == AseDbType.Time)
						{
							MTTimeStamp val = new MTTimeStamp (DateTime.Parse((string)parameter.parameterValue));
							if (mode == AseParameterMode.Name)
								err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, val, parameter.Direction, isNull);
							else
								err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, val, parameter.Direction, isNull);
						}
						else
						{
							string val = (string)parameter.parameterValue;
							// Size is only ever raised to the serialized length, never lowered;
							// "abc" with Size 0 becomes 27.
							long length = GetSerializedStringLength(val);
							if (parameter.Size < length)
							{
								parameter.Size = (int)length;
							}
							if (mode == AseParameterMode.Name)
								err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, parameter.Size, isNull);
							else
								err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, parameter.Size, isNull);
						}
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Int64 || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.BigInt))
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.BigInt;
						System.Int64 val = (System.Int64)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.UInt16 || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.UnsignedSmallInt))
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.UnsignedSmallInt;
						System.UInt16 val = (System.UInt16)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.UInt32 || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.UnsignedInt))
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.UnsignedInt;
						System.UInt32 val = (System.UInt32)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.UInt64 || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.UnsignedBigInt))
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.UnsignedBigInt;
						System.UInt64 val = (System.UInt64)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Boolean)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.Bit;
						System.Boolean boolVal = (System.Boolean)parameter.parameterValue;
						Int32 val = 0;
						if (boolVal)
							val = 1;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameterBoolean (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameterBoolean (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Single)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.Real;
						System.Single val = (System.Single)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Byte || 
						(parameter.parameterValue is System.Enum && 
							parameter.AseDbType == AseDbType.TinyInt)  )
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.TinyInt;
						System.Byte val = (System.Byte)parameter.parameterValue;
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Decimal)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.Numeric;
						// The value is tagged Numeric only when AseDbType is Numeric and Decimal
						// for every other type, including Money; DoBindNumeric makes the same
						// choice.
						MTNumeric val = new MTNumeric ((System.Decimal)parameter.parameterValue, parameter.Precision, parameter.Scale, (parameter.AseDbType == AseDbType.Numeric ? AseDbType.Numeric : AseDbType.Decimal));
						DoBindNumeric (parameter, mode, val, false);
					}
					else if (parameter.parameterValue is AseDecimal)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.Numeric;
						MTNumeric val = new MTNumeric ((AseDecimal)parameter.parameterValue, parameter.Precision, parameter.Scale);
						DoBindNumeric (parameter, mode, val, false);
					}
					else if (parameter.parameterValue is System.DateTime)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.DateTime;
						MTTimeStamp val = new MTTimeStamp ((System.DateTime)parameter.parameterValue);
						// Only the DateTime type gets the sub-second fraction. Time of day in
						// milliseconds times 1000, modulo 1,000,000, keeps the microseconds within
						// the second, which are then multiplied by 1000. For 10:00:00.123,
						// 36,000,123 ms becomes 36,000,123,000, the remainder is 123,000, and the
						// fraction is 123,000,000.
						if (parameter.AseDbType == AseDbType.DateTime) {
							DateTime timestamp = (System.DateTime)parameter.parameterValue;
							TimeSpan ts = timestamp.TimeOfDay;
							val.fraction = ( (uint)( ts.TotalMilliseconds * 1000 % 1000000 ) * 1000 );
						}
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, val, parameter.Direction, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, val, parameter.Direction, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Char)
					{
						if (parameter.AseDbType == AseDbType.Unsupported)
							parameter.AseDbType = AseDbType.VarChar;
						char cval = (char)parameter.parameterValue;
						// A single char is bound as a one-character string with size 1.
						string val = new string (cval, 1);
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, 1, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, 1, isNull);
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Byte[])
					{
						byte[] val = (byte[])parameter.parameterValue;
						// Arrays longer than MaxBinaryLength are switched to Image and bound
						// without data, so Execute later streams them through SendBlobs and
						// PutData. For example, 3000 bytes become Image, while 100 bytes are bound
						// inline.
						if (val.Length > this.MaxBinaryLength)
							parameter.AseDbType = AseDbType.Image;
						if (parameter.AseDbType == AseDbType.Image)
						{
							if (mode ==AseParameterMode.Name)
								err = Unmanaged.BindParameterBinary (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, parameter.Direction);
							else
								err = Unmanaged.BindParameterBinary (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, parameter.Direction);
						}
						else
						{
							// TimeStamp forces size 8, but Size is then raised to the array length
							// when it is smaller, so a 10-byte TimeStamp value goes out with size
							// 10.
							if (parameter.AseDbType == AseDbType.TimeStamp)
								parameter.Size = 8;
							if (parameter.Size < val.Length)
							{
								parameter.Size = val.Length;
							}
							if (mode == AseParameterMode.Name)
								err = Unmanaged.BindParameterBinary (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, val.Length, parameter.Direction, parameter.Size, isNull);
							else
								err = Unmanaged.BindParameterBinary (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, val.Length, parameter.Direction, parameter.Size, isNull);
						}
						CheckResult(err);
					}
					else if (parameter.parameterValue is System.Char[])
					{
						// Character arrays are bound without their data. The native command asks
						// for them after execution, and PutData sends them as Unicode or plain
						// characters depending on AseDbType.
						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameterChars (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, parameter.Direction);
						else
							err = Unmanaged.BindParameterChars (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, parameter.Direction);
						CheckResult(err);
					}
					else
					{
						string value = parameter.parameterValue.ToString();
						throw new System.NotSupportedException("BindParameter - " + value);
					}
				}
				else
				{
					// null value or parameter.Direction == ParameterDirection.Output
					
					// a output type only parameter was being set as a VarChar with no length
					// CSQLDA then assumed Length 255
					// CSQLDA fails whenever we use VarChar with no length
					if(parameter.AseDbType == AseDbType.Unsupported)
					{
						// With no type set, the public command parses its text before the type
						// checks below run.
						ThisCommand.ParseCommandText();
					}

					if (parameter.AseDbType == AseDbType.Char ||
						parameter.AseDbType == AseDbType.VarChar ||
						parameter.AseDbType == AseDbType.NChar ||
						parameter.AseDbType == AseDbType.NVarChar || 
						parameter.AseDbType == AseDbType.UniChar ||
						parameter.AseDbType == AseDbType.UniVarChar)
					{
						string val = null;
						if (parameter.Size == 0)
							parameter.Size = 255;

						if (mode == AseParameterMode.Name)
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterName, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, parameter.Size, isNull);
						else
							err = Unmanaged.BindParameter (_cmdHandle, parameter.ParameterIndex, parameter.AseDbType, parameter.Precision, parameter.Scale, val, parameter.Direction, parameter.Size, isNull);

						CheckResult(err);

					}
					else if (parameter.AseDbType == AseDbType.Decimal ||
						parameter.AseDbType == AseDbType.Numeric ||
						parameter.AseDbType == AseDbType.Money ||
						parameter.AseDbType == AseDbType.SmallMoney)
					{
						//passing a precision of 0(as set by default for the money types) causes the drived to set a precision of 18. We dont want that
						//so forcing it to 1 to make the driver do the right thing.
						byte paramPrecision = (parameter.Precision == 0) && (isNull == 1) && (parameter.Direction == ParameterDirection.Input) ? (byte)0x01 : parameter.Precision;
						// For example, a null Money input with Precision 0 is bound with precision
						// 1, while an Output one keeps 0; both are then bound as Decimal by
						// DoBindNumeric.
						MTNumeric val = new MTNumeric (paramPrecision, parameter.Scale);
						DoBindNumeric (parameter, mode, val, true);
					}
					else if (parameter.AseDbType == AseDbType.Binary ||
						parameter.AseDbType == AseDbType.VarBinary ||
						parameter.AseDbType == AseDbType.TimeStamp)
					{
						// TimeStamp outputs are fixed at size 8. Binary outputs are bound with a
						// null buffer of parameter.Size.
						if (parameter.AseDbType == AseDbType.TimeStamp)
						{
							parameter.Size = 8;
						}

						if (mode == AseParameterMode.Name)
						{
							err = Unmanaged.CMD_BindBinaryOutputParameter (
								_cmdHandle, 
								parameter.ParameterName, 
								parameter.AseDbType, 
								null,
								parameter.Precision,
								parameter.Scale,
								parameter.Direction, 
								parameter.Size, 
								isNull);
						}
						else
						{
							err = Unmanaged.CMD_BindBinaryOutputParameterByIndex (
								_cmdHandle, 
								parameter.ParameterIndex, 
								parameter.AseDbType, 
								null,
								parameter.Precision,
								parameter.Scale,
								parameter.Direction, 
								parameter.Size, 
								isNull);
						}

						CheckResult (err);
					}
					else if (parameter.AseDbType == AseDbType.Image)
					{
						// Image, Text and Unitext outputs are bound as VarBinary, VarChar and
						// UniVarChar respectively with size 1, and that size is written back to
						// the parameter.
						parameter.Size = 1;
						if (mode == AseParameterMode.Name)
						{
							err = Unmanaged.CMD_BindBinaryOutputParameter (_cmdHandle, parameter.ParameterName, 
								AseDbType.VarBinary, null,parameter.Precision, parameter.Scale, 
								parameter.Direction, parameter.Size, isNull);
						}
						else
						{
							err = Unmanaged.CMD_BindBinaryOutputParameterByIndex (_cmdHandle, 
								parameter.ParameterIndex, AseDbType.VarBinary, 
								null,parameter.Precision, 
								parameter.Scale, 
								parameter.Direction, 
								parameter.Size, 
								isNull);
						}
						CheckResult(err);
					}
					else if (parameter.AseDbType == AseDbType.Text)
					{
						string val= null;
						parameter.Size = 1;
						if (mode == AseParameterMode.Name)
						{
							err = Unmanaged.BindParameter (_cmdHandle, 
								parameter.ParameterName, 
								AseDbType.VarChar, 
								parameter.Precision, 
								parameter.Scale, 
								val,
								parameter.Direction, 
								parameter.Size, 
								isNull);
						}
						else
						{
							err = Unmanaged.BindParameter (_cmdHandle,
								parameter.ParameterIndex,
								AseDbType.VarChar,
								parameter.Precision,
								parameter.Scale,
								val,
								parameter.Direction,
								parameter.Size,
								isNull);
						}
						CheckResult(err);
					}
					else if (parameter.AseDbType == AseDbType.Unitext)
					{
						string val= null;
						parameter.Size = 1;
						if (mode == AseParameterMode.Name)
						{
							err = Unmanaged.BindParameter (_cmdHandle, 
								parameter.ParameterName, 
								AseDbType.UniVarChar, 
								parameter.Precision, 
								parameter.Scale, 
								val,
								parameter.Direction, 
								parameter.Size, 
								isNull);
						}
						else
						{
							err = Unmanaged.BindParameter (_cmdHandle,
								parameter.ParameterIndex,
								AseDbType.UniVarChar,
								parameter.Precision,
								parameter.Scale,
								val,
								parameter.Direction,
								parameter.Size,
								isNull);
						}
						CheckResult(err);
					}
					else
					{
						// Any remaining type, including null inputs of fixed-size types, is bound
						// with only its type, precision, scale, direction and null flag.
						if (mode == AseParameterMode.Name)
						{
							err = Unmanaged.CMD_BindOutputParameter (_cmdHandle, 
								parameter.ParameterName, 
								parameter.AseDbType, 
								parameter.Precision, 
								parameter.Scale, 
								parameter.Direction, 
								isNull);
						}
						else
						{
							err = Unmanaged.CMD_BindOutputParameter (_cmdHandle, 
								parameter.ParameterIndex, 
								parameter.AseDbType, 
								parameter.Precision, 
								parameter.Scale, 
								parameter.Direction, 
								isNull);
						}
						CheckResult(err);
					}
				}
			}
		}

		private void PreBindParameters(AseParameter p)
		{
			// We need to convert these types before the call to native code
			// because of native code does not handle them correctly (according to ADO.Net )
			if (p.AseDbType != AseDbType.Decimal && p.AseDbType != AseDbType.Numeric)
				return;

			// Only Decimal and Numeric parameters are converted, and the result replaces
			// parameterValue permanently. Integer types and char become exact decimals ('A'
			// becomes 65). Floating values go through the decimal constructors, which throw
			// OverflowException when out of range. Strings go through decimal.Parse under the
			// current culture. Boolean, decimal, DateTime, byte[] and char[] values are left
			// alone, and null or DBNull is written back unchanged.
			object newVal = p.parameterValue;
			if (p.parameterValue is System.Int16)
				newVal = new decimal((Int32)((Int16)p.parameterValue));
			else if (p.parameterValue is System.Int32)
				newVal = new decimal((Int32)p.parameterValue);
			else if (p.parameterValue is System.Double)
				newVal = new decimal((Double)p.parameterValue);
			else if (p.parameterValue is System.String)
				newVal = decimal.Parse((string)p.parameterValue);
			else if (p.parameterValue is System.Int64)
				newVal = new decimal((Int64)p.parameterValue);
			else if (p.parameterValue is System.UInt16)
				newVal = new decimal((Int32)(UInt16)p.parameterValue);
			else if (p.parameterValue is System.UInt32)
				newVal = new decimal((UInt32)p.parameterValue);
			else if (p.parameterValue is System.UInt64)
				newVal = new decimal((UInt64)p.parameterValue);
			else if (p.parameterValue is System.Boolean)
				return;
			else if (p.parameterValue is System.Single)
				newVal = new decimal((Single)p.parameterValue);
			else if (p.parameterValue is System.Byte)
				newVal = new decimal((Int32)((Byte)p.parameterValue));
			else if (p.parameterValue is System.Decimal)
				return;
			else if (p.parameterValue is System.DateTime)
				return;
			else if (p.parameterValue is System.Char)
				newVal = new decimal((Int32)((Char)p.parameterValue));
			else if (p.parameterValue is System.Byte[])
				return;
			else if (p.parameterValue is System.Char[])
				return;
			p.parameterValue = newVal;
		}

		private void DoBindNumeric (AseParameter p, AseParameterMode mode, MTNumeric val, bool isNull)
		{
			int err;
			int iNull = 0;
			if (isNull)
				iNull = 1;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			// The precision and scale sent come from the MTNumeric, not from the parameter, and
			// the type is Numeric only for Numeric parameters and Decimal otherwise.
			AseDbType iType = (p.AseDbType == AseDbType.Numeric ? AseDbType.Numeric : AseDbType.Decimal);
			
			if (mode == AseParameterMode.Name)
				err = Unmanaged.BindParameter (_cmdHandle, p.ParameterName, iType, (int)val.precision, (int)val.scale, val, p.Direction, iNull);
			else
				err = Unmanaged.BindParameter (_cmdHandle, p.ParameterIndex, iType, (int)val.precision, (int)val.scale, val, p.Direction, iNull);

			CheckResult(err);
		}

		internal void Prepare()
		{
			// Only traces; no native call is made, so Prepare has no effect on execution.
			if(_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("Prepare", null);
				OnTraceExitEvent("Prepare", null);
			}
		}

		internal IntPtr CommandHandle
		{
			get { return _cmdHandle; }
		}
		
		internal void RegisterReader (Sybase.Data.AseClient.AseDataReader reader)
		{
			// Replaces any earlier registration; _ExecuteReader closes a previous reader before a
			// new one is made.
			_dataReader = reader;
		}
		
		internal void UnregisterReader (Sybase.Data.AseClient.AseDataReader reader)
		{
			// Clears the slot only if this same reader is still registered, so a reader that
			// closes late cannot unregister a newer one.
			if (_dataReader == reader)
				_dataReader = null;
		}

		internal Sybase.Data.AseClient.AseDataReader DataReader
		{
			get 
			{
				// When no reader is registered, one is constructed and discarded. The getter then
				// returns whatever _dataReader holds, which is non-null only if that construction
				// registered itself through RegisterReader.
				if (_dataReader == null)
					new Sybase.Data.AseClient.AseDataReader (ThisCommand,CommandBehavior.Default);

				return _dataReader;
			}
		}

		private void OnTraceEnterEvent(string method, params object[] parameters)
		{
			// Trace events go to the connection with this internal object as sender; with no
			// connection they are dropped.
			if(_connection != null)
				_connection.OnTraceEnterEvent(this, method, parameters);
		}

		private void OnTraceExitEvent(string method, object returnValue)
		{
			if(_connection != null)
				_connection.OnTraceExitEvent(this, method, returnValue);
		}

		/// <summary>
		/// Byte arrays longer than this are bound as Image in BindParameters and streamed after
		/// execution.
		/// </summary>
		private int MaxBinaryLength
		{
            // Max buffer available to AseBinary
            get { return 2048; }
		}
		
		internal object Clone ()
		{
			AseClient.AseCommand clone = new AseClient.AseCommand ();

			// CommandText is copied before CommandType, so if bracketed text makes the setter pick
			// StoredProcedure, the source's real type then overwrites it. Reading Connection can
			// close a stale handle on the source, and reading Parameters creates an empty
			// collection there if it had none. Each parameter is cloned separately, so the clone
			// shares no parameter objects.
			clone.CommandText = CommandText;
			clone.CommandTimeout = CommandTimeout;
			clone.CommandType = CommandType;
			clone.Connection = Connection;
			clone.Transaction = Transaction;
			clone.CommandEncryption = CommandEncryption;
			clone.UpdatedRowSource = UpdatedRowSource;

			foreach(AseParameter param in Parameters)
			{
				AseParameter p = (AseParameter)param.Clone();
				clone.Parameters.Add (p);
			}

			return clone;
		}

	}
}
