/*
 * Keeps one AseConnectionPool per full connection string in a static Hashtable and sends
 * connection checkout, return, loss checks and clearing to the matching pool. The
 * ConnectionProperties overload of GetConnectionPool finds or creates a pool, using a
 * double-checked lookup under the table's SyncRoot lock. The string overload only looks up and
 * never creates. Return and loss checks find the pool from the impl's stored connection string.
 * When no pool is found, a returned impl is disposed and a loss check reports it lost. While
 * _disposing is true, every lookup yields null.
 */
using System;
using System.Collections;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// This class manages database connection pools based on the
    /// database connection properties.
    /// </summary>
    public class AseConnectionPoolManager
    {
        private static bool _disposing = false;
        private static Hashtable _pools = new Hashtable();

        internal static AseConnectionImpl GetConnection(ConnectionProperties connectionProperties, AseConnection conn)
        {
            AseConnectionPool pool = GetConnectionPool(connectionProperties);
            return pool.GetConnection(conn);
        }

        /// <summary>
        /// The lookup succeeds only if the impl's _connectionString equals the FullString key under
        /// which its pool was added; a null impl yields null.
        /// </summary>
        private static AseConnectionPool GetConnectionPool(AseConnectionImpl impl)
        {
            if (impl != null)
                return GetConnectionPool(impl._connectionString);
            else
                return null;
        }

        internal static void ClearPool(ConnectionProperties connectionProperties)
        {
            AseConnectionPool pool = GetConnectionPool(connectionProperties);
            pool.Clear();
        }

        /// <summary>
        /// Holds the table lock for the whole loop so no pool can be added while the values are
        /// being enumerated.
        /// </summary>
        internal static void ClearPools()
        {
            lock (_pools.SyncRoot)
            {
                foreach (AseConnectionPool pool in _pools.Values)
                {
                    pool.Clear();
                }
            }
        }

        /// <summary>
        /// Returns the number of open connections in all the DB connection pools.
        /// </summary>
        public static int NumberOfOpenConnections
        {
            get
            {
                lock (_pools.SyncRoot)
                {
                    int size = 0;
                    foreach (AseConnectionPool pool in _pools.Values)
                    {
                        // Size minus Available counts connections currently handed out; for
                        // example, a pool of 5 with 2 available adds 3.
                        size = size + pool.Size - pool.Available;
                    }
                    return size;
                }
            }
        }

        internal static bool PoolContains(ConnectionProperties connectionProperties)
        {
            // Returns true, not false, for a null argument or while disposing.
            if (_disposing || connectionProperties == null)
                return true;
            lock (_pools.SyncRoot)
            {
                if (_pools.Contains(connectionProperties.FullString))
                    return true;
                else
                    return false;
            }
        }

        internal static AseConnectionPool GetConnectionPool(ConnectionProperties connectionProperties)
        {
            AseConnectionPool pool = null;
            if (!_disposing && connectionProperties != null)
            {
                string connectionString = connectionProperties.FullString;
                pool = GetConnectionPool(connectionString);
                if (pool == null)
                {
                    lock (_pools.SyncRoot)
                    {
                        // Re-checks inside the lock so that two threads which both missed the
                        // first lookup do not both add a pool, since Hashtable.Add throws on a
                        // duplicate key.
                        pool = GetConnectionPool(connectionString);
                        if (pool == null)
                        {
                            pool = new AseConnectionPool(connectionProperties);

                            _pools.Add(connectionString, pool);
                        }
                    }
                }
            }
            return pool;
        }

        /// <summary>
        /// Gets the connection pool using a database connection string.
        /// When disposing or the pool does not exist, null is returned.
        /// </summary>
        public static AseConnectionPool GetConnectionPool(string connectionString)
        {
            AseConnectionPool pool = null;
            // Reads without the lock, relying on Hashtable allowing concurrent readers alongside a
            // single writer.
            if (!_disposing && connectionString != null && _pools.Contains(connectionString))
                pool = (AseConnectionPool)_pools[connectionString];
            return pool;
        }

        internal static void ReturnConnection(AseConnectionImpl impl)
        {
            AseConnectionPool pool = GetConnectionPool(impl);
            if (pool != null)
            {
                pool.ReturnConnection(impl);
            }
            else
            {
                // With no pool to take it back, the connection is closed rather than kept.
                if (impl != null)
                    impl.Dispose();
            }
        }

        internal static bool LostConnection(AseConnectionImpl impl)
        {
            AseConnectionPool pool = GetConnectionPool(impl);
            return pool == null ? true : pool.LostConnection(impl);
        }
    }
}
