/*
 * Supplies the ADO.NET provider factory for the Ase client: generic DbProviderFactory code obtains
 * connections, commands, parameters, adapters, builders and permissions through these overrides,
 * each call returning a new Ase-specific object. The shared Instance is the entry point, and the
 * IServiceProvider implementation hands out provider services.
 */
using System;
using System.Data.Common;
using System.Security;
using System.Security.Permissions;

using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient
{
    public sealed class AseClientFactory : DbProviderFactory, IServiceProvider
    {
        /// <summary>
        /// Shared factory object; DbProviderFactories looks up a provider's factory through a
        /// public static field named Instance.
        /// </summary>
        public static AseClientFactory Instance = new AseClientFactory();
        
        /// <summary>
        /// Tells generic callers that this factory reports no data source enumeration support.
        /// </summary>
        public override Boolean CanCreateDataSourceEnumerator
        {
            get { return false; }
        }

        /// <summary>
        /// Only a request for DbProviderServices is answered, with the shared
        /// SybaseProviderServices object; any other type yields null, meaning the service is
        /// unsupported.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(System.Data.Common.DbProviderServices))
                return Sybase.Data.AseClient.SybaseProviderServices.Instance;
            
            return null;
        }

        public override DbCommand CreateCommand()
        {
            return new AseCommand();
        }

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new AseCommandBuilder();
        }

        public override DbConnection CreateConnection()
        {
            return new AseConnection();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new AseConnectionStringBuilder();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new AseDataAdapter();
        }

        public override DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            return new AseDataSourceEnumerator();
        }

        public override DbParameter CreateParameter()
        {
            return new AseParameter();
        }

        public override CodeAccessPermission CreatePermission(PermissionState state)
        {
            return new AseClientPermission(state);
        }
    }
}
