/*
 * Carries out the internal work of a database command. The public command object passes itself in
 * as ThisCommand and forwards calls here, while this class keeps the command's text, type,
 * timeout, parameters, connection and transaction. Every execution goes through Execute, which
 * checks state, creates a native command handle on demand through CreateCommand, sets the
 * statement or procedure name, binds each parameter by name or by index, and streams blob data
 * when the native layer asks for it. Native result codes become exceptions or info messages in
 * CheckResult. Readers are built around ThisCommand. A counter copied from the connection
 * (_connCount) lets the Connection getter notice that the connection was closed or reopened, and
 * then drop the stale handle.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.Xml;
using Unmanaged = Sybase.Data.AseClient.Unmanaged;

namespace Sybase.Data.AseClient1
{
	/// <summary>
	/// Holds the state behind the public command. Members that need the outer object, such as error
	/// collection, readers and the parameter collection, are given ThisCommand rather than this.
	/// </summary>
	internal sealed class AseCommand
	{		
		#region Private variables
		/// <summary>
		/// The public command that owns this instance. It is handed to readers, the parameter
		/// collection and error collection so they work against the outer object.
		/// </summary>
		private Sybase.Data.AseClient.AseCommand ThisCommand;
		/// <summary>
		/// Becomes Open when a non-null connection is assigned and Disposed once Dispose leaves no
		/// native handle. Setters, Parameters, Cancel and Execute throw ObjectDisposedException in
		/// the Disposed state.
		/// </summary>
		internal AseCommandState _commandState;
		/// <summary>
		/// Result code from ExecuteCommand that makes Execute run SendBlobs before the same code is
		/// passed to CheckResult.
		/// </summary>
		private static int MTNEEDDATA = 1;
		/// <summary>
		/// Starting value of CommandTimeout and the value ResetCommandTimeout restores. It reaches
		/// the native layer when a handle is created or updated.
		/// </summary>
		private static int DEFAULT_TIMEOUT = 30;
		/// <summary>
		/// Records that NamedParameters was set explicitly, so attaching a connection does not
		/// overwrite it with the connection's default.
		/// </summary>
		private bool _namedParametersSet;
		internal Sybase.Data.AseClient.AseConnection _connection;
		private Sybase.Data.AseClient.AseTransaction _transaction;
		private Sybase.Data.AseClient.AseParameterCollection _parameters;
		private Sybase.Data.AseClient.AseDataReader _dataReader;
		private bool _namedParameters = true;
		/// <summary>
		/// Execute rejects an empty value. Close(false) resets it to empty.
		/// </summary>
		private string _commandText = string.Empty;
		private int _commandTimeout = DEFAULT_TIMEOUT;
		private CommandType _commandType = CommandType.Text;
		private UpdateRowSource _updatedRowSource = UpdateRowSource.Both;
		/// <summary>
		/// Native command handle, zero when none exists. CreateCommand makes one on demand, and
		/// each release path sets it back to zero.
		/// </summary>
		internal IntPtr _cmdHandle = IntPtr.Zero;
		/// <summary>
		/// Copy of the connection's _connCount taken when the connection is attached or first seen
		/// open. -1 means no copy has been taken. The Connection getter compares it with the live
		/// value to detect a reopen.
		/// </summary>
		internal long _connCount = -1;
		#endregion
		#region Constructor, Destructor
		/// <summary>
		/// Links the outer command only; connection, text and parameters keep their defaults.
		/// </summary>
		internal AseCommand(Sybase.Data.AseClient.AseCommand realCommand)
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("AseCommand", null);
			}

			ThisCommand = realCommand;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("AseCommand", null);
			}
		}
		
		/// <summary>
		/// CommandText is assigned through its property so that bracketed text is parsed into a
		/// stored procedure name.
		/// </summary>
		internal AseCommand(Sybase.Data.AseClient.AseCommand realCommand, string cmdText)
		{
			ThisCommand = realCommand;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("AseCommand", cmdText);
			}

			CommandText = cmdText;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("AseCommand", null);
			}
		}

		/// <summary>
		/// Connection is assigned through its property, which marks the command Open, inherits
		/// NamedParameters and copies the counter before the text is parsed.
		/// </summary>
		internal AseCommand(Sybase.Data.AseClient.AseCommand realCommand, string cmdText, Sybase.Data.AseClient.AseConnection connection)
		{
			Connection = connection;
			ThisCommand = realCommand;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("AseCommand", cmdText, connection);
			}

			CommandText = cmdText;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("AseCommand", null);
			}
		}

		/// <summary>
		/// Same as the three-argument form, then stores the transaction through its property.
		/// </summary>
		internal AseCommand(Sybase.Data.AseClient.AseCommand realCommand, string cmdText, Sybase.Data.AseClient.AseConnection connection, Sybase.Data.AseClient.AseTransaction transaction)
		{
			Connection = connection;
			ThisCommand = realCommand;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("AseCommand", cmdText, connection,  transaction);
			}

			CommandText = cmdText;
			Transaction = transaction;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("AseCommand", null);
			}
		}

		/// <summary>
		/// Finalizer path. Dispose(false) only releases a native handle that is still open, via
		/// Close(true), and never closes through the connection.
		/// </summary>
		~AseCommand()
		{
			this.Dispose(false);
		}
		#endregion
		
		#region Check Result
		/// <summary>
		/// Interprets a native result code. 0 does nothing. An error code throws AseException built
		/// from the outer command's errors, or AseFailoverException when the code marks a failover.
		/// An info code raises the connection's info message event. Any other non-zero code is
		/// ignored. Every native call in this class sends its result here.
		/// </summary>
		internal void CheckResult(int res)
		{
			if (res != 0)
			{
				if (Unmanaged.IsTdsError(res))
				{
					if (!Unmanaged.IsTdsFailover(res))
					{
						Sybase.Data.AseClient.AseErrorCollection errors = Sybase.Data.AseClient.AseErrorCollection.GetErrors(ThisCommand);

						for (int i = 0; i < errors.errorList.Count; i++)
						{
							Sybase.Data.AseClient.AseError err = (Sybase.Data.AseClient.AseError)errors.errorList[i];
							// An error with this number closes the connection. The loop still
							// visits the remaining errors, and the exception that follows carries
							// the whole collection.
							if (err.MessageNumber == 30046)
							{
								//connection is no longer valid
								_connection.Close();
							}
						}
						throw new Sybase.Data.AseClient.AseException(errors);
					}
					else
					{
						throw new Sybase.Data.AseClient.AseFailoverException(Sybase.Data.AseClient.AseErrorCollection.GetErrors(ThisCommand));
					}
				}
				else if (Unmanaged.IsTdsInfo(res))
				{
					// This is the Connection property, so its reconciliation runs first. With no
					// connection, the info message is dropped.
					if (Connection != null)
						Connection.OnInfoMessage(Sybase.Data.AseClient.AseInfoMessageEventArgs.Create(ThisCommand));
				}
			}
		}
		#endregion

		#region Dispose & Close
		/// <summary>
		/// Does nothing once Disposed. With disposing true and a connection, Close() releases the
		/// handle and also clears text, parameters and the connection link. Otherwise only an open
		/// handle is released through Close(true). The state becomes Disposed only if the handle is
		/// zero afterwards; Close(false) keeps the handle while a reader is registered, and in that
		/// case the command stays Open.
		/// </summary>
		internal void Dispose(bool disposing)
		{
			if (_commandState == AseCommandState.Disposed)
				return;

			// Connection is read through the getter here, so a stale handle may already be
			// released before Close runs.
			if (disposing && Connection != null)
				Close();
			else if (_cmdHandle != IntPtr.Zero)
				Close(true); // close the low level handle if not closed

			// unregister from finalizer thread if disposed by user
			if (disposing)
				GC.SuppressFinalize(this.ThisCommand);

			if (_cmdHandle == IntPtr.Zero)
				_commandState = AseCommandState.Disposed;
		}

		internal AseCommandState GetCommandState()
		{
			return _commandState;
		}

		/// <summary>
		/// Releases the native handle and the transaction, in a way that depends on
		/// connectionClosing. When closing, a registered reader is disposed and the handle is
		/// always released: with the connection's handle if a reader existed, otherwise with a zero
		/// connection handle. When not closing, the handle is released and the connection reference
		/// dropped only if no reader is registered; a live reader keeps both. The transaction is
		/// cleared in every case.
		/// </summary>
		private void DisassociateConnection(bool connectionClosing)
		{
			if (_dataReader != null)
			{
				if (connectionClosing)
				{
					_dataReader.Dispose(false);
					_dataReader = null;
					Unmanaged.CloseCommand(_connection.ConnectionHandle, _cmdHandle);
					_cmdHandle = IntPtr.Zero;
				}
			}
			if (_cmdHandle != IntPtr.Zero && !connectionClosing && _dataReader == null)
			{
				Unmanaged.CloseCommand(_connection.ConnectionHandle, _cmdHandle);
				_cmdHandle = IntPtr.Zero;
			}
			else if (_cmdHandle != IntPtr.Zero)
			{
				if (connectionClosing)
				{
					IntPtr connhandle = IntPtr.Zero; // connection handle is closed already
					Unmanaged.CloseCommand(connhandle, _cmdHandle);
					_cmdHandle = IntPtr.Zero;
				}
			}

			_transaction = null;

			if (_connection != null && !connectionClosing && _dataReader == null)
				_connection = null;
		}

		/// <summary>
		/// Each parameter's Value is read first, as ProcessOutParams does, while the handle still
		/// exists, and exceptions from that read are swallowed. connectionClosing true keeps the
		/// text and parameters so the command can run again after a reopen. False clears the text
		/// and discards the parameter collection.
		/// </summary>
		internal void Close(bool connectionClosing)
		{
			// clean up
			if (_parameters != null)
			{
				foreach (Sybase.Data.AseClient.AseParameter p in _parameters)
					try { Object val = p.Value; } catch { }
			}

			// Must run after the parameter reads above, because it may release the handle.
			DisassociateConnection(connectionClosing);

			if (!connectionClosing)
			{
				_commandText = string.Empty;
			}

			if (_parameters != null && !connectionClosing)
			{
				_parameters.Clear();
				_parameters = null;
			}
			// With -1, the next Connection get takes a fresh counter copy once the connection is
			// open.
			_connCount = -1;
		}

		internal void Close()
		{
			this.Close(false);
		}

		/// <summary>
		/// Called after ExecuteNonQuery and ExecuteScalar, and reads _connection without a null
		/// check. It acts only when the connection's _isCmdDisposeOpt is set: it disposes the
		/// registered reader and releases the handle, so the next Execute creates a new one. With
		/// the flag clear, the handle is kept for reuse.
		/// </summary>
		internal void CloseTdsCmd()
		{
            if (_connection._isCmdDisposeOpt)
            {
                if (_dataReader != null)
                {
                    _dataReader.Dispose(false);
                    _dataReader = null;
                }
                if (_cmdHandle != IntPtr.Zero)
                    Unmanaged.CloseCommand(_connection.ConnectionHandle, _cmdHandle);
                _cmdHandle = IntPtr.Zero;
            }
		}


		/// <summary>
		/// Reads and discards every parameter's Value, ignoring exceptions. Nothing happens when no
		/// collection has been created.
		/// </summary>
		internal void ProcessOutParams()
		{
			if (_parameters != null)
			{
				foreach (Sybase.Data.AseClient.AseParameter p in _parameters)
				{
					try { Object val = p.Value; } catch { } // this guarantees that the out parameters are processed
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Defaults to true. Attaching a connection replaces it with the connection's setting
		/// unless it was set here first.
		/// </summary>
		internal bool NamedParameters
		{
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
						OnTraceEnterEvent("Get: NamedParameters", null);
						OnTraceExitEvent("Get: NamedParameters", _namedParameters);
				}
				return _namedParameters;
			}
			set
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: NamedParameters", value);
				}

				_namedParameters = value;
				_namedParametersSet = true;

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Set: NamedParameters", null);
				}
			}
		}


		[
			Editor(typeof(Sybase.Data.AseClient.CommandEditor), typeof(UITypeEditor)),
				Category("Data")
		]
		internal string CommandText
		{

			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					if (_connection != null && _connection._tracer != null)
					{
						OnTraceEnterEvent("Get: CommandText", null);
						OnTraceExitEvent("Get: CommandText", _commandText);
					}
				}
				return _commandText;
			}

			// A trimmed value that starts with '[' and has a ']' after it is treated as a stored
			// procedure call: the trimmed text between the brackets is stored and CommandType
			// becomes StoredProcedure. Anything after the ']' is dropped.
			set
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: CommandText", value);
				}

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				// Set to null first so the fallback below can tell whether the bracket form
				// matched.
				_commandText = null;
				string tmp = value.Trim();
				// Example: "  [ sp_x ] 1" trims to "[ sp_x ] 1", end is 8, and "sp_x" is stored.
				// "[abc" has no ']', so end is -1 and the value is kept unchanged.
				if (tmp.Length > 0 && tmp[0] == '[')
				{
					int end = tmp.IndexOf(']');
					if (end > 0)
					{
						_commandText = tmp.Substring(1, end - 1).Trim();
						CommandType = CommandType.StoredProcedure;
					}
				}

				// Plain text is stored untrimmed, and CommandType is left unchanged, so an earlier
				// StoredProcedure setting survives.
				if (_commandText == null)
					_commandText = value;
				
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Set: CommandText", null);
				}
				
			}
		}


		[Category("Behavior")]
		internal int CommandTimeout
		{
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: CommandTimeout", null);
					OnTraceExitEvent("Get: CommandTimeout", _commandTimeout);
				}
				return _commandTimeout;
				
			}
			// The value is stored and pushed at once to an existing handle. A handle created later
			// receives it through CreateCommand. No range check is made here.
			set
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: CommandTimeout", value);
				}

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				_commandTimeout = value;

				if (_cmdHandle != IntPtr.Zero)
					Unmanaged.CMD_SetTimeout(_cmdHandle, CommandTimeout);

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Set: CommandTimeout", null);
				}			
			}
		}

		/// <summary>
		/// Goes through the CommandTimeout setter, so an existing handle is updated as well.
		/// </summary>
		internal void ResetCommandTimeout()
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("ResetCommandTimeout", null);
			}

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException("AseCommand: " + CommandText);
			CommandTimeout = DEFAULT_TIMEOUT;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("ResetCommandTimeout", null);
			}
		}

		[Category("Data")]
		internal CommandType CommandType
		{
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: CommandType", null);
					OnTraceExitEvent("Get: CommandType", _commandType);
				}
				return _commandType;
			}
			// Any CommandType value is stored. SetCommandStatement accepts only Text and
			// StoredProcedure at execution and throws NotSupportedException for the rest.
			set
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: CommandType", value);
				}

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Set: CommandType", null);
				}
				_commandType = value;
			}
		}

		[Category("Behavior")]
		internal Sybase.Data.AseClient.AseConnection Connection
		{
			// More than a read: it brings the cached handle in line with the connection. If the
			// connection is disposed, the handle and transaction are released. With no counter
			// copy (-1), it takes one when the connection is open. With a copy, a closed
			// connection or a changed counter other than -1 means the handle belongs to an earlier
			// session, and Close(true) releases it while keeping text and parameters. Example:
			// copy 3, connection reopened with counter 4: the handle is closed and the copy
			// becomes 4.
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: Connection", null);
				}

				if (_connection != null)
				{
					if (_connection._disposed)
					{
						DisassociateConnection(true);
					}
					else if (_connCount == -1)
					{
						if (_connection.State == ConnectionState.Open)
							_connCount = _connection._connCount;
					}
					else
					{
						if (_connection.State == ConnectionState.Closed)
						{
							// Close(true) also resets the copy to -1, so the first get after a
							// reopen takes a new one.
							Close(true);
						}
						else if (_connection._connCount != _connCount)
						{
							if (_connection._connCount != -1)
							{
								Close(true);
								_connCount = _connection._connCount;
							}
						}
					}
				}

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Get: Connection", _connection);
				}

				return _connection;
			}
			// Before switching, the old link is released. If the old connection is open in the
			// same session (counters match), DisassociateConnection(false) releases normally;
			// otherwise the handle is released as if the connection were closing. Assigning the
			// same connection again also passes through this step.
			set
			{
				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				if (_connection != null)
				{
					if (_connection.State == ConnectionState.Open && this._connCount == _connection._connCount)
						DisassociateConnection(false);
					else
						DisassociateConnection(true);
				}

				_connection = value;

				// Attaching marks the command Open, inherits NamedParameters unless set
				// explicitly, and copies the counter. Assigning null leaves the state unchanged.
				if (_connection != null)
				{
					_commandState = AseCommandState.Open;
					if (!_namedParametersSet) _namedParameters = _connection.NamedParameters;
					_connCount = _connection._connCount;
				}

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: Connection", value);
					OnTraceExitEvent("Set: Connection", null);
				}
			}
		}

		[Category("Behavior")]
		internal Sybase.Data.AseClient.AseTransaction Transaction
		{
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: Transaction", null);
					OnTraceExitEvent("Get: Transaction", _transaction);
				}
				return _transaction;
			}
			set
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: Transaction", value);
				}

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				// The transaction is only stored here. DisassociateConnection clears it whenever
				// the connection link is released.
				_transaction = value;

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Set: Transaction", null);
				}
			}
		}


		[Category("Behavior")]
		internal UpdateRowSource UpdatedRowSource
		{
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: UpdatedRowSource", null);
					OnTraceExitEvent("Get: UpdatedRowSource", _updatedRowSource);
				}
				return _updatedRowSource;
			}
			set
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Set: UpdatedRowSource", value);
				}

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				// Stored for callers. Within this class only Clone reads it.
				_updatedRowSource = value;

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Set: UpdatedRowSource", null);
				}
			}
		}

		[Category("Data")]
		internal Sybase.Data.AseClient.AseParameterCollection Parameters
		{
			get
			{
				if (_connection != null && _connection._tracer != null)
				{
					OnTraceEnterEvent("Get: Parameters", null);
				}

				if (_commandState == AseCommandState.Disposed)
					throw new ObjectDisposedException("AseCommand: " + CommandText);

				// Created on first access around the outer command, so Execute and the binding
				// code always find a collection. After Close(false) discards it, the next access
				// builds a new empty one.
				if (_parameters == null)
					_parameters = new Sybase.Data.AseClient.AseParameterCollection(ThisCommand);

				if (_connection != null && _connection._tracer != null)
				{
					OnTraceExitEvent("Get: Parameters", _parameters);
				}
				return _parameters;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Needs a set and open connection, checked through the getter, which may release a stale
		/// handle. Its only action is closing and forgetting the reader registered with this
		/// command; with no reader it just validates.
		/// </summary>
		internal void Cancel()
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("Cancel", null);
			}

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException("AseCommand: " + CommandText);

			if (Connection == null)
				throw new InvalidOperationException("Cannot cancel a command without setting Connection");

			if (_connection.State != ConnectionState.Open)
				throw new InvalidOperationException("Cannot cancel a command without opening the Connection");

			if (_dataReader != null)
			{
				_dataReader.Close();
				_dataReader = null;
			}

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("Cancel", null);
			}
		}

		/// <summary>
		/// Returns a new parameter that is not added to Parameters.
		/// </summary>
		internal Sybase.Data.AseClient.AseParameter CreateParameter()
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("CreateParameter", null);
			}

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException("AseCommand: " + CommandText);

			Sybase.Data.AseClient.AseParameter theRetVal = new Sybase.Data.AseClient.AseParameter();

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("CreateParameter", theRetVal);
			}

			return theRetVal;
		}

		/// <summary>
		/// Executes, then drains every result set through a temporary reader so RecordsAffected
		/// covers all of them. The reader is closed with Close(false), and CloseTdsCmd may release
		/// the handle. Unlike ExecuteReader, it does not call RegisterCommand on the connection.
		/// </summary>
		internal int ExecuteNonQuery()
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("ExecuteNonQuery", null);
			}
			this.Execute();
			Sybase.Data.AseClient.AseDataReader r = new Sybase.Data.AseClient.AseDataReader(ThisCommand, CommandBehavior.Default);
			// The loop body is empty on purpose: NextResult alone moves past each result set until
			// it returns false.
			do {} while (r.NextResult());
			int records = r.RecordsAffected;

			r.Close(false);
			CloseTdsCmd();

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("ExecuteNonQuery", records);
			}

			return records;

		}

		/// <summary>
		/// Both overloads defer to _ExecuteReader; this one uses CommandBehavior.Default.
		/// </summary>
		internal Sybase.Data.AseClient.AseDataReader ExecuteReader()
		{
			Sybase.Data.AseClient.AseDataReader r = null;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("ExecuteReader", null);
			}

			r = _ExecuteReader(CommandBehavior.Default);

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("ExecuteReader", r);
			}

			return r;
		}

		internal Sybase.Data.AseClient.AseDataReader ExecuteReader(CommandBehavior commandBehavior)
		{
			Sybase.Data.AseClient.AseDataReader r = null;

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("ExecuteReader", null);
			}

			r = _ExecuteReader(commandBehavior);

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("ExecuteReader", r);
			}

			return r;
		}

		/// <summary>
		/// Closes a reader still registered with this command before executing again. The new
		/// reader is returned open and the outer command is registered with the connection. The
		/// handle is left for the reader, unlike on the NonQuery and Scalar paths.
		/// </summary>
		private Sybase.Data.AseClient.AseDataReader _ExecuteReader(CommandBehavior commandBehavior)
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("ExecuteReader", commandBehavior);
			}
			
			if (_dataReader != null)
			{
				_dataReader.Close();
				_dataReader = null;
			}
			Execute();

			Sybase.Data.AseClient.AseDataReader retval = new Sybase.Data.AseClient.AseDataReader(ThisCommand, commandBehavior);
			_connection.RegisterCommand(ThisCommand);

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("ExecuteReader", retval);
			}
			return retval;
		}

		/// <summary>
		/// Returns column 0 of the first row, or null when there are no rows. Later rows and result
		/// sets are not read before the reader is closed with Close(false).
		/// </summary>
		internal object ExecuteScalar()
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("ExecuteScalar", null);
			}

			object res =  null;
			Execute();
			Sybase.Data.AseClient.AseDataReader r = new Sybase.Data.AseClient.AseDataReader(ThisCommand, CommandBehavior.Default);
			if (r.Read()) {res = r.GetValue(0);}

			r.Close(false);
			CloseTdsCmd();

			if (_connection != null && _connection._tracer != null)
			{
				OnTraceExitEvent("ExecuteScalar", res);
			}

			return res;
		}
		/// <summary>
		/// Reads the first row of a result that must have at most one column; more columns throw
		/// ERR_INVALID_RESULTSET. For char, varchar, nchar, nvarchar, text and unitext, column 0 is
		/// read as a whole string and wrapped in an XmlTextReader. Any other type throws
		/// ERR_SQL_TYPE. The value is copied into a StringReader before the finally block closes
		/// the data reader, so the returned reader does not depend on it.
		/// </summary>
		internal XmlReader ExecuteXmlReader()
		{
			Sybase.Data.AseClient.AseDataReader r = this.ExecuteReader();
			try
			{
				r.Read();
				if (r.oldReader._fieldCount > 1)
				{
					throw new Sybase.Data.AseClient.AseException(Sybase.Data.AseClient.DriverMsgNumber.ERR_INVALID_RESULTSET, ThisCommand.Connection);
				}
				string type = r.GetDataTypeName(0);
				if ((string.Compare(type, "varchar", true) == 0) || (string.Compare(type, "char", true) == 0) || (string.Compare(type, "nvarchar", true) == 0) || (string.Compare(type, "nchar", true) == 0))
				{
					return new XmlTextReader(new StringReader(r.GetString(0)));
				}
				if ((string.Compare(type, "text", true) == 0) || (string.Compare(type, "unitext", true) == 0))
				{
					return new XmlTextReader(new StringReader(r.GetString(0)));
				}
				throw new Sybase.Data.AseClient.AseException(Sybase.Data.AseClient.DriverMsgNumber.ERR_SQL_TYPE, ThisCommand.Connection);
			}
			finally
			{
				r.Close();
			}
		}

		#endregion Public Methods

		#region Private Methods
		/// <summary>
		/// Checks run in this order: disposed state, connection set, non-empty text, connection
		/// open. SetCommandStatement and BindParameters then create the handle if needed, and the
		/// command is run.
		/// </summary>
		private void Execute()
		{

			if (_commandState == AseCommandState.Disposed)
				throw new ObjectDisposedException("AseCommand: " + CommandText);

			if (_connection == null)
				throw new InvalidOperationException("Cannot execute a command without setting Connection");

			if (CommandText.Length == 0)
				throw new InvalidOperationException("Cannot execute a command without setting CommandText");

			if (_connection.State != ConnectionState.Open)
				throw new InvalidOperationException("Cannot execute a command without opening the Connection");

			// SetCommandStatement may clear Parameters, so it must run before BindParameters.
			SetCommandStatement();
			BindParameters();

			int res = Sybase.Data.AseClient.Unmanaged.ExecuteCommand(_cmdHandle);

			if (res == MTNEEDDATA)
				SendBlobs();

			CheckResult(res);

		}

		/// <summary>
		/// Asks the native layer which parameter ordinal it needs next and sends that parameter's
		/// data, repeating until the index is -1.
		/// </summary>
		private void SendBlobs()
		{
			for (int i = RetrieveNeededIndex(); NeedMoreData(i); i = RetrieveNeededIndex())
				PutData(i);
		}

		/// <summary>
		/// Creates the handle if missing, then returns the ordinal the native layer is waiting for
		/// after checking the result code.
		/// </summary>
		private int RetrieveNeededIndex()
		{
			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int ret;
			int res = Sybase.Data.AseClient.Unmanaged.CMD_GetNeedDataParamIndex(_cmdHandle, out ret);
			CheckResult(res);

			return ret;
		}

		/// <summary>
		/// An index of -1 means no further data is requested.
		/// </summary>
		private bool NeedMoreData(int idx)
		{
			return (idx != -1);
		}

		/// <summary>
		/// Sends one parameter's value by ordinal. A byte[] is sent as bytes. A char[] is sent as
		/// Unicode characters for Unitext, UniVarChar and UniChar, and as plain characters
		/// otherwise. Null or DBNull is allowed only for Image, VarBinary and Binary and is sent as
		/// zero bytes. Any other value throws ERR_BAD_DATA.
		/// </summary>
		private void PutData(int ordinal)
		{
			Sybase.Data.AseClient.AseParameter param = Parameters[ordinal];

			if ((Parameters[ordinal].Value is byte[]))
				PutBytes(ordinal, (byte[])Parameters[ordinal].Value);
			else if ((Parameters[ordinal].Value is char[]))
			{
				if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Unitext || param.AseDbType == Sybase.Data.AseClient.AseDbType.UniVarChar || param.AseDbType == Sybase.Data.AseClient.AseDbType.UniChar)
					PutUniChars(ordinal, (char[])Parameters[ordinal].Value);
				else
					PutChars(ordinal, (char[])Parameters[ordinal].Value);
			}
			else if (Parameters[ordinal].Value == null || Parameters[ordinal].Value == System.DBNull.Value)
			{
				if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Image || param.AseDbType == Sybase.Data.AseClient.AseDbType.VarBinary || param.AseDbType == Sybase.Data.AseClient.AseDbType.Binary)
					PutBytes(ordinal, null);
				else
					throw new Sybase.Data.AseClient.AseException(Sybase.Data.AseClient.DriverMsgNumber.ERR_BAD_DATA, ThisCommand.Connection);
			}
			else
				throw new Sybase.Data.AseClient.AseException(Sybase.Data.AseClient.DriverMsgNumber.ERR_BAD_DATA, ThisCommand.Connection);
		}

		/// <summary>
		/// A null array is sent with length 0. The handle is created if missing, although Execute
		/// normally has made it already.
		/// </summary>
		private void PutBytes(int ordinal, byte[] bytes)
		{
			int len = 0;
			if (bytes != null)
				len = bytes.Length;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int res = Sybase.Data.AseClient.Unmanaged.CMD_PutBytes(_cmdHandle, ordinal, bytes, len);
			CheckResult(res);
		}

		/// <summary>
		/// Same as PutBytes but for character arrays; null is sent with length 0.
		/// </summary>
		private void PutChars(int ordinal, char[] chars)
		{
			int len = 0;
			if (chars != null)
				len = chars.Length;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int res = Sybase.Data.AseClient.Unmanaged.CMD_PutChars(_cmdHandle, ordinal, chars, len);
			CheckResult(res);
		}

		/// <summary>
		/// Like PutChars, but through the Unicode native call used for the Uni types.
		/// </summary>
		private void PutUniChars(int ordinal, char[] chars)
		{
			int len = 0;
			if (chars != null)
				len = chars.Length;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			int res = Sybase.Data.AseClient.Unmanaged.CMD_PutUniChars(_cmdHandle, ordinal, chars, len);
			CheckResult(res);
		}

		/// <summary>
		/// Creates the handle on the connection with the current CommandTimeout, and throws
		/// ERR_NOT_CONNECTED without a connection. Every caller here checks _cmdHandle first, so an
		/// existing handle is not replaced.
		/// </summary>
		private void CreateCommand()
		{
			if (_connection == null)
				throw new Sybase.Data.AseClient.AseException(Sybase.Data.AseClient.DriverMsgNumber.ERR_NOT_CONNECTED, ThisCommand.Connection);

			Unmanaged.CreateCommand(_connection.ConnectionHandle, CommandTimeout, out _cmdHandle);
		}

		/// <summary>
		/// For Text, the parameter count is passed only in name mode, and -1 otherwise. If the
		/// native call reports sent as 0 while that count is non-zero, Parameters is cleared, and
		/// BindParameters then binds nothing. Example: index mode gives count -1; with sent 0, -1
		/// != 0, so the collection is emptied. For StoredProcedure, the text is the procedure name
		/// and the full count is passed.
		/// </summary>
		private void SetCommandStatement()
		{
			int res = 0;
			int sent = -1;

			switch (CommandType)
			{
				case CommandType.Text :
					int count = Parameters.ParameterMode == AseParameterMode.Name ?
						Parameters.Count : -1;

					if (_cmdHandle == IntPtr.Zero)
						CreateCommand();

					res = Unmanaged.CMD_SetStatement(_cmdHandle, CommandText, out sent, count);
					CheckResult(res);

					if (sent == 0 && (count != 0))
					{
						Parameters.Clear();
						return;
					}
					break;
				case CommandType.StoredProcedure :
					int num = Parameters.Count;

					if (_cmdHandle == IntPtr.Zero)
						CreateCommand();

					res = Unmanaged.CMD_SetDBRPC(_cmdHandle, CommandText, num);
					CheckResult(res);
					break;
				default :
					throw new NotSupportedException("AseCommand does not support CommandType: " + CommandType.ToString());
			}			
		}

		/// <summary>
		/// Binds each parameter by name in name mode and by ParameterIndex otherwise. A non-null
		/// value on a parameter that is not Output branches on its runtime type. It fills AseDbType
		/// with a default only when it is 0, and sends the value. Output parameters and null or
		/// DBNull values send only metadata, chosen by AseDbType. Each parameter is marked _bound
		/// before its native call; the first failing CheckResult throws and leaves later parameters
		/// unbound.
		/// </summary>
		private void BindParameters()
		{
			AseParameterMode mode = Parameters.ParameterMode;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			foreach (Sybase.Data.AseClient.AseParameter param in Parameters)
			{
				int isNull = 0;
				int res = 0;

				// optional pre-bind processing step
				PreBindParameters(param);

				// isNull is 1 for null or DBNull, which sends the parameter down the metadata-only
				// path.
				if (param.parameterValue == null)
					isNull = 1;
				else if (param.parameterValue == System.DBNull.Value)
					isNull = 1;

				param._bound = true;

				if ((isNull == 0) && (param.Direction != ParameterDirection.Output))
				{
					// An enum is accepted only when AseDbType already names SmallInt. The (short)
					// cast then unboxes it, which works only if its underlying type is short. The
					// same pattern applies to the Integer, BigInt, unsigned and TinyInt branches.
					if (param.parameterValue is short || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.SmallInt))
					{
						// 0 means no type was chosen. An explicit AseDbType, even one that does
						// not match the value, is passed through unchanged.
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.SmallInt;
						short val = (short)param.parameterValue;

						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is int || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.Integer))
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.Integer;
						int val = (int)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is double)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.Double;
						double val = (double)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is string)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.VarChar;

						// A string bound to a date or time type is parsed with DateTime.Parse
						// under the current culture and sent as a timestamp. Unparseable text
						// throws FormatException.
						if (param.AseDbType == Sybase.Data.AseClient.AseDbType.DateTime || param.AseDbType == Sybase.Data.AseClient.AseDbType.SmallDateTime || param.AseDbType == Sybase.Data.AseClient.AseDbType.DateTime || param.AseDbType == Sybase.Data.AseClient.AseDbType.Date || param.AseDbType == Sybase.Data.AseClient.AseDbType.Time)
						{
							Sybase.Data.AseClient.MTTimeStamp val = new Sybase.Data.AseClient.MTTimeStamp(DateTime.Parse((string)param.parameterValue));

							if (mode == AseParameterMode.Name)
								res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, val, param.Direction, isNull);
							else
								res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, val, param.Direction, isNull);
						}
						else
						{
							string val = (string)param.parameterValue;
							// Size grows to the string length but never shrinks: Size 10 with a
							// 25-character value becomes 25.
							if (param.Size < val.Length)
								param.Size = val.Length;

							if (mode == AseParameterMode.Name)
								res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
							else
								res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
						}
						
						CheckResult(res);
					}
					else if (param.parameterValue is long || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.BigInt))
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.BigInt;
						long val = (long)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is ushort || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.UnsignedSmallInt))
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.UnsignedSmallInt;
						ushort val = (ushort)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is uint || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.UnsignedInt))
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.UnsignedInt;
						uint val = (uint)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is ulong || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.UnsignedBigInt))
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.UnsignedBigInt;
						ulong val = (ulong)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is bool)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.Bit;
						// Sent as 1 or 0 through the separate boolean binder.
						bool tmp = (bool)param.parameterValue;
						int val = 0;
						if (tmp) val = 1;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameterBoolean(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameterBoolean(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is float)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.Real;
						float val = (float)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is byte || (param.parameterValue is Enum && param.AseDbType == Sybase.Data.AseClient.AseDbType.TinyInt))
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.TinyInt;
						byte val = (byte)param.parameterValue;
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is decimal)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.Numeric;
						// Built with the parameter's precision and scale; DoBindNumeric then binds
						// using those values as stored in the numeric.
						Sybase.Data.AseClient.MTNumeric val = new Sybase.Data.AseClient.MTNumeric(((decimal)param.parameterValue), (int)param.Precision, (int)param.Scale);
						DoBindNumeric(param, mode, val, false);
					}
					else if (param.parameterValue is DateTime)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.DateTime;
						Sybase.Data.AseClient.MTTimeStamp val = new Sybase.Data.AseClient.MTTimeStamp((DateTime)param.parameterValue);

						if (param.AseDbType == Sybase.Data.AseClient.AseDbType.DateTime)
						{
							DateTime tmpDate = (DateTime)param.parameterValue;
							TimeSpan tmpTime = tmpDate.TimeOfDay;
							// Microseconds into the current second, scaled to nanoseconds.
							// Example: 12:00:00.1234567 gives TotalMilliseconds 43200123.4567,
							// times 1000 is 43200123456.7, % 1000000 is 123456.7, the uint cast
							// gives 123456, times 1000 gives 123456000.
							val.fraction = (uint)(tmpTime.TotalMilliseconds * 1000 % 1000000) * 1000;
						}

						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, val, param.Direction, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, val, param.Direction, isNull);
						CheckResult(res);
					}
					else if (param.parameterValue is char)
					{
						if (param.AseDbType == 0)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.VarChar;
						char tmp = (char)param.parameterValue;
						// Sent as a one-character string with size 1.
						string val = new string(tmp, 1);

						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, 1, isNull);
						else
							res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, 1, isNull);
						CheckResult(res);

					}
					else if (param.parameterValue is byte[])
					{
						byte[] val = (byte[])param.parameterValue;
						// Arrays longer than MaxBinaryLength (2048) are forced to Image. An Image
						// is bound without its bytes here; PutData is the path that sends byte
						// arrays when execution returns MTNEEDDATA.
						if (val.Length > MaxBinaryLength)
							param.AseDbType = Sybase.Data.AseClient.AseDbType.Image;

						if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Image)
						{
							if (mode == AseParameterMode.Name)
								res = Unmanaged.BindParameterBinary(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, param.Direction);
							else
								res = Unmanaged.BindParameterBinary(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, param.Direction);
						}
						else
						{
							// TimeStamp first sets Size to 8, but a longer array still raises Size
							// to its length just below.
							if (param.AseDbType == Sybase.Data.AseClient.AseDbType.TimeStamp)
								param.Size = 8;
							if (param.Size < val.Length)
								param.Size = val.Length;

							if (mode == AseParameterMode.Name)
								res = Unmanaged.BindParameterBinary(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, val.Length, param.Direction, param.Size, isNull);
							else
								res = Unmanaged.BindParameterBinary(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, val.Length, param.Direction, param.Size, isNull);
						}
						CheckResult(res);
					}
					else if (param.parameterValue is char[])
					{
						// A char[] is bound without its data, like Image; PutData sends the
						// characters later.
						if (mode == AseParameterMode.Name)
							res = Unmanaged.BindParameterChars(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, param.Direction);
						else
							res = Unmanaged.BindParameterChars(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, param.Direction);
						CheckResult(res);
					}
					else
					{
						// Any other runtime type throws NotSupportedException whose message
						// contains the value's ToString.
						string errmesg = param.parameterValue.ToString();
						throw new NotSupportedException("BindParameter - " + errmesg);
					}
				}
				else // Output Parameters or Null value input parameter, so only need to pass in meta data
			
				if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Char ||
					param.AseDbType == Sybase.Data.AseClient.AseDbType.VarChar ||
					param.AseDbType == Sybase.Data.AseClient.AseDbType.NChar ||
					param.AseDbType == Sybase.Data.AseClient.AseDbType.NVarChar ||
					param.AseDbType == Sybase.Data.AseClient.AseDbType.UniChar ||
					param.AseDbType == Sybase.Data.AseClient.AseDbType.UniVarChar)
				{
					// Metadata-only bind for character types: a null string, with Size set to 255
					// when it was 0.
					string val = null;
					if (param.Size == 0)
						param.Size = 255;

					if (mode == AseParameterMode.Name)
						res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
					else
						res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
					CheckResult(res);
				}
				else if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Decimal ||
						param.AseDbType == Sybase.Data.AseClient.AseDbType.Numeric ||
						param.AseDbType == Sybase.Data.AseClient.AseDbType.Money ||
						param.AseDbType == Sybase.Data.AseClient.AseDbType.SmallMoney)
				{
					// Decimal, Numeric, Money and SmallMoney bind an empty numeric with the
					// parameter's precision and scale, and always pass true as the null flag.
					Sybase.Data.AseClient.MTNumeric val = new Sybase.Data.AseClient.MTNumeric(param.Precision, param.Scale);
					DoBindNumeric(param, mode, val, true);
				}
				else if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Binary ||
						 param.AseDbType == Sybase.Data.AseClient.AseDbType.VarBinary ||
						 param.AseDbType == Sybase.Data.AseClient.AseDbType.TimeStamp)
				{
					// TimeStamp forces Size 8. In every case no data is sent, only the type, size
					// and direction.
					if (param.AseDbType == Sybase.Data.AseClient.AseDbType.TimeStamp)
						param.Size = 8;

					if (mode == AseParameterMode.Name)
						res = Unmanaged.CMD_BindBinaryOutputParameter(_cmdHandle, param.ParameterName, param.AseDbType, null, param.Precision, param.Scale, param.Direction, param.Size, isNull);
					else
						res = Unmanaged.CMD_BindBinaryOutputParameterByIndex(_cmdHandle, param.ParameterIndex, param.AseDbType, null, param.Precision, param.Scale, param.Direction, param.Size, isNull);
					CheckResult(res);
				}
				else if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Image)
				{
					// to support non logged bcp and text
					param.Size = 1;

					// Image is declared as VarBinary. The parameter's own Size is overwritten to
					// 1, which the caller sees afterwards.
					if (mode == AseParameterMode.Name)
						res = Unmanaged.CMD_BindBinaryOutputParameter(_cmdHandle, param.ParameterName, Sybase.Data.AseClient.AseDbType.VarBinary, null, param.Precision, param.Scale, param.Direction, param.Size, isNull);
					else
						res = Unmanaged.CMD_BindBinaryOutputParameterByIndex(_cmdHandle, param.ParameterIndex, Sybase.Data.AseClient.AseDbType.VarBinary, null, param.Precision, param.Scale, param.Direction, param.Size, isNull);
					CheckResult(res);
				}
				else if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Text)
				{
					// to support non logged bcp and text
					string val = null;
					// Text is declared as VarChar, and the parameter's Size is overwritten to 1.
					param.Size = 1;

					if (mode == AseParameterMode.Name)
						res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, Sybase.Data.AseClient.AseDbType.VarChar, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
					else
						res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, Sybase.Data.AseClient.AseDbType.VarChar, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
					CheckResult(res);
				}
				else if (param.AseDbType == Sybase.Data.AseClient.AseDbType.Unitext)
				{
					// to support non logged bcp and text
					string val = null;
					// Unitext is declared as UniVarChar, and the parameter's Size is overwritten
					// to 1.
					param.Size = 1;

					if (mode == AseParameterMode.Name)
						res = Unmanaged.BindParameter(_cmdHandle, param.ParameterName, Sybase.Data.AseClient.AseDbType.UniVarChar, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
					else
						res = Unmanaged.BindParameter(_cmdHandle, param.ParameterIndex, Sybase.Data.AseClient.AseDbType.UniVarChar, param.Precision, param.Scale, val, param.Direction, param.Size, isNull);
					CheckResult(res);
				}
				else
				{
					// Any other type sends only type, precision, scale and direction.
					if (mode == AseParameterMode.Name)
						res = Unmanaged.CMD_BindOutputParameter(_cmdHandle, param.ParameterName, param.AseDbType, param.Precision, param.Scale, param.Direction, isNull);
					else
						res = Unmanaged.CMD_BindOutputParameter(_cmdHandle, param.ParameterIndex, param.AseDbType, param.Precision, param.Scale, param.Direction, isNull);
					CheckResult(res);
				}
			}
		}

		/// <summary>
		/// Applies only to Decimal and Numeric parameters. It converts numeric, string and char
		/// values to decimal so BindParameters takes its decimal branch; for example 'A' becomes
		/// 65. A string goes through decimal.Parse and throws on bad text. bool, decimal, DateTime,
		/// byte[] and char[] return untouched. null and unlisted types fall through and are written
		/// back as they were.
		/// </summary>
		private void PreBindParameters(Sybase.Data.AseClient.AseParameter p)
		{

			if (p.AseDbType != Sybase.Data.AseClient.AseDbType.Decimal && p.AseDbType != Sybase.Data.AseClient.AseDbType.Numeric)
				return;

			object val = p.parameterValue;

			if (p.parameterValue is short)
				val = new decimal((int)((short)p.parameterValue));
			else if (p.parameterValue is int)
				val = new decimal((int)p.parameterValue);
			else if (p.parameterValue is double)
				val = new decimal((double)p.parameterValue);
			else if (p.parameterValue is string)
				val = decimal.Parse((string)p.parameterValue);
			else if (p.parameterValue is long)
				val = new decimal((long)p.parameterValue);
			else if (p.parameterValue is ushort)
				val = new decimal((int)((ushort)p.parameterValue));
			else if (p.parameterValue is uint)
				val = new decimal((uint)p.parameterValue);
			else if (p.parameterValue is ulong)
				val = new decimal((ulong)p.parameterValue);
			else if (p.parameterValue is bool)
				return;
			else if (p.parameterValue is float)
				val = new decimal((float)p.parameterValue);
			else if (p.parameterValue is byte)
				val = new decimal((int)((byte)p.parameterValue));
			else if (p.parameterValue is decimal)
				return;
			else if (p.parameterValue is DateTime)
				return;
			else if (p.parameterValue is char)
				val = new decimal((int)((char)p.parameterValue));
			else if (p.parameterValue is byte[])
				return;
			else if (p.parameterValue is char[])
				return;

			p.parameterValue = val;
		}
		
		/// <summary>
		/// Binds an MTNumeric using the precision and scale held in the numeric value rather than
		/// the parameter's. isNull maps to the native flag 1 or 0.
		/// </summary>
		private void DoBindNumeric(Sybase.Data.AseClient.AseParameter p, AseParameterMode mode, Sybase.Data.AseClient.MTNumeric val, bool isNull)
		{
			int res;
			int i = 0;
			
			if (isNull)
				i = 1;

			if (_cmdHandle == IntPtr.Zero)
				CreateCommand();

			if (mode == AseParameterMode.Name)
				res = Unmanaged.BindParameter(_cmdHandle, p.ParameterName, p.AseDbType, val.precision, val.scale, val, p.Direction, i);
			else
				res = Unmanaged.BindParameter(_cmdHandle, p.ParameterIndex, p.AseDbType, val.precision, val.scale, val, p.Direction, i);
			CheckResult(res);
		}
		#endregion
		/// <summary>
		/// Does nothing beyond tracing. Statements are set again on every Execute.
		/// </summary>
		internal void Prepare()
		{
			if (_connection != null && _connection._tracer != null)
			{
				OnTraceEnterEvent("Prepare", null);
				OnTraceExitEvent("Prepare", null);
			}
		}

		internal IntPtr CommandHandle
		{
			get{ return _cmdHandle;}
		}

		/// <summary>
		/// Only one reader is tracked. A new registration replaces the previous one without closing
		/// it.
		/// </summary>
		internal void RegisterReader(Sybase.Data.AseClient.AseDataReader reader)
		{
			_dataReader = reader;
		}

		/// <summary>
		/// Clears the slot only when the given reader is the tracked one, so a late-closing older
		/// reader cannot unregister a newer one.
		/// </summary>
		internal void UnregisterReader(Sybase.Data.AseClient.AseDataReader reader)
		{
			if (_dataReader == reader)
				_dataReader = null;
		}

		/// <summary>
		/// With no reader registered, constructs one on the outer command and drops the reference.
		/// It then returns _dataReader as it stands after that construction.
		/// </summary>
		internal Sybase.Data.AseClient.AseDataReader DataReader
		{
			get
			{
				if (_dataReader == null)
					new Sybase.Data.AseClient.AseDataReader(ThisCommand, CommandBehavior.Default);
				return _dataReader;
			}
		}

		/// <summary>
		/// Forwards to the connection's trace hook with this instance as the source. Without a
		/// connection nothing is reported.
		/// </summary>
		private void OnTraceEnterEvent(string method, params object[] parameters)
		{
			if (_connection != null)
			{
				_connection.OnTraceEnterEvent(this, method, parameters);
			}
		}

		private void OnTraceExitEvent(string method, object returnValue)
		{
			if (_connection != null)
			{
				_connection.OnTraceExitEvent(this, method, returnValue);
			}
		}

        /// <summary>
        /// Byte array length above which BindParameters sends the value as Image.
        /// </summary>
        private int MaxBinaryLength
        {
            get { return 2048; }
        }

        /// <summary>
        /// Builds a new outer command and copies the settings through its public properties, so its
        /// setters run: the text is parsed again and Connection is attached with a fresh counter
        /// copy. CommandType is copied after CommandText, so the source's type wins over what the
        /// parse set. Each parameter is cloned; the handle and reader are not copied. Reading
        /// Parameters here creates an empty collection on this command if none existed.
        /// </summary>
        internal object Clone()
        {
            Sybase.Data.AseClient.AseCommand c = new Sybase.Data.AseClient.AseCommand();
            c.CommandText = CommandText;
            c.CommandTimeout = CommandTimeout;
            c.CommandType = CommandType;
            c.Connection = Connection;
            c.Transaction = Transaction;
            c.UpdatedRowSource = UpdatedRowSource;
            Sybase.Data.AseClient.AseParameter cp;
            foreach (Sybase.Data.AseClient.AseParameter p in Parameters)
            {
                cp = (Sybase.Data.AseClient.AseParameter)p.Clone();
                c.Parameters.Add(cp);
            }

            return c;

        }

	}
}
