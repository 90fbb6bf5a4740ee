/*
 * Holds the server errors for one failed call and hands them out by index or by enumeration. The
 * factory methods read a native error count through a command, connection or data-services handle
 * and throw if that count is not positive. They then wrap each native error pointer in an
 * AseError. The count is fixed when the collection is built, and the indexer can rebuild a missing
 * entry from the command or connection that produced it.
 */
using System;
using System.Collections;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Summary description for AseErrorCollection.
	/// </summary>
	public sealed class AseErrorCollection : ICollection, IEnumerable
	{
		internal AseCommand command;
		internal AseConnection connection;
		internal ArrayList errorList;
		/// <summary>
		/// The reported count, fixed at construction. Count and the indexer use this value, not
		/// errorList.Count, so the two can differ.
		/// </summary>
		private int	errorCount;
		private object syncObj;

		internal static AseErrorCollection GetErrors(AseConnectionImpl connection)
		{
			int errorCount = Unmanaged.GetTdsErrorsCountFromConnection(connection.ConnectionHandle);

			if (errorCount <= 0)
			{
				throw new AseException ("Internal Error");
			}

			AseErrorCollection errors = new AseErrorCollection(errorCount, connection.RealConnection);
			for (int i = 0; i < errorCount; i++)
			{
				IntPtr pError;
				Unmanaged.GetTdsErrorFromConnection(connection.ConnectionHandle, out pError, i);
				AseError error = new AseError(pError);
				errors.errorList.Add(error);
			}

			return errors;
		}

		/// <summary>
		/// Reads the one pending error of the data-services manager, so the result always has a
		/// single entry. It keeps no command or connection that the indexer could refill from.
		/// </summary>
		internal static AseErrorCollection GetDSErrors(AseConnectionImpl connection)
		{
			int errorCount = 1;
			IntPtr pError = System.IntPtr.Zero;
			Unmanaged.GetDSError(connection.DSManagerHandle, out pError);

			if (pError == System.IntPtr.Zero)
			{
				throw new AseException ("Internal Error");
			}

			AseErrorCollection errors = new AseErrorCollection(errorCount);
			AseError error = new AseError(pError);
			errors.errorList.Add(error);

			return errors;
		}

		internal static AseErrorCollection GetErrors(AseCommand command)
		{
			int errorCount = Unmanaged.GetTdsErrorsCountFromCommand(command.CommandHandle);

			if (errorCount <= 0)
			{
				throw new AseException ("Internal Error");
			}

			AseErrorCollection errors = new AseErrorCollection(errorCount, command);
			for (int i = 0; i < errorCount; i++)
			{
				IntPtr pError;
				Unmanaged.GetTdsErrorFromCommand (command.CommandHandle, out pError, i);
				AseError error = new AseError(pError);
				errors.errorList.Add(error);
			}

			return errors;
		}

		internal AseErrorCollection(int size)
		{
			errorCount = size;
			errorList = new ArrayList();
		}

		internal AseErrorCollection(int size, AseCommand command)
		{
			errorCount = size;
			errorList = new ArrayList();
			this.command = command;
		}

		internal AseErrorCollection(int size, AseConnection connection)
		{
			errorCount = size;
			errorList = new ArrayList();
			this.connection = connection;
		}

		public int Count	// errorCount might changed externally, such as Row Count Problem in DS manager.
		{
			get
			{	
				return errorCount;
			}
		}

		public AseError this[int index]
		{
			get
			{
				// Bounds come from errorCount, not from errorList. For a collection sized 5 that
				// stores 2 entries, index 3 passes this check and goes on to the native refill
				// below.
				if(index < 0 || index >= Count)
				{
					// the actual behavior of .NET SqlCommand object.
					throw new IndexOutOfRangeException(index.ToString());
				}

				object		error = null;
				
				if (index < errorList.Count)
				{
					error = errorList[index];
				}

				if (error == null)
				{
					// error in the List might have been
					// cleared by .net indirectly,
					// because the errorcount in DS Manager
					// might be changed by some function, like
					// API dsmgrGetErrorCount.

					// This is a workaround: if *this* AseCommand's
					// error list is empty, connect to the underlying 
					// error structure and get the Tdserror pointer and
					// construct the AseError object again.

					IntPtr	pError = IntPtr.Zero;

					// The command is tried first, and the connection only when there is no
					// command. If neither is set, pError stays zero and the indexer returns null.
					if (command !=	null)
					{
						Unmanaged.GetTdsErrorFromCommand(command.CommandHandle, out pError, index);
					}
					else if (connection	!= null)
					{
						Unmanaged.GetTdsErrorFromConnection (connection.OldConnection.ConnectionHandle, out pError, index);
					}

					if (pError != System.IntPtr.Zero)
					{
						AseError e = new AseError(pError);
						

						// The rebuilt error is stored in the list, so later reads of the same
						// index take it from errorList instead of the native handle.
						errorList.Insert(index, e);
						error = errorList[index];
					}
				}
				return (AseError)error;
			}
		}
		#region ICollection Members

		public object SyncRoot
		{
			get
			{
				if(syncObj == null)
				{
					syncObj = new object();
				}
				return syncObj;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public void CopyTo(System.Array array, int index)
		{
			foreach(object obj in this)
			{
				array.SetValue(obj, index);
				index++;
			}
		}

		#endregion

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new AseErrorCollectionEnumerator(this);
		}

		#endregion

		internal string Message
		{
			get
			{
				// Takes the text of the first stored error. Each factory method and the
				// driver-message exception constructor add at least one entry before this is read.
				AseError e = (AseError)errorList[0];
				return e.Message;
			}
		}
	}

	/// <summary>
	/// Walks the collection through its indexer, so enumerating can also rebuild missing entries
	/// from the native handle. MoveNext stops once index reaches Count.
	/// </summary>
	internal class AseErrorCollectionEnumerator : IEnumerator
    {
        private AseErrorCollection collection;
        private int index = -1;

        internal AseErrorCollectionEnumerator(AseErrorCollection collection)
        {
            this.collection = collection;
        }

        public Object Current
        {
            get
            {
                if (index < 0 || index >= collection.Count)
                    throw new InvalidOperationException("Enumerator is not positioned at a valid object.");
                return collection[index];
            }
        }

        public void Reset() { index = -1; }

        public bool MoveNext()
        {
            index++;
            return index < collection.Count;
        }
    }
}
