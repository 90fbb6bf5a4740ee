using System.Data.Common;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Provides a Sybase AseClient Connection string
	/// </summary>
	internal class AseConnectionStringBuilder : DbConnectionStringBuilder
	{
		/// <summary>
		/// Adds no keys or behaviour beyond the base builder.
		/// </summary>
		public AseConnectionStringBuilder()
		{
		}
	}
}
