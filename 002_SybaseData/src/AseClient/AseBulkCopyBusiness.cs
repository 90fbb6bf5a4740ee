/*
 * Holds the shared state for a bulk copy. The constructor copies the owning AseBulkCopy's load
 * flag, column mappings, transaction, timeout, options and connection. When a schema table is
 * present, the column count comes from its row count, and the schema, catalog and table names come
 * from its first row. With a null AseBulkCopy every field keeps its default, such as a timeout of
 * 30 and empty names. Dispose and the finalizer do nothing.
 */
using System;
using System.Data.SqlClient;
using System.Data.Common;


namespace Sybase.Data.AseClient
{
	internal class AseBulkCopyBusiness : IDisposable 
	{
		// Fields

		#region internals

		protected int _batchSize;
		protected bool _isBatchError;
		protected AseBulk _AseBulk;
		protected AseBulkManager _AseBulkManager;
		protected AseBulkCopyColumnMappingCollection _collumnsMap;
		protected AseTransaction _transaction;
		protected AseBulkCopyOptions _options;
		protected AseBulkCopy _bulkCopy;
		protected AseConnection _conn;
		protected int _colCount = 0;
		protected int _colCountreader = 0;
		protected int _bulkLoad = 1;
		protected int _timeout = 30;
		protected string _schemaName = "";
        protected string _catalogName = "";
        protected string _tableName = "";

		// Constructor
		internal AseBulkCopyBusiness(AseBulkCopy bulkCopy, int batchSize) 
		{
			_batchSize = batchSize;
			_bulkCopy = bulkCopy;

			if (_bulkCopy != null) 
			{
				this._bulkLoad = this._bulkCopy._bulkLoad;
				this._collumnsMap = this._bulkCopy._columnsMap;
				this._transaction = this._bulkCopy._transaction;
				this._timeout = this._bulkCopy._timeout;
				this._options = this._bulkCopy._options;
				this._conn = this._bulkCopy._conn;
				if (this._bulkCopy._schema != null)
				{
					this._colCount = this._bulkCopy._schema.Rows.Count;
                    // An empty schema leaves the names empty, and the as-string casts give null
                    // for cells that hold no string, such as DBNull.
                    if (this._colCount > 0)
                    {
                        this._schemaName = this._bulkCopy._schema.Rows[0]["TABLE_SCHEMA"] as string;                        
                        this._catalogName = this._bulkCopy._schema.Rows[0]["TABLE_CATALOG"] as string;                        
                        this._tableName = this._bulkCopy._schema.Rows[0]["TABLE_NAME"] as string;                                                
                    }
				}
			}
		}

		//Destructor
		~AseBulkCopyBusiness() 
		{
		}

		#endregion internals

		public void Dispose() {}

		
	}
}
