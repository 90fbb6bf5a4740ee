/*
 * Keeps idle AseConnectionImpl objects in a list and counts the connections the pool has opened,
 * reading minimum size, maximum size, pooling and priming settings from the connection properties.
 * GetConnection hands out an idle connection after checking its state and distributed transaction,
 * or opens a new one while the count is below the maximum. ReturnConnection resets a connection
 * and parks it while fewer than MinimumSize are idle; otherwise it disposes it. LostConnection and
 * Clear remove connections, and the idle list and count are guarded by lock(this).
 */
using System;
using System.Data;
using System.Threading;
using System.Collections;
using System.EnterpriseServices;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Represents a pool of database connections.
	/// </summary>
	public class AseConnectionPool
	{
		private ConnectionProperties _connectionString;

		/// <summary>
		/// Database and isolation level are captured from the first connection opened with a
		/// non-null AseConnection, and Cleanup restores them on each returned connection.
		/// </summary>
		private string _database;
		private IsolationLevel _isolationLevel = IsolationLevel.Unspecified;
		/// <summary>
		/// Counts connections opened by this pool. GetConnection increments it and LostConnection
		/// decrements it.
		/// </summary>
		private int _count;
		/// <summary>
		/// Also caps how many idle connections ReturnConnection keeps.
		/// </summary>
		private int _min = 20;
		private int _max = 100;
		private bool _pooling = true;
		private ArrayList _pool = new ArrayList();
		internal DateTime CloseTime = DateTime.MinValue;

		internal AseConnectionPool(ConnectionProperties connectionProperties)
		{
			_connectionString = connectionProperties;

			// Int32.Parse throws on a non-numeric value, so a bad size setting fails the
			// constructor.
			string temp = _connectionString.GetValue(ConnectionProperties._minPoolSizeParametersNames);
			string temp2 = _connectionString.GetValue(ConnectionProperties._maxPoolSizeParametersNames);

			if (temp != null)
				_min = Int32.Parse(temp);
			if (temp2 != null)
				_max = Int32.Parse(temp2);

			temp = _connectionString.GetValue(ConnectionProperties._poolingParametersNames);
			if (temp != null)
			{
				// Any value other than "true" or "false" leaves pooling on.
				temp = temp.ToLower();
				if (temp == "false")
					_pooling = false;
				if (temp == "true")
					_pooling = true;
			}

			bool doPriming = false;
			string tempPrime = _connectionString.GetValue(ConnectionProperties._primeConnectionPools);
			if (tempPrime != null)
			{
				tempPrime = tempPrime.ToLower();
				if (tempPrime == "true" || tempPrime == "1")
					doPriming = true;
			}

			if (this._pooling)
			{
				if (doPriming)
				{
					// Priming runs on its own thread, so the constructor does not wait for the
					// connections to open.
					Thread th = new Thread(new ParameterizedThreadStart(PrimeConnections));
					th.Start(this);
				}
			}
		}

		// Prime connections
		private static void PrimeConnections(object poolObj)
		{
			AseConnectionPool pool = (AseConnectionPool)poolObj;

			string connectionString = pool._connectionString.FullString;

			int min = pool._min;

			AseConnection[] connections = new AseConnection[min];
			try
			{
				// Stops once Size reaches min. For example, min 20 with Size already 20 opens
				// nothing.
				for (int count = 0; count < min && pool.Size < min; count++)
				{
					connections[count] = new AseConnection(connectionString);
					connections[count].Open();
				}
			}
			catch (Exception)
			{
			}
			// The first exception ends opening. Each non-null slot is then closed, and the first
			// null slot ends the loop.
			for (int count = 0; count < min; count++)
			{
				if (connections[count] == null)
					return;

				connections[count].Close();
			}
		}

		internal int MinimumSize
		{
			get { return _min; }
		}

		internal int MaximumSize
		{
			get { return _max; }
		}

		/// <summary>
		/// Connection pool size.
		/// </summary>
		public int Size
		{
			get { return _count; }
		}

		/// <summary>
		/// Number of available connections.
		/// </summary>
		public int Available
		{
			get { return _pool.Count; }
		}

		internal AseConnectionImpl GetConnection(AseConnection conn)
		{
			AseConnectionImpl impl = null;
			bool gotNewImpl = false;

			if (this._pooling)
			{
				// Available is read without the lock, so the count is checked again inside it.
				while (!gotNewImpl && this.Available > 0)
				{
					lock (this)
					{
						if (this._pool.Count > 0)
						{
							impl = (AseConnectionImpl)this._pool[0];
							this._pool.RemoveAt(0);
						}
					}

					if (impl != null)
					{
						// Stops the idle timer before the connection is checked or reused.
						impl.ConnTimerEnabled = false;
						if (impl._badConnection)
						{
							impl.Dispose();
						}
						else if (impl._enlist)
						{
							// A connection still in a distributed transaction is reused only if
							// the current context is in the transaction with the same id.
							// Otherwise it is disposed and the loop tries the next one.
							if (Unmanaged.IsInDistributedTxn(impl.ConnectionHandle) == 1)
							{
								if (!(ContextUtil.IsInTransaction && impl.GetTransactionId() == ContextUtil.TransactionId))
								{
									impl.Dispose();
								}
								else
								{
									impl.RealConnection = conn;
									gotNewImpl = true;
								}
							}
							else
							{
								Unmanaged.ClearTdsCommands(impl.ConnectionHandle);
								impl.RealConnection = conn;
								impl.ResetTransactionId();
								gotNewImpl = true;
							}
						}
						else
						{
							// Pending TDS commands are cleared only when the caller's connection
							// asks for it.
							if (conn.OldConnection._cleanPooledConnections)
							{
								Unmanaged.ClearTdsCommands(impl.ConnectionHandle);
							}
							impl.RealConnection = conn;
							impl.ResetTransactionId();
							gotNewImpl = true;
						}
					}
				}
			}

			// A new connection is opened when pooling is off, or when no pooled one was usable and
			// Size is below MaximumSize.
			// A connection disposed in the loop above is not handed out.
			if (!gotNewImpl)
				impl = null;
			bool openNew;
			lock (this)
			{
				// The check and the increment share one lock, so concurrent callers cannot push
				// _count past MaximumSize. For example, with max 100, _count 100 and no usable
				// idle connection, nothing opens and the pool-full error is thrown.
				openNew = !this._pooling || (!gotNewImpl && this._count < this.MaximumSize);
				if (openNew)
					_count++;
			}
			if (openNew)
			{
				impl = new AseConnectionImpl(_connectionString);
				try
				{
					impl.RealConnection = conn;
					if (conn != null)
					{
						conn.OldConnection._impl = impl;
					}
					impl.Open();

					if (_database == null && conn != null)
					{
						_database = conn.Database;
						int isolationLevel;
						int result = Unmanaged.GetTransactionIsolation(impl.ConnectionHandle, out isolationLevel);
						conn.OldConnection.CheckResult(result, true);
						// The isolation value from the server is translated through the map.
						_isolationLevel = AseTransaction.IsolationLevelMap[isolationLevel];
					}
				}
				catch (Exception e)
				{
					impl.Dispose();
					impl = null;
					throw e;
				}
			}

			if (impl == null)
				throw new AseException(DriverMsgNumber.ERR_CONNECTION_POOL_FULL, (AseConnection)null);

			// Both reused and new connections are enlisted before being returned.
			if (impl._enlist)
			{
				impl.EnlistDistributedTransaction();
			}

			return impl;
		}

		internal void ReturnConnection(AseConnectionImpl impl)
		{
			if (impl.Disposed)
				return;

			if (this._pooling)
			{
				// Connections that ReturnToPool rejects are disposed.
				if (impl.ReturnToPool())
				{
					impl.Cleanup(this._database, this._isolationLevel);

					// With min 20 and 20 idle connections, the returned one is disposed instead of
					// parked.
					if (this.Available < this.MinimumSize)
					{
						// Passing null unenlists the connection before it sits idle.
						impl.EnlistDistributedTransaction(null);
						lock (this)
						{
							this._pool.Add(impl);
						}
						impl.ConnTimerEnabled = true;
						return;
					}
				}
			}

			impl.Dispose();
		}

		internal bool LostConnection(AseConnectionImpl impl)
		{
			bool removed = false;

			lock (this)
			{
				if (this._pool.Contains(impl))
				{
					this._pool.Remove(impl);
					impl.ConnTimerEnabled = false;
					removed = true;
				}
			}

			lock (this)
			{
				// _lossRecorded makes each connection lower the count at most once, and the count
				// is clamped at zero.
				if (!impl._lossRecorded)
				{
					this._count--;
					if (this._count < 0)
					{
						this._count = 0;
					}
					impl._lossRecorded = true;
				}
			}

			return removed;
		}

		internal void Clear()
		{
			AseConnectionImpl impl = null;
			int count, index;

			lock (this)
			{
				// The loop always takes index 0 and runs the original count times.
				for (count = _pool.Count, index = 0; index < count; index++)
				{
					impl = (AseConnectionImpl)_pool[0];
					// Dispose method removes the connection impl
					// from this._pool.
					impl.Dispose();
				}
				// Empties any entries the loop left behind.
				_pool.Clear();
				CloseTime = DateTime.Now;
			}
		}
	}
}
