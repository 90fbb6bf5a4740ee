/*
 * Exposes a DbTransaction that forwards Commit, Rollback, IsolationLevel and its connection to an
 * inner Sybase.Data.AseClient1.AseTransaction built for the given connection, keeping no state of
 * its own.
 */
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient {
	public sealed class AseTransaction : DbTransaction {
		/// <summary>
		/// Every member below reads from or calls into this inner transaction.
		/// </summary>
		internal Sybase.Data.AseClient1.AseTransaction oldTransaction;

		internal AseTransaction (AseConnection conn) {
			oldTransaction = new Sybase.Data.AseClient1.AseTransaction(conn);
		}
		
		internal static IsolationLevel [] IsolationLevelMap {
			get { return Sybase.Data.AseClient1.AseTransaction.IsolationLevelMap; }
		}
    
		public override void Commit () {
			oldTransaction.Commit();
		}
 
		protected override DbConnection DbConnection { 
			get { return this.AseConnection; } 
		} 
 
		public AseConnection AseConnection { 
			get { return oldTransaction.Connection; } 
		} 
		
		public override IsolationLevel IsolationLevel
		{
			get { return oldTransaction.IsolationLevel; }
		}
		
		public override void Rollback ()
		{
			oldTransaction.Rollback();
		}
	}
}
