using System;
using System.Collections;
using System.Threading;
using System.Data;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Holds idle sessions for one connection string. Size counts sessions created and not yet
	/// lost, whether in the pool or handed out; Available counts idle ones.
	/// </summary>
	public class AseConnectionPool
	{
		private ConnectionProperties _connectionProperties;
		private string _database;
		private int _count = 0;
		private System.Data.IsolationLevel _isolationLevel = System.Data.IsolationLevel.Unspecified;
		private int _min = 20; // minimum connetion pool size
		private int _max = 100; // maximum connetion pool size
		private bool _pooling = true; // whether to pool connections
		private ArrayList _pool = new ArrayList(); // Available connection pool
		internal DateTime CloseTime = DateTime.MinValue;

		internal AseConnectionPool(ConnectionProperties connectionProperties)
		{
			_connectionProperties = connectionProperties;

			// Minimum Pool Size

			String minPoolSize = _connectionProperties.GetValue(ConnectionProperties._minPoolSizeParametersNames);
			String maxPoolSize = _connectionProperties.GetValue(ConnectionProperties._maxPoolSizeParametersNames);
			// Values that are not numbers throw FormatException here; min and max are not checked
			// against each other.
			if (minPoolSize != null)
				_min = int.Parse(minPoolSize);
			if (maxPoolSize != null)
				_max = int.Parse(maxPoolSize);

			// Pooling

			String pooling = _connectionProperties.GetValue(ConnectionProperties._poolingParametersNames);
			if (pooling != null)
			{
				pooling = pooling.ToLower();
				if (pooling == "false")
					_pooling = false;
				if (pooling == "true")
					_pooling = true;
			}

			bool primeConnectionPools = false;

			String primeConnectionPoolsStr = _connectionProperties.GetValue(ConnectionProperties._primeConnectionPools);
			if (primeConnectionPoolsStr != null)
			{
				primeConnectionPoolsStr = primeConnectionPoolsStr.ToLower();
				if (primeConnectionPoolsStr == "true" || primeConnectionPoolsStr == "1")
					primeConnectionPools = true;
			}

			if (_pooling)
			{
				if (primeConnectionPools)
				{
					Thread thread = new Thread(
					   new ParameterizedThreadStart(PrimeConnections));
					// Passing multiple variables is hard using a ThreadStart, so use an object instead.
					thread.Start(this);
				}
			}
		}

		private static void PrimeConnections(object poolObj)
		{
			AseConnectionPool pool = (AseConnectionPool)poolObj;
			String connString = pool._connectionProperties.FullString;
			int minSize = pool._min;

			AseConnection[] conns = new AseConnection[minSize];

			// Stops early once the pool already holds minSize sessions; the second loop closes the
			// opened ones so they return to the pool.
			try
			{
				for (int i = 0; i < minSize && pool.Size < minSize; i++)
				{
					AseConnection opened = new AseConnection(connString);
					opened.Open();
					conns[i] = opened;
				}
			}
			catch (Exception)
			{
			}

			for (int i = 0; i < minSize; i++)
			{
				if (conns[i] == null)
					return;
				conns[i].Close();
			}
		}

		internal int MinimumSize
		{
			get { return this._min; }
		}

		internal int MaximumSize
		{
			get { return this._max; }
		}

		public int Size
		{
			get { return _count; }
		}

		public int Available
		{
			get { return _pool.Count; }
		}

		internal AseConnectionImpl GetConnection(AseConnection conn)
		{
			AseConnectionImpl impl = null;
			bool found = false;
			if (this._pooling)
			{
				while (!found && this.Available > 0)
				{
					// Available is read without the lock, so another thread may empty the pool
					// first; the count is checked again inside the lock.
					lock (this)
					{
						if (this._pool.Count > 0)
						{
							impl = (AseConnectionImpl)(this._pool[0]);
							this._pool.RemoveAt(0);
						}
					}

					if (impl != null)
					{
						impl.ConnTimerEnabled = false;
						if (impl._badConnection)
						{
							// Not worth reusing the connection, throw away
							impl.Dispose();
						}
						else
						{
							if (impl._enlist)
							{
								//Check to see if we're already in a distributed tranasction and this one is for something else.
								if (Unmanaged.IsInDistributedTxn(impl.ConnectionHandle) == 1)
								{
									//Check to see if this is a part of the same transaction context!
									if (System.EnterpriseServices.ContextUtil.IsInTransaction &&
										(impl.GetTransactionId() == System.EnterpriseServices.ContextUtil.TransactionId))
									{
										impl.RealConnection = conn;
										found = true;
									}
									else
									{
										impl.Dispose();
									}
								}
								else
								{
									//Send a buffer through the connection to clear it out from past uses!
									Unmanaged.ClearTdsCommands(impl.ConnectionHandle);
									impl.RealConnection = conn;
									impl.ResetTransactionId();
									found = true;
								}
							}
							else
							{
								if (conn.OldConnection._cleanPooledConnections)
								{
									Unmanaged.ClearTdsCommands(impl.ConnectionHandle);
								}
								impl.RealConnection = conn;
								impl.ResetTransactionId();
								found = true;
							}
						}
					}
				}
			}

			// A session disposed in the loop above is not handed out.
			if (!found)
				impl = null;

			// New sessions are created only below MaximumSize; when pooling is off, a new one is
			// always created.
			bool create;
			lock (this)
			{
				create = (!this._pooling) || ((!found) && (this._count < this.MaximumSize));
				if (create)
					this._count++;
			}
			if (create)
			{
				impl = new AseConnectionImpl(this._connectionProperties);
				try
				{
					impl.RealConnection = conn;
					if (conn != null)
						conn.OldConnection._impl = impl;
					impl.Open();
					//
					// Must do it now, since the database and isolation
					// information is requested by the meta data some time.
					if (this._database == null && conn != null)
					{
						this._database = conn.Database;

						int newIsoLev;
						int res = Unmanaged.GetTransactionIsolation(impl.ConnectionHandle, out newIsoLev);
						conn.OldConnection.CheckResult(res, true);
						this._isolationLevel = AseTransaction.IsolationLevelMap[newIsoLev];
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
			{
				throw new AseException(DriverMsgNumber.ERR_CONNECTION_POOL_FULL, null);
			}

			if (impl._enlist)
			{
				impl.EnlistDistributedTransaction();
			}

			return impl;
		}

		internal void ReturnConnection(AseConnectionImpl impl)
		{
			if (impl.Disposed)
			{
				return;
			}

			if (this._pooling && impl.ReturnToPool())
			{
				impl.Cleanup(this._database, this._isolationLevel);
				// Only up to MinimumSize idle sessions are kept; extra returned sessions are
				// disposed, so MinimumSize caps the idle list.
				if (this.Available < this.MinimumSize)
				{
					impl.EnlistDistributedTransaction(null);
					lock (this)
					{
						this._pool.Add(impl);
						impl.ConnTimerEnabled = true;
					}
					return;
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
				// Guards against lowering the count twice when both Close and the idle timer report
				// the same session.
				if (!impl._lossRecorded)
				{
					this._count--;
					if (this._count < 0)
						this._count = 0;
					impl._lossRecorded = true;
				}
			}
			return removed;
		}

		internal void Clear()
		{
			AseConnectionImpl impl = null;
			int count;
			int i;

			lock (this)
			{
			//delete all the connections in this connection pool and change from check-out to check-in
			//close all connection and clear up all the order
			count = this._pool.Count;
			for (i = 0; i < count; i++)
			{
				// Entry 0 is read each time because Dispose calls LostConnection, which removes
				// the session from the list under the same lock.
				impl = (AseConnectionImpl)this._pool[0];
				impl.Dispose();
			}

			_pool.Clear();
			this.CloseTime = DateTime.Now;
			}
		}
	}
}
