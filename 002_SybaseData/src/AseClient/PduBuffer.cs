namespace Sybase.Data.AseClient
{
	/// <summary>
	/// CurrentPos is the shared cursor for writing, reading and skipping, and Occupied marks the
	/// end of valid data for reads.
	/// </summary>
	internal sealed class PduBuffer
	{
		public int BufferSize;
		public int Occupied;
		public int CurrentPos;
		public byte[] buffer;
		
		/// <summary>
		/// Basic constructor which initializes certain arguments
		/// </summary>
		public PduBuffer()
		{
			buffer = null;
			BufferSize = 0;
			Occupied = 0;
			CurrentPos = 0;
		}

		/// <summary>
		/// Calculate available space of buffer to be able to write
		/// </summary>
		/// <param name="pdusize">Size of PDU packet</param>
		/// <returns>Number of free bytes available to write into buffer</returns>
		public int AvailableToWrite(int pdusize)
		{
			// Free space is measured against the pdusize the caller passes, not the allocated
			// array length.
			return(pdusize - CurrentPos);
		}

		/// <summary>
		/// Get the number of available bytes which can safely be read from buffer.
		/// </summary>
		/// <returns>Number of occupied bytes</returns>
		public int AvailableToRead()
		{
			return(Occupied - CurrentPos);
		}

		/// <summary>
		/// Copy data from bulk structure (which contains ASE data) to PDU buffer.
		/// </summary>
		/// <param name="holder">Data</param>
		/// <param name="length">Length of data</param>
		/// <returns>Length of copied data</returns>
		public long WriteBytes(byte[] holder, long length)
		{
			// Copies exactly length bytes with no bounds check. The caller must check
			// AvailableToWrite first, or the index runs past the array and throws.
			for (int i = 0; i < length; i++)
			{
				buffer[CurrentPos] = holder[i];
				CurrentPos++;
			}

			return (length);
		}
		
		/// <summary>
		/// Read data from PDU buffer
		/// </summary>
		/// <param name="holder">Allocated space to hold data read from buffer</param>
		/// <param name="pos">Current pointer to buffer</param>
		/// <param name="length">Data length</param>
		/// <returns>Length of data</returns>
		public int ReadByte(byte[] holder, int pos, int length)
		{
			// Fills holder[pos] through holder[pos + length - 1]. For example pos 4 and length 3
			// write indexes 4, 5 and 6, and a length of zero copies nothing.
			int end_offset = pos + length - 1;
			
			for (int i = pos; i <= end_offset; i++)	
			{
				holder[i] = buffer[CurrentPos];
				CurrentPos++;
			}

			return (length);
		}

		/// <summary>
		/// Skips PDU bytes
		/// </summary>
		/// <param name="length"> Bytes to skip</param>
		/// <returns>Number of skipped bytes</returns>
		public int SkipBytes(int length)
		{
			// Moves the cursor without reading and without a bounds check, so it can pass
			// Occupied.
			CurrentPos += length;

			return (length);
		}

		/// <summary>
		/// Initialize buffer
		/// </summary>
		/// <param name="size">Buffer size</param>
		public void SetBuffer(int size)
		{
			// Replaces the array but leaves CurrentPos and Occupied unchanged, so any reset of the
			// cursor is up to the caller.
			buffer = new byte[size];
		}
	}
}
