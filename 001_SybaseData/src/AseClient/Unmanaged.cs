/*
 * Declares the managed entry points into the native driver library, plus three small helpers that
 * wrap them. Every extern method is a P/Invoke into sybdrvado20.dll, and most of them return an
 * int result that the helpers at the end of the class can classify. Native objects are held as
 * opaque IntPtr handles. A create, open or begin call hands one back through an out parameter. The
 * caller then passes it into the connection, command, result-set, directory, bulk and parameter
 * calls, and releases it with the matching destroy or close call. Every import uses
 * CharSet.Unicode, so strings go over as UTF-16, and text coming back is written into
 * StringBuilder buffers that the caller sizes.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.EnterpriseServices;
using System.Text;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// A static-only holder for the imports. Because it is internal, only this assembly can call
	/// the native layer through it.
	/// </summary>
	internal class Unmanaged
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, since every member is
		/// static.
		/// </summary>
		private Unmanaged()
		{
		}
	
		/// <summary>
		/// Every DllImport below names this constant, so the library name is kept in one place. The
		/// runtime loads the library on the first call to any import, so a missing library shows up
		/// as a DllNotFoundException at that call rather than when the class is loaded.
		/// </summary>
		internal const  string UnmanagedDLL = "sybdrvado20.dll";

	    /// <summary>
	    /// Allocates a native connection and returns its handle through ppConnection. That handle
	    /// is the first argument to the open, status, transaction, command, error and statistics
	    /// calls below, and DestroyConnection takes it back.
	    /// </summary>
	    [DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CreateConnection(out IntPtr ppConnection);

		/// <summary>
		/// Takes the handle from CreateConnection. The runtime does not track native handles, so
		/// the IntPtr has to be dropped by the caller after this call.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int DestroyConnection(IntPtr pConnection);

		/// <summary>
		/// Connection properties go over as two parallel arrays of wide strings, with name i paired
		/// with value i. SizeParamIndex = 3 points both arrays at the zero-based fourth argument,
		/// size, so size should equal the length of both arrays; for example, two properties give
		/// size 2.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int OpenConnection (IntPtr pConnection,[MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex = 3)]string [] connPropNames, 
			[MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex = 3)]string []connPropValues, int size);
		
		/// <summary>
		/// Acts on the same connection handle as OpenConnection; the handle itself stays allocated
		/// until DestroyConnection.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CloseConnection(IntPtr pConnection);

		/// <summary>
		/// The status comes back as the return value itself, not through an out parameter.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetConnectionStatus(IntPtr pConnection);
        
		/// <summary>
		/// EntryPoint binds the native IsTdsError export under a managed name ending in _Unmanaged,
		/// which leaves the name IsTdsError free for the bool wrapper near the end of the class.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="IsTdsError", CharSet=CharSet.Unicode)]
		internal static extern int IsTdsError_Unmanaged(int res);
		
		/// <summary>
		/// Renamed the same way as IsTdsError_Unmanaged; the wrapper IsTdsInfo treats a result of 0
		/// as false.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="IsTdsInfo", CharSet=CharSet.Unicode)]
		internal static extern int IsTdsInfo_Unmanaged(int res);
		
		/// <summary>
		/// Renamed the same way; the wrapper IsTdsFailover treats a result of 0 as false.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="IsTdsFailover", CharSet=CharSet.Unicode)]
		internal static extern int IsTdsFailover_Unmanaged(int res);		

		/// <summary>
		/// Creates a directory-service manager from a connection handle. The manager handle feeds
		/// the LDAP calls and GetDSError below, and DestroyDSMgr releases it.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CreateDSManager(IntPtr pConnection, out IntPtr ppDsmgr);

		/// <summary>
		/// Returns an iterator handle over the LDAP servers; GetLDAPServer reads from that
		/// iterator.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetLDAPServers(IntPtr pDsmgr, out IntPtr ppIterator);

		/// <summary>
		/// pServer receives a wide-character name of at most maxServerLen characters, so the
		/// StringBuilder should have at least that capacity before the call.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetLDAPServer(IntPtr pIterator, System.Text.StringBuilder pServer, int maxServerLen);

		/// <summary>
		/// Takes a server name and returns an iterator handle that LoadLDAPProperty reads from.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int LoadLDAPProperties(IntPtr pDsmgr, string srvName, out IntPtr ppIterator);

		/// <summary>
		/// Each call fills a name buffer and a value buffer. maxStrLen is the only bound given for
		/// both, so both StringBuilders need at least that capacity.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int LoadLDAPProperty(IntPtr pIterator, System.Text.StringBuilder dsPropName, System.Text.StringBuilder dsPropValue, int maxStrLen);

		/// <summary>
		/// Uses the same parallel-array convention as OpenConnection. Here size sits at zero-based
		/// position 4, after the two handles and the two arrays, and urlStr is sent as a separate
		/// wide string.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int OpenLDAP(IntPtr pConnection, IntPtr pDsmgr, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex = 4)]string [] propNames, 
			[MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPWStr, SizeParamIndex = 4)]string []propsValues, int size, [MarshalAs(UnmanagedType.LPWStr)] string urlStr);
	
		/// <summary>
		/// No status is returned; the error comes back only as a raw pointer in ppError.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern void GetDSError(IntPtr pDsmgr, out IntPtr ppError);


		/// <summary>
		/// Takes the manager handle from CreateDSManager.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int DestroyDSMgr(IntPtr pDsmgr);
		/// <summary>
		/// Reports the server count through an out Int32, which can bound a loop over the iterator
		/// from GetLDAPServers.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetNumOfLDAPServers(IntPtr pDsmgr, out Int32 size);

		/// <summary>
		/// Counts the properties for one server name, the same name that LoadLDAPProperties takes.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetNumOfLDAPProperties(IntPtr pDsmgr, string srvName, out int size);

		/// <summary>
		/// Unlike most imports, the int returned here is the count itself; the idx argument of
		/// GetTdsErrorFromConnection picks one of these entries.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetTdsErrorsCountFromConnection(IntPtr pConnection);
		
		/// <summary>
		/// Returns one error entry as a handle in ppTdsIWE, which GetIweInformation can unpack.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern  int GetTdsErrorFromConnection(IntPtr pConnection, out IntPtr ppTdsIWE, int idx);
		
		/// <summary>
		/// The command-level counterpart of GetTdsErrorsCountFromConnection; the count is again the
		/// return value.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern  int GetTdsErrorsCountFromCommand(IntPtr pCommand);		

		/// <summary>
		/// The command-level counterpart of GetTdsErrorFromConnection; idx picks one of the entries
		/// counted by GetTdsErrorsCountFromCommand.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern  int GetTdsErrorFromCommand(IntPtr pCommand, out IntPtr ppTdsIWE, int idx);
		
		/// <summary>
		/// Unpacks one entry in a single call. The is... flags come back as ints, not bools, so
		/// callers compare them with 0. Each of the four StringBuilders is paired with the Int32
		/// capacity that follows it, and that capacity should not exceed the builder's real
		/// capacity.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="GetIWEInformation", CharSet=CharSet.Unicode)]
		internal static extern void GetIweInformation(IntPtr pTdsIwe, out int messageNumber, out int state,out int severity,out int lineNum, out int status, out int tranState,out int isFromServer, out int isFromClient, out int isError, out int isWarning, out int isInformation
			, StringBuilder sqlState,Int32 sqlStateCapacity,StringBuilder messageString,Int32 messageStringCapacity, StringBuilder serverName,Int32 serverNameCapacity, StringBuilder procName,Int32 procNameCapacity);

		/// <summary>
		/// Builds an entry handle from a driver message number and a language string. DestroyIwe
		/// takes handles of this kind.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="GetIWEFromMsgNumber", CharSet=CharSet.Unicode)]
		internal static extern int GetIweFromMsgNumber(out IntPtr ppIweHandle, DriverMsgNumber msgNum, [MarshalAs(UnmanagedType.LPWStr)] string language);
		
		/// <summary>
		/// Releases an entry handle, such as one returned by GetIweFromMsgNumber.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="DestroyIWE", CharSet=CharSet.Unicode)]
		internal static extern int DestroyIwe(IntPtr pIweHandle);		
	
		/// <summary>
		/// The transaction calls all take the connection handle; no separate transaction handle
		/// appears in this API.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="BeginTransactionFromConnection", CharSet=CharSet.Unicode)]
		internal static extern int BeginTransaction(IntPtr pConnectionHandle);

		/// <summary>
		/// level is passed as a raw Int32, so the caller's numbering has to match what the native
		/// side expects.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="SetConnectionTransactionIsolation", CharSet=CharSet.Unicode)]
		internal static extern int SetTransactionIsolation(IntPtr pConnectionHandle, Int32 level);		

		/// <summary>
		/// Reads the level back through an out Int32, using the same numbering as
		/// SetTransactionIsolation.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="GetConnectionTransactionIsolation", CharSet=CharSet.Unicode)]
		internal static extern int GetTransactionIsolation(IntPtr pConnectionHandle, out Int32 level);		

		/// <summary>
		/// Like BeginTransaction, this acts only on the connection handle.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CommitTransaction(IntPtr pConnectionHandle);		

		/// <summary>
		/// Like CommitTransaction, this takes only the connection handle.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RollbackTransaction(IntPtr pConnectionHandle);		

		/// <summary>
		/// Takes a command handle from CreateCommand. The statement, RPC and binding calls on the
		/// same handle set up what this call runs.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int ExecuteCommand(IntPtr pCommandHandle);

		/// <summary>
		/// Both CreateCommand overloads bind the same export, CreateAseCommand. This one passes the
		/// connection, a timeout in seconds and the out command handle.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CreateAseCommand", CharSet=CharSet.Unicode)]
		internal static extern int CreateCommand(IntPtr pConnectionHandle,Int32 timeoutSec, out IntPtr pCommandHandle);

		/// <summary>
		/// This overload adds a bool commandEncryption before the out handle. By default the
		/// marshaler sends a bool as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CreateAseCommand", CharSet=CharSet.Unicode)]
		internal static extern int CreateCommand(IntPtr pConnectionHandle,Int32 timeoutSec, bool commandEncryption, out IntPtr pCommandHandle);

		/// <summary>
		/// Needs both the connection handle and the command handle.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CloseAseCommand", CharSet=CharSet.Unicode)]
		internal static extern int CloseCommand(IntPtr pConnectionHandle, IntPtr pCommandHandle);

		/// <summary>
		/// The database name is sent as a wide string.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="AseChangeDatabase", CharSet=CharSet.Unicode)]
		internal static extern int ChangeDatabase(IntPtr pConnectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string database);

		/// <summary>
		/// databaseCapacity bounds the characters written into database, so it should not exceed
		/// the builder's capacity.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="AseGetDatabase", CharSet=CharSet.Unicode)]
		internal static extern int GetDatabase(IntPtr ConnectionHandle, System.Text.StringBuilder database, Int32 databaseCapacity);
	
		/// <summary>
		/// Acts on the connection handle rather than on any single command.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int ClearTdsCommands(IntPtr pConnectionHandle);	

		/// <summary>
		/// Closes a result-set handle returned by CMD_GetResultSet or one of its variants.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_Close(IntPtr pResultSet);
		
		/// <summary>
		/// isNeedFinished is an int flag, not a bool.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_DelUResultSet(IntPtr pResultSet,int isNeedFinished);
		
		/// <summary>
		/// byte[] is blittable, so the marshaler pins the managed array and native writes land
		/// directly in it. isNextPdu and isFirstPdu are int flags. currPos and occupied report
		/// positions within that same buffer.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_LoadPDU(IntPtr pResultSet, int isNextPdu, int isFirstPdu, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]byte[] buffer, out int currPos, out int occupied);

		/// <summary>
		/// Takes the caller's position in curPos and returns the next one in newCurPos, together
		/// with the hasNext and isSamePdu int flags.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_InitHasNext(IntPtr pResultSet, out int hasNext, int curPos, out int newCurPos, out int isSamePdu);

		/// <summary>
		/// Takes the current position, the byte at that position and the number of rows fetched so
		/// far. It reports through its out parameters whether more remains, whether the data is in
		/// the same PDU, and the new position.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_EndHasNext(IntPtr pResultSet, out int isHasNext, int currentPos, byte currentByte, int numOfRowsFetched, out int isSamePdu, out int newCurPos);

		/// <summary>
		/// Sends a position held on the managed side back to the native result set, so both sides
		/// refer to the same place in the buffer.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_SetCurrentBufferPos(IntPtr pResultSet, int currentPos);
		
		/// <summary>
		/// The code page comes back through an out int.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_GetCodePage(IntPtr pResultSet, out int codePage);

		/// <summary>
		/// Opens a stream reader over one value. cType, tdsType, userType, blobType and dataLength
		/// describe that value, and the buffer, currPos and occupied follow the same convention as
		/// RS_LoadPDU. unitLength is a 64-bit ulong, and RS_CloseStreamReader releases the reader
		/// handle.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_CreateStreamReader(IntPtr pResultSet, out IntPtr ppStrRdr, 
			int cType, byte tdsType, int userType, int blobType, int dataLength, 
			[MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]byte[] buffer, 
			out int currPos, out int occupied, out ulong unitLength);

		/// <summary>
		/// Takes the reader handle from RS_CreateStreamReader.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_CloseStreamReader(IntPtr pStrRdr);

		/// <summary>
		/// Copies up to length characters, starting at dataIndex in the value, into buffer from
		/// bufferIndex onward. filledLength reports how many were written. The index and length
		/// arguments are uint, so they have no negative values.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_GetBlobChars(IntPtr pStrRdr, uint dataIndex, char[] buffer, 
			uint bufferIndex, uint length, out uint filledLength);

		/// <summary>
		/// The byte counterpart of RS_GetBlobChars, with the same index and length rules. Because
		/// byte[] is blittable, the bytes land directly in the caller's array.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RS_GetBlobBytes(IntPtr pStrRdr, uint dataIndex, byte[] buffer, 
			uint bufferIndex, uint length, out uint filledLength);


		// Command API
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_SetStatement(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string stmt, out Int32 count, Int32 pcount);

		/// <summary>
		/// The procedure text and numParams are given together when the RPC is set on the command
		/// handle.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern  int CMD_SetDBRPC(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string stmt, Int32 numParams);

		/// <summary>
		/// Sets the encryption flag on an existing command handle; the bool is marshaled as a
		/// 4-byte BOOL.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_SetCommandEncryption(IntPtr hCommand, bool isEncrypted);

		/// <summary>
		/// The code page comes back through an out int.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_GetCodePage(IntPtr hCommand, out int unilibCodePage);

		/// <summary>
		/// 'capacity' bounds the characters written into newCommandText.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int ModifyCommandTextForSchemaOnly([MarshalAs(UnmanagedType.LPWStr)] string commandText, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder newCommandText, int capacity);

		// Bulk output API: the managed side builds the bulk PDUs and hands them over in pieces.
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_Begin(out IntPtr ppTdsOutput, IntPtr hCommand);

		/// <summary>
		/// Writes the first length bytes of bytes to the output handle from CMD_Begin, so length
		/// must not exceed bytes.Length.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_WriteBytes(IntPtr pTdsOutput, byte[] bytes, int length);

		/// <summary>
		/// Takes the output handle from CMD_Begin.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_Flush(IntPtr pTdsOutput);

		/// <summary>
		/// Takes the output handle and a bool for whether the transfer succeeded.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_Done(IntPtr pTdsOutput, bool isSucceeded);

		/// <summary>
		/// Takes the same output handle and success flag as CMD_Done.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_SendLastBulkPDU(IntPtr pTdsOutput, bool isSucceeded);

		/// <summary>
		/// Takes the command handle, not the bulk output handle.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_SetHasStreamEnd(IntPtr hCommand, bool hasStreamEnd);

		/// <summary>
		/// The answer comes back as an out int, which leaves the return value for the call's
		/// result.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int IsCompatibleCharsetForBulkInsert(IntPtr pConnection, out int isValid);

		/// <summary>
		/// Like the Tds imports, this is bound under a managed name ending in _Unmanaged; it sends
		/// a bool flag for the connection.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="SetIsPassword", CharSet=CharSet.Unicode)]
		internal static extern int SetIsPassword_Unmanaged(IntPtr pConnection, bool isPassword);

		/// <summary>
		/// Returns the first result-set handle, plus an int flag telling whether another result
		/// follows.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_GetResultSet(IntPtr pCommand, out IntPtr ppResultSet, out int hasNextResult);

		/// <summary>
		/// Returns the same handle and flag as CMD_GetResultSet. It also returns bufferSize,
		/// curPos, occupied and a single-byte rmtType through out parameters.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_PerformGetResultSet(IntPtr pCommand, out IntPtr ppResultSet, out int hasNextResult, 
			out int bufferSize, out int curPos, out int occupied, out Byte rmtType);

		/// <summary>
		/// Moves to the next result set on the command, returning its handle and the hasNext flag.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_GetNextResultSet(IntPtr pCommand, out IntPtr ppResultSet, out int hasNext);

		/// <summary>
		/// The counterpart of CMD_GetNextResultSet that also returns curPos, the IsSamePdu flag and
		/// rmtType.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_PerformGetNextResultSet(IntPtr pCommand, out IntPtr ppResultSet, 
			out int hasNext, out int curPos, out int IsSamePdu, out Byte rmtType);



		// bind to the parameter specified by name
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterInt16", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale,Int16 value, 
			ParameterDirection direction, Int32 isNull);
	
		/// <summary>
		/// C# picks a by-name BindParameter overload from the static type of value, and each
		/// overload maps to its own export. For example, an int argument binds through
		/// CMD_BindParameterInt32, while a long binds through CMD_BindParameterInt64. isNull
		/// travels as an Int32 beside the value, so a value has to be supplied even for a null.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterInt32", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale,int value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// Binds a double by name through CMD_BindParameterDouble, which C# chooses when value is
		/// statically a double.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterDouble", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,double value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// The string overload adds size after direction, and value is sent as a UTF-16 string.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterString", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,string value,
			ParameterDirection direction, Int32 size, Int32 isNull);

		/// <summary>
		/// Sends value with len, which gives how many of its bytes to use, and size as a separate
		/// argument.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterBinaryDirect", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterBinary(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,byte [] value, int len,
			System.Data.ParameterDirection direction, Int32 size, Int32 isNull);
	
		/// <summary>
		/// A long value resolves to this overload, which binds through CMD_BindParameterInt64.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterInt64", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,long  value,
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// The boolean goes as an Int32 through a separately named method, so overload resolution
		/// cannot mix it up with the Int32 BindParameter.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterBoolean", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterBoolean(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale,Int32  value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// A float value resolves here, not to the double overload.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterSingle", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,float  value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// A byte value resolves to CMD_BindParameterByte.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterByte", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,byte value, 
			ParameterDirection direction, Int32 isNull);
	
		/// <summary>
		/// The numeric value travels with precision and scale.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterNumeric", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,MTNumeric value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// The TimeStamp overload has no precision or scale arguments.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterTimeStamp", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, MTTimeStamp value, 
			ParameterDirection direction, Int32 isNull);
	
		/// <summary>
		/// Declares a binary parameter by type, precision, scale and direction without any value.
		/// CMD_PutBytes takes data for a parameter by index.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterBinary", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterBinary(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale, 
			System.Data.ParameterDirection direction);
	
		/// <summary>
		/// Declares a character parameter without a value. CMD_PutChars and CMD_PutUniChars take
		/// character data by parameter index.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterChars", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterChars(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale,   
			System.Data.ParameterDirection direction);

		/// <summary>
		/// The unsigned overloads use their own exports, so a UInt16 does not bind through the
		/// Int16 export.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterUInt16", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,UInt16 value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// Binds a UInt32 through CMD_BindParameterUInt32.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterUInt32", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,UInt32 value, 
			ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// Binds a UInt64 through CMD_BindParameterUInt64.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterUInt64", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, [MarshalAs(UnmanagedType.LPWStr)] string paramName, AseDbType sqlType, Int32 precision, Int32 scale ,UInt64 value, 
			ParameterDirection direction, Int32 isNull);

		// bind to the parameter specified by posistion
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterInt16ByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale,Int16 value, ParameterDirection direction, 
			Int32 isNull);

		/// <summary>
		/// The by-index overloads mirror the by-name ones argument for argument, with an Int32
		/// paramIndex in place of the name.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterInt32ByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale,int value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// Binds a double by position through CMD_BindParameterDoubleByIndex.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterDoubleByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, double value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// As with the by-name string overload, size comes after direction.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterStringByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, string value,
			ParameterDirection direction, Int32 size, Int32 isNull);

		/// <summary>
		/// Uses the same value, len and size convention as the by-name binary overload.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterBinaryDirectByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterBinary(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale ,byte [] value, 
			int len,System.Data.ParameterDirection direction, Int32 size, Int32 isNull );
	
		/// <summary>
		/// A long value resolves to CMD_BindParameterInt64ByIndex.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterInt64ByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, long value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// The boolean is again sent as an Int32, through a separately named method.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterBooleanByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterBoolean(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale,Int32 value,ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// A float resolves here, not to the double overload.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterSingleByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, float  value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// Binds a byte through CMD_BindParameterByteByIndex.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterByteByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, byte value, ParameterDirection direction,
			Int32 isNull);
	
		/// <summary>
		/// The numeric value travels with precision and scale.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterNumericByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, MTNumeric value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// Like its by-name twin, this has no precision or scale.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterTimeStampByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, MTTimeStamp value, ParameterDirection direction,
			Int32 isNull);
	
		/// <summary>
		/// The unsigned by-index overloads have their own exports.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterUInt16ByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, UInt16 value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// Binds a UInt32 through CMD_BindParameterUInt32ByIndex.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterUInt32ByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, UInt32 value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// Binds a UInt64 through CMD_BindParameterUInt64ByIndex.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterUInt64ByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameter(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, UInt64 value, ParameterDirection direction,
			Int32 isNull);

		/// <summary>
		/// Binds an output parameter by name, with type, precision, scale, direction and isNull but
		/// no value.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_BindOutputParameter( 
			IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, 
			AseDbType aseDbType, Int32 precision, Int32 scale, 
			System.Data.ParameterDirection direction, Int32 isNull);

		/// <summary>
		/// Shares its managed name with the by-name version; C# tells them apart by a string or an
		/// int as the second argument.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindOutputParameterByIndex", CharSet=CharSet.Unicode)]
		internal static extern int CMD_BindOutputParameter ( IntPtr hCommand, int paramIndex, 						 
			AseDbType aseDbType, Int32 precision, Int32 scale, 
			System.Data.ParameterDirection direction, Int32 isNull); 

		/// <summary>
		/// The by-index binary declaration, without a value.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterBinaryByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterBinary(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale, 
			System.Data.ParameterDirection direction);
		
		/// <summary>
		/// The by-index character declaration, without a value.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_BindParameterCharsByIndex", CharSet=CharSet.Unicode)]
		internal static extern int BindParameterChars(IntPtr pCommandHandle, Int32 paramIndex, AseDbType sqlType, Int32 precision, Int32 scale,   
			System.Data.ParameterDirection direction);

		/// <summary>
		/// [In] copies the bytes into native code only, so nothing written to value on the native
		/// side comes back into the array.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_BindBinaryOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, 
			AseDbType aseDbType, [In, MarshalAs(UnmanagedType.LPArray,ArraySubType=UnmanagedType.U1)] byte[] value, 
			int precision, int scale, System.Data.ParameterDirection direction, int size, Int32 isNull);
		
		/// <summary>
		/// The by-index form of CMD_BindBinaryOutputParameter, with the same [In] rule for value.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_BindBinaryOutputParameterByIndex( 
			IntPtr hCommand, int paramIndex,AseDbType aseDbType, [In, MarshalAs(UnmanagedType.LPArray,ArraySubType=UnmanagedType.U1)] byte[] value, 
			int precision, int scale, System.Data.ParameterDirection direction, int size, Int32 isNull);

		/// <summary>
		/// Reports through paramIndex the parameter the native side is asking data for, which is
		/// the index the CMD_Put calls take.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_GetNeedDataParamIndex(IntPtr hCommand, out Int32 paramIndex);



		/// <summary>
		/// Sends the first length bytes of bytes for that parameter, so length must not exceed the
		/// array's size.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_PutBytes(IntPtr hCommand, Int32 paramIndex, byte[] bytes, int length);
				
		/// <summary>
		/// With CharSet.Unicode each char is sent as 2 bytes; length counts chars, not bytes.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_PutChars(IntPtr hCommand, Int32 paramIndex, char[] chars, int length);

		/// <summary>
		/// Has the same signature as CMD_PutChars but binds a different export.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_PutUniChars(IntPtr hCommand, Int32 paramIndex, char[] chars, int length);		

		/// <summary>
		/// timeoutSec is in seconds, like the timeout given to CreateCommand.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_SetTimeout(IntPtr hCommand, Int32 timeoutSec);
		
		/// <summary>
		/// The count comes back through an out int; the return value stays free for the call's
		/// result.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetUpdateCount", CharSet=CharSet.Unicode)]
		internal static extern int GetUpdateCount (IntPtr pCommandHandle, out int count);


		/// <summary>
		/// Each GetOutputParameter overload takes both a name and an index, and C# picks the export
		/// from the out type. isNull comes back as an Int32 beside the value.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamInt", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out Int32 value, out Int32 isNull);
		
		/// <summary>
		/// Reads a double through CMD_GetParamDouble.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamDouble", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out double value, out Int32 isNull);
		
		/// <summary>
		/// Reads a float through CMD_GetParamFloat.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamFloat", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out float value, out Int32 isNull);
		
		/// <summary>
		/// Reads an Int16 through CMD_GetParamInt16.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamInt16", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out Int16 value, out Int32 isNull);
		
		/// <summary>
		/// Reads an Int64 through CMD_GetParamInt64.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamInt64", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out Int64 value, out Int32 isNull);
		
		/// <summary>
		/// capacity bounds the characters written into value, so it should not exceed the builder's
		/// capacity.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamString", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, int paramIndex, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder value, int capacity, out int isNull);		
		
		/// <summary>
		/// Reads a single byte through CMD_GetParamByte.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamByte", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out byte value, out Int32 isNull);

		/// <summary>
		/// Reports through rtnLength a length for the parameter named by paramName and paramIndex.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int CMD_GetReturnLength(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out int rtnLength);

		/// <summary>
		/// [Out] copies the native writes back into value. There is no length argument, so the
		/// array's own size is all that bounds them.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamBytes", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, [Out, MarshalAs(UnmanagedType.LPArray,ArraySubType=UnmanagedType.U1)] byte[] value, out Int32 isNull);

		/// <summary>
		/// Reads a numeric value through CMD_GetParamNumeric.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamNumeric", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out MTNumeric value, out Int32 isNull);

		/// <summary>
		/// Reads a timestamp through CMD_GetParamTimeStamp.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamTimeStamp", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out MTTimeStamp value, out Int32 isNull);
		
		/// <summary>
		/// Reads a UInt32 through CMD_GetParamUInt.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamUInt", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out UInt32 value, out Int32 isNull);

		/// <summary>
		/// Reads a UInt16 through CMD_GetParamUInt16.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamUInt16", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out UInt16 value, out Int32 isNull);

		/// <summary>
		/// Reads a UInt64 through CMD_GetParamUInt64.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_GetParamUInt64", CharSet=CharSet.Unicode)]
		internal static extern int GetOutputParameter(IntPtr hCommand, [MarshalAs(UnmanagedType.LPWStr)] string paramName, Int32 paramIndex, out UInt64 value, out Int32 isNull);


		/// <summary>
		/// Takes only the command handle.
		/// </summary>
		[DllImport(UnmanagedDLL, EntryPoint="CMD_Cancel", CharSet=CharSet.Unicode)]
		internal static extern int CancelCommand(IntPtr hCommand);

		/// <summary>
		/// Needs no handle. capacity bounds the characters written into value.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int AseGetDriverVersion(System.Text.StringBuilder value, int capacity);

		/// <summary>
		/// transaction is an ITransaction and is marshaled as a COM interface pointer.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int OleEnlistTransaction(IntPtr ConnectionHandle, ITransaction transaction);
		
		/// <summary>
		/// dllName is sent as a wide string together with the COM transaction.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int OleToXAEnlistTransaction(IntPtr ConnectionHandle, [MarshalAs(UnmanagedType.LPWStr)] string dllName, ITransaction transaction);

		/// <summary>
		/// The answer is the int return value itself.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int IsInDistributedTxn(IntPtr pConnectionHandle);

		// Statistics methods
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int SetStatisticsStatus(IntPtr ConnectionHandle, int isEnabled);
		
		/// <summary>
		/// There is no length argument, so the native side fills StatisticsBuffer as 64-bit values
		/// up to a size the caller must already have allocated.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int RetrieveStatistics(IntPtr ConnectionHandle, [Out, MarshalAs(UnmanagedType.LPArray,ArraySubType=UnmanagedType.I8)] long[] StatisticsBuffer);
		
		/// <summary>
		/// Takes only the connection handle.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int ResetStatistics(IntPtr ConnectionHandle);

		/// <summary>
		/// capacity bounds the characters written into SVersion.
		/// </summary>
		[DllImport(UnmanagedDLL, CharSet=CharSet.Unicode)]
		internal static extern int GetServerVer(IntPtr ConnectionHandle, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder SVersion, int capacity);


		/// <summary>
		/// Turns the native int into a bool, where 0 gives false and any other value gives true;
		/// for example, both 1 and -1 give true.
		/// </summary>
		internal static bool IsTdsError(int res)
		{
			int b = IsTdsError_Unmanaged(res);
			if(b == 0){
				return false;
			}
			return true;
		}

		/// <summary>
		/// Applies the same rule to IsTdsInfo_Unmanaged: 0 gives false and anything else gives
		/// true.
		/// </summary>
		internal static bool IsTdsInfo(int res)
		{
			int b = IsTdsInfo_Unmanaged(res);
			if(b == 0){
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Applies the same rule to IsTdsFailover_Unmanaged.
		/// </summary>
		internal static bool IsTdsFailover(int res)
		{
			int b = IsTdsFailover_Unmanaged(res);
			if(b == 0){
				return false;
			}
			return true;
		}
	}
}
