using System; 
using System.Data.Common; 
using System.Collections;

namespace Sybase.Data.AseClient1
{ 
	// This class is an implementation of the IEnumerator interface.
	// It exposes the enumerator, which supports a simple iteration over a collection of DataReaders. 
	internal sealed class AseDataReaderEnumerator: IEnumerator 
	{
		// The AseDataReader that we are connected to.
		private Sybase.Data.AseClient.AseDataReader _reader;

		// Initializes this instance with the AseDataReader.
		public AseDataReaderEnumerator ( Sybase.Data.AseClient.AseDataReader reader)
		{
			_reader = reader;
		}  // AseDataReaderEnumerator()

		// Resets the enumerator to the initial position.
		public void Reset()
		{ 
			// Rows are read forward only, so iteration cannot restart.
			throw new NotSupportedException("AseDataReader.Reset"); 
		}  // Reset() 

		// Gets the current element in the collection.
		public Object  Current 
		{
			get
			{
				// Every element is the same reader object, positioned on the current row, so a
				// caller that keeps it sees later rows.
				return _reader;
			}
		}

		// Advances the enumerator to the next element of the collection.
		public bool MoveNext() 
		{
			// Each step consumes the next row from the reader, so the row stays available only
			// until the following MoveNext; once Read returns false the loop ends.
			return _reader.Read();
		}
	}	
}
