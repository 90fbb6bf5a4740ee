/*
 * Enumerates an AseDataReader's rows forward-only: MoveNext advances with Read, and Current
 * returns the reader itself, so each row must be read before the next MoveNext.
 */
using System;
using System.Collections;

namespace Sybase.Data.AseClient1
{
	internal sealed class AseDataReaderEnumerator : IEnumerator
	{
		#region Fields

		Sybase.Data.AseClient.AseDataReader _reader;

		#endregion

		#region Constructors & Destructors
		public AseDataReaderEnumerator(Sybase.Data.AseClient.AseDataReader reader)
		{
			this._reader = reader;
		}
		#endregion
		
		#region IEnumerator Members		
		public void Reset()
		{
			// Read cannot rewind, so a second pass needs a new reader.
			throw new NotSupportedException("AseDataReader.Reset");
		}
		
		public object Current
		{
			get { return _reader; }
		}
		public bool MoveNext()
		{
			return _reader.Read();
		}
		#endregion
	}
}
