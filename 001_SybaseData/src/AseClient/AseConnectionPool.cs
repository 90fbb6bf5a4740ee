/*
 * Keeps idle connection implementations for one set of connection properties and hands them out
 * again. GetConnection first takes idle entries, throwing away lost links and connections held by
 * a different distributed transaction; only then does it open a new connection, and only while
 * Size is below the maximum. ReturnConnection cleans a released connection and keeps it idle only
 * while fewer than the minimum are idle, disposing it otherwise. _count tracks connections created
 * minus those recorded lost, and changes to the idle list are locked on the pool instance.
 */
using System;
using System.Threading;
using System.Collections;
using System.Data;
using System.EnterpriseServices;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Used to simulate ADO.Net 2.0 AseConnectionPool class
	/// </summary>
	/// <version>2.2</version>
	public class AseConnectionPool
	{
		#region Fields
		private ConnectionProperties _connectionString;
		private string _database;
		private int _count;
		// lets hope the guy isn't using more than one isolation level
		private IsolationLevel _isolationLevel = IsolationLevel.Unspecified;

		/// <summary>
		/// These defaults apply when the properties give no pool sizes. The minimum also limits how
		/// many idle connections are kept and how many are opened when priming.
		/// </summary>
		private int _min = 20;
		private int _max = 100;
		private bool _pooling = true;

		// when the last connection was closed
		internal DateTime CloseTime = DateTime.MinValue;
		ArrayList _pool = new ArrayList();

		#endregion //Fields

		#region Constructors and Destructors

		internal AseConnectionPool(ConnectionProperties connectionProperties)
		{
			this._connectionString = connectionProperties;
			string minNumOfConnections = _connectionString.GetValue(ConnectionProperties._minPoolSizeParametersNames);
			string maxNumOfConnections = _connectionString.GetValue(ConnectionProperties._maxPoolSizeParametersNames);
			if (minNumOfConnections != null)
			{
				// int.Parse throws on a non-numeric value, so a malformed size setting makes
				// construction fail.
				_min = int.Parse(minNumOfConnections);
			}
			if (maxNumOfConnections != null)
			{
				_max = int.Parse(maxNumOfConnections);
			}
			
			string pooling = _connectionString.GetValue(ConnectionProperties._poolingParametersNames);
			if(pooling != null)
			{
				pooling = pooling.ToLower();
				if(pooling == "false") { _pooling = false; }
				if(pooling == "true") { _pooling = true; }
			}
			
			
			bool primeConnectionPools = false;
			string prime = _connectionString.GetValue(ConnectionProperties._primeConnectionPools);
		
			if (prime != null)
			{
				prime = prime.ToLower();
				if (prime == "true" || prime == "1")
				{
					primeConnectionPools = true;
				}
			}

			if (_pooling)
			{
				if (primeConnectionPools)
				{
					// Priming runs on its own thread, so the constructor returns without waiting
					// for the connections to open.
					System.Threading.Thread pThread = new System.Threading.Thread(new ParameterizedThreadStart(PrimeConnections));
					pThread.Start(this);	
				}
			}
		}

		private static void PrimeConnections(Object poolObj)
		{
			AseConnectionPool pool = (AseConnectionPool) poolObj;
			string cs = pool._connectionString.FullString;
			int num = pool._min;
			AseConnection[] conns = new AseConnection[num];
			// Opens at most _min connections and stops early once the pool's Size reaches that
			// number, which leaves the rest of the array null. The second loop closes what was
			// opened and stops at the first null slot.
			for (int i = 0; i < num && pool.Size < num; i++)
			{
				try
				{
					conns[i] = new AseConnection(cs);
					conns[i].Open();
				}
				catch (Exception)
				{
					break;
				}
			}

			for (int i = 0; i < num; i++)
			{
				if (conns[i] == null) 
				{
					return;
				}
				conns[i].Close();
			}
		}

		#endregion Constructors and Destructors

		#region Properties

		internal int MinimumSize
		{
			get { return _min ; }
		}

		internal int MaximumSize
		{
			get { return _max ; }
		}

		public int Size
		{
			get { return _count; }
		}

		public int Available
		{
			get { return _pool.Count ; }
		}

		#endregion Properties

		#region Methods

		internal AseConnectionImpl GetConnection(AseConnection conn)  
		{	
			AseConnectionImpl impl = null;
			bool goodCnAlloc = false;
			if (this._pooling)
			{
				// Available is read outside the lock, so the count is checked again under the lock
				// before the first idle entry is taken.
				while (!goodCnAlloc && Available > 0)
				{
					lock (this) 
					{
						if (this._pool.Count > 0)
						{
							impl = (AseConnectionImpl)this._pool[0];
							this._pool.RemoveAt(0);
						}
					}

					// done waiting to get a connection.
					if (impl != null)
					{
						impl.ConnTimerEnabled = false;

						// have we lost the connection.
						if (impl._badConnection)
						{
							impl.Dispose();
							impl = null;
						}
						else
						{
							// An enlisted connection is reused when it is no longer in a
							// distributed transaction, or when its transaction id matches the
							// current COM+ context transaction. A connection in another
							// transaction is disposed, and the loop tries the next idle one.
							if (impl._enlist)
							{
								if (Unmanaged.IsInDistributedTxn(impl.ConnectionHandle) == 1)
								{
									if (ContextUtil.IsInTransaction
										&& impl.GetTransactionId() == ContextUtil.TransactionId)
									{
										impl.RealConnection = conn;
										goodCnAlloc = true;
									}
									else
									{
										impl.Dispose();
										impl = null;
									}
								}
								else
								{
									// We have an enlisted connection that is not enlisted.
									// So do the following before reusing the connection.
									Unmanaged.ClearTdsCommands(impl.ConnectionHandle);
									impl.RealConnection = conn;
									impl.ResetTransactionId();
									goodCnAlloc = true;
								}
							}
							else
							{
								// clear out results from last use if desired
								if (conn.OldConnection._cleanPooledConnections)
								{
									Unmanaged.ClearTdsCommands(impl.ConnectionHandle);
								}
								impl.RealConnection = conn;
								impl.ResetTransactionId();
								goodCnAlloc = true;
							}
						}
					}
				}
			}

			// A new connection is opened when pooling is off, or when no idle one was usable and
			// Size is below MaximumSize. With a maximum of 100 and Size at 100, none is opened,
			// impl stays null and the pool-full error is thrown.
			bool openNew = false;
			lock (this)
			{
				if (!this._pooling || (!goodCnAlloc && Size < MaximumSize))
				{
					impl = new AseConnectionImpl(this._connectionString);
					this._count++;
					openNew = true;
				}
			}
			if (openNew)
			{
				try 
				{
					impl.RealConnection = conn;
					//we don't need to do this, but may as well
					if(conn != null)
					{
						conn.OldConnection._impl = impl;
					}

					impl.Open();
					// The first opened connection that has a caller records the database and the
					// isolation level. ReturnConnection passes these to Cleanup for every returned
					// connection.
					if (this._database == null && conn != null)
					{
						this._database = conn.Database;
					
						int isolationLevel;
						int r = Unmanaged.GetTransactionIsolation (
							impl.ConnectionHandle,
							out isolationLevel);

						conn.OldConnection.CheckResult (r, true);

						_isolationLevel = AseTransaction.IsolationLevelMap[isolationLevel];
					}
				}
				catch (Exception ex) 
				{
					impl.Dispose();
					impl = null;
					throw ex;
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
			
			if (_pooling && impl.ReturnToPool())	// what if connection is used in the read mode?
			{
				impl.Cleanup(this._database, this._isolationLevel);
				// With the default minimum of 20, a connection returned while 20 are already idle
				// is disposed. A connection that is kept is detached from its transaction first
				// and then has its timer enabled.
				if (Available < MinimumSize)
				{
					impl.EnlistDistributedTransaction(null);	// detach the transaction
					lock (this) 
					{
						this._pool.Add(impl);
						impl.ConnTimerEnabled = true;
					}
				}
				else
				{
					// we destroy connections if the number of quicky available
					// connections goes above the minimum size
					impl.Dispose();
				}
			}
			else
			{
				impl.Dispose();
			}
		}

		// returns true if this connection was available, else it returns false
		internal bool LostConnection(AseConnectionImpl impl) 
		{
			bool found = false;
			lock (this) 
			{
				if (_pool.Contains(impl))
				{
					_pool.Remove(impl);
					impl.ConnTimerEnabled = false;
					found = true;
				}
			}
			// _lossRecorded keeps _count from being lowered twice for the same connection. The
			// floor at zero keeps Size from going negative.
			if (!impl._lossRecorded) 
			{
				_count--;
				if (_count < 0)
				{
					_count = 0;
				}
				impl._lossRecorded = true;
			}
			return found;
		}

		internal void Clear() 
		{
			AseConnectionImpl impl = null;
			lock (this) 
			{
				int cnt = this._pool.Count;
				for (int i = 0; i < cnt; i++) 
				{
					impl = (AseConnectionImpl) this._pool[0];
					impl.Dispose();
				}
				this._pool.Clear();
				// CloseTime records when the idle list was last emptied.
				this.CloseTime = DateTime.Now;
			}
		}

		#endregion Methods
	}
}
