namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Buffer for the value of one column, sized from its format.
	/// </summary>
	internal class StreamBuffer
	{
		internal byte[] buffer;

		internal static StreamBuffer CreateBuffer(ColumnInfo col)
		{
			StreamBuffer sb = new StreamBuffer();
			sb.buffer = new byte[col._length > 0 ? col._length : 0];
			return sb;
		}
	}
}
