/*
 * Maps between ASE server versions, manifest token strings and the StoreVersion enum, so that the
 * provider services and the provider manifest agree on which of the three supported versions (16,
 * 15 or 12) is in use. GetStoreVersion(connection) reads the version prefix from a connection.
 * GetStoreVersion(token) parses an exact token, and GetVersionHint turns the enum back into a
 * token. Any value outside the three raises an AseException instead of falling back to a default.
 */
using System;
using System.Data.Common;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient
{
    static class StoreVersionUtils
    {
        /// <summary>
        /// Determine the storage version information of the connection.
        /// </summary>
        /// <param name="connection">ASE connection.</param>
        /// <returns>Storage version of the connection.</returns>
        internal static StoreVersion GetStoreVersion(AseConnection connection)
        {
            // Prefixes are compared ordinally and checked newest first, so a ServerVersion such as
            // "15.7 ..." matches the "15." token and yields Ase15. The provider services caller
            // opens the connection before calling this.
            if (connection.ServerVersion.StartsWith(SybaseProviderManifest.TokenAse16, StringComparison.Ordinal))
            {
                return StoreVersion.Ase16;
            }
            if (connection.ServerVersion.StartsWith(SybaseProviderManifest.TokenAse15, StringComparison.Ordinal))
            {
                return StoreVersion.Ase15;
            }
			if (connection.ServerVersion.StartsWith(SybaseProviderManifest.TokenAse12, StringComparison.Ordinal))
            {
                return StoreVersion.Ase12;
            }
            // A server whose version starts with none of the three tokens, for example "11.", is
            // rejected rather than mapped to the nearest version.
            throw new AseException(DriverMsgNumber.ERR_NOSUPPORT, connection);
        }

        /// <summary>
        /// Unlike the connection overload, this overload needs an exact match with a token
        /// constant: "15." is accepted but "15.7" is not. A null or unknown token throws
        /// ERR_STORRAGEMANIFESTVER.
        /// </summary>
        internal static StoreVersion GetStoreVersion(string providerManifestToken)
        {
            if (providerManifestToken != null)
            {
                switch (providerManifestToken)
                {
                    case SybaseProviderManifest.TokenAse16:
                        return StoreVersion.Ase16;
                    case SybaseProviderManifest.TokenAse15:
                        return StoreVersion.Ase15;
					case SybaseProviderManifest.TokenAse12:
                        return StoreVersion.Ase12;
                }
            }
            throw new AseException(DriverMsgNumber.ERR_STORRAGEMANIFESTVER);
        }

        /// <summary>
        /// Inverse of the token overload: Ase12, Ase15 and Ase16 map to their token constants, and
        /// any other enum value throws ERR_NOSUPPORT.
        /// </summary>
        internal static string GetVersionHint(StoreVersion version)
        {
            StoreVersion sybaseStoreVersion = version;
            if (sybaseStoreVersion == StoreVersion.Ase12)
            {
                return SybaseProviderManifest.TokenAse12;
            }
            if (sybaseStoreVersion == StoreVersion.Ase15)
            {
                return SybaseProviderManifest.TokenAse15;
            }
            if (sybaseStoreVersion != StoreVersion.Ase16)
            {
                throw new AseException(DriverMsgNumber.ERR_NOSUPPORT);
            }
            return SybaseProviderManifest.TokenAse16;
        }
    }
}
