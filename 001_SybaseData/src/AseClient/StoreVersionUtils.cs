using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Utilities on StoreVersion enum
	/// </summary>
	internal static class StoreVersionUtils
	{
		#region Methods

		/// <summary>
		/// Gets the store schema version the connected server supports
		/// </summary>
		/// <param name="connection">Connected connection instance</param>
		/// <returns>One of the versions defined in StoreVersion enum</returns>
		internal static StoreVersion GetStoreVersion(
			AseConnection connection)
		{
			// Only 15.x and 12.x server version strings are mapped; any other version throws.
			if (connection.ServerVersion.StartsWith("15.", StringComparison.Ordinal))
			{
				return StoreVersion.Ase15;
			}
			if (connection.ServerVersion.StartsWith("12.", StringComparison.Ordinal))
			{
				return StoreVersion.Ase12;
			}

			// other releases are not supported
			throw new AseException(DriverMsgNumber.ERR_NOSUPPORT, connection);
		}

		/// <summary>
		/// Converts from provider manifest token to store version
		/// </summary>
		/// <param name="providerManifestToken">Provider manifest token</param>
		/// <returns>Store version</returns>
		internal static StoreVersion GetStoreVersion(string providerManifestToken)
		{
			// The manifest tokens are the same version prefixes that GetVersionHint returns, so
			// the two methods round-trip.
			switch (providerManifestToken)
			{
				case "15.":
					return StoreVersion.Ase15;

				case "12.":
					return StoreVersion.Ase12;
			}
			throw new AseException(DriverMsgNumber.ERR_STORRAGEMANIFESTVER, (AseConnection)null);
		}

		/// <summary>
		/// Gets the provider manifest token for the specified store version.
		/// </summary>
		/// <param name="version">One of the versions defined in StoreVersion enum</param>
		/// <returns>The database release number</returns>
		internal static string GetVersionHint(
			StoreVersion version)
		{
			switch (version)
			{
				case StoreVersion.Ase12:
					return "12.";
				case StoreVersion.Ase15:
					return "15.";
			}
			throw new AseException(DriverMsgNumber.ERR_NOSUPPORT, (AseConnection)null);
		}
		#endregion
	}
}
