using Sybase.Data.AseClient;
using System.Data.Common;
using System;
using System.Security;
using System.Security.Permissions;

namespace Sybase.Data.AseClient
{
    public sealed class AseClientFactory : System.Data.Common.DbProviderFactory, System.IServiceProvider
    {
        /// <summary>
        /// The shared factory instance.
        /// </summary>
        public static AseClientFactory Instance = new AseClientFactory();

        /// <summary>
        /// Creates a factory.
        /// </summary>
        public AseClientFactory()
        {
        }

        /// <summary>
        /// Can create data source enumerator.
        /// </summary>
        public override bool CanCreateDataSourceEnumerator
        {
            get { return false; }
        }

        /// <summary>
        /// Provides a way to get providers' service.
        /// </summary>
        /// <param name="serviceType">Service type that it's querying</param>
        /// <returns>Return the provider's service instance or null if not supported</returns>
        object System.IServiceProvider.GetService(Type serviceType)
        {
            // Entity Framework gets the provider services through this service lookup; any other
            // type returns null.
            if (serviceType == typeof(System.Data.Common.DbProviderServices))
            {
                return SybaseProviderServices.Instance;
            }
           
            return null;
        }

        /// <summary>
        /// Creates an Command object.
        /// </summary>
        /// <returns>An instance of the Command</returns>
        public override DbCommand CreateCommand()
        {
            return new AseCommand();
        }

        /// <summary>
        /// Creates an command builder object.
        /// </summary>
        /// <returns>An instance of the command builder</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new AseCommandBuilder();
        }

        /// <summary>
        /// Creates an connection object.
        /// </summary>
        /// <returns>An instance of the connection</returns>
        public override DbConnection CreateConnection()
        {
            return new AseConnection();
        }

        /// <summary>
        /// Creates an connection string builder object.
        /// </summary>
        /// <returns>An instance of the connection string builder</returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new AseConnectionStringBuilder();
        }

        /// <summary>
        /// Creates an adapter object.
        /// </summary>
        /// <returns>An instance of the adapter</returns>
        public override DbDataAdapter CreateDataAdapter()
        {
            return new AseDataAdapter();
        }

        /// <summary>
        /// Creates an enumerator object.
        /// </summary>
        /// <returns>An instance of the enumerator</returns>
        public override DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            return new AseDataSourceEnumerator();
        }

        /// <summary>
        /// Creates an parameter object.
        /// </summary>
        /// <returns>An instance of the parameter</returns>
        public override DbParameter CreateParameter()
        {
            return new AseParameter();
        }

        /// <summary>
        /// Creates a permission object.
        /// </summary>
        /// <returns>Always null</returns>
        public override CodeAccessPermission CreatePermission(PermissionState state)
        {
            // Always null, so this factory supplies no code access permission.
            return null;
        }
    }
}
