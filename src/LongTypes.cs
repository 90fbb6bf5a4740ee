namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Base of the helpers that read the length header of long (text, image, blob) values.
	/// </summary>
	internal abstract class LongTypes
	{
	}
}
