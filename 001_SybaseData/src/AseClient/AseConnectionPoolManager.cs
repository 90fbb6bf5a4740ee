/*
 * Maps each connection's full string to one AseConnectionPool in a shared static Hashtable,
 * creating pools on demand and routing get, clear, return and lost-connection calls to the
 * matching pool. Callers pass ConnectionProperties, whose FullString is the key. A connection
 * implementation finds its pool again through its own _connectionString, so return and lost calls
 * rely on that string equalling the key used at creation. Single-key lookups read the table
 * without the lock, while creation and the loops over all pools take the SyncRoot lock.
 */
using System;
using System.Collections;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// AseConnectionPoolManager is a static class that does all of the work
	/// neccesary for keeping connections pooled for each specific connection
	/// string.
	/// </summary>
	public class AseConnectionPoolManager
	{
		#region Fields

		/// <summary>
		/// When true, every GetConnectionPool overload returns null, so ReturnConnection disposes
		/// instead of pooling, LostConnection reports true and PoolContains reports true.
		/// </summary>
		private static bool _disposing = false;
		/// <summary>
		/// Keys are connection strings and values are AseConnectionPool objects; SyncRoot guards
		/// every Add and every enumeration.
		/// </summary>
		private static Hashtable _pools = new Hashtable();

		#endregion // Fields

		#region Methods

		internal static AseConnectionImpl GetConnection(
			ConnectionProperties connectionProperties,
			AseConnection conn)
		{
			// Creates the pool on first use for this connection setting.
			AseConnectionPool pool =
				GetConnectionPool(connectionProperties);
			return pool.GetConnection(conn);
		}

		private static AseConnectionPool GetConnectionPool(AseConnectionImpl impl)
		{
			// Finds the pool only if the impl's stored string equals the FullString key the pool
			// was created under; a null impl gives null.
			if (impl!=null)
				return GetConnectionPool(impl._connectionString);
			return null;
		}

		// Clear the connection pool associated with this connection string.

		internal static void ClearPool(ConnectionProperties connectionProperties)
		{
			AseConnectionPool pool =
				GetConnectionPool(connectionProperties);
			// Uses the same lookup-or-create path as GetConnection, so clearing a setting never
			// seen before first creates an empty pool.
			pool.Clear();
		}

		// Clear all connection pools.

		internal static void ClearPools()
		{
			lock (_pools.SyncRoot)
			{
				// Enumerating a Hashtable while another thread adds to it throws, which is why the
				// lock is held here as well as around Add.
				foreach( AseConnectionPool pool in _pools.Values )
				{
					pool.Clear();
				}
			}
		}

		// Returns the number of connections that AseConnectionManager has has
		// created that are currently in use.
		public static int NumberOfOpenConnections
		{
			get
			{
				int counter = 0;
				lock (_pools.SyncRoot)
				{
					foreach( AseConnectionPool pool in _pools.Values )
					{
						// available = size - in use
						counter += (pool.Size - pool.Available);
					}
				}
				return counter;
			}
		} // NumberOfOpenConnections

		#endregion // Methods

		#region Helper Methods

		// Checks to see if the connection pool manager contains a connection pool
		// for the specified connection string.
		//
		// returns true if the specified connection string has an associated
		// connection pool and false if not.

		internal static bool PoolContains(ConnectionProperties connectionProperties)
		{
			// Null properties or shutdown report true, so callers treat them as already pooled.
			if( _disposing || connectionProperties == null )
				return true;

			lock( _pools.SyncRoot )
			{
				if( _pools.Contains(connectionProperties.FullString) )
					return true;
				else
					return false;
			}
		} // PoolContains

		// This method is used to assist potential thread synchronization when
		// dealing with a connection pool.
		//
		// 1. This method retrieves the current connection pool for the specified
		//	connection string. If the connection pool has been disposed, this
		//   function will return null.
		// 2. If no connection pool exists for the specified connection string one
		//    will be created and returned. This aspect of this method is
		//    synchronized so there is only ever one connection pool created per
		//    unique connection string.

		internal static AseConnectionPool GetConnectionPool(
			ConnectionProperties connectionProperties)
		{
			AseConnectionPool pool = null;
			if( !_disposing && connectionProperties != null )
			{
				// This first lookup takes no lock; the lock is taken only when no pool is found.
				pool = GetConnectionPool(connectionProperties.FullString);
				if( pool == null )
				{
					lock( _pools.SyncRoot )
					{
						// Now that we have the lock verify if a pool has been created by
						// a concurrent thread
						pool = GetConnectionPool(connectionProperties.FullString);
						if( pool == null )
						{
							// Create the connection pool.
							pool = new AseConnectionPool(connectionProperties);
							// Add throws on a duplicate key, and the recheck under the lock keeps
							// two threads from both reaching this line for one string.
							_pools.Add(connectionProperties.FullString, pool);
						}
					}
				}
			}
			return pool;
		} // GetConnectionPool

		/// <summary>
		/// This method is used to assist potential thread synchronization when
		/// dealing with a connection pool.
		///
		/// 1. This method retrieves the current connection pool for the specified
		///	connection string. If the connection pool has been disposed, this
		///   function will return null.
		/// </summary>
		/// <param name="connectionString">
		/// A connection string, in standard string format, that specifies a
		/// unique connection pool.
		/// </param>
		/// <returns>
		/// The <see cref="AseConnectionPool"/> object for the specified
		/// connection. If there is a problem with the connection string,
		/// <see langword="null"/> will be returned.
		/// </returns>
		public static AseConnectionPool GetConnectionPool(string connectionString)
		{
			AseConnectionPool pool = null;
			// Contains and the indexer run without the lock.
			if( !_disposing && connectionString != null &&
				_pools.Contains(connectionString) )
			{
				pool = (AseConnectionPool)_pools[connectionString];
			}
			return pool;
		} // GetConnectionPool

		#endregion // Helper Methods

		#region Internal Delegate Methods

		// This method is the static interface for ConnectionInProgress
		// objects when they shutdown to signal their prospective connection
		// pools that they are returning control of their connection
		// implmentation.
		internal static void ReturnConnection(AseConnectionImpl impl)
		{
			AseConnectionPool pool = GetConnectionPool(impl);
			if( pool!=null )
			{
				pool.ReturnConnection(impl);
				return;
			}
			// With no pool to take it back, the connection is closed for good.
			if (impl!=null)
				impl.Dispose();
		} // ReturnConnection

		internal static bool LostConnection(AseConnectionImpl impl)
		{
			AseConnectionPool pool=GetConnectionPool(impl);
			// A missing pool counts as lost; otherwise the pool decides.
			return pool==null || pool.LostConnection(impl);
		}
		#endregion // Internal Delegate Methods
	}
}
