/*
 * Holds the settings shared by the bulk and non-bulk copy paths. The constructor copies the column
 * mappings, transaction, timeout, options, connection and bulk-load mode from the AseBulkCopy. It
 * takes the column count and the schema, catalog and table names from the AseBulkCopy's schema
 * table. The subclasses read these fields when they send rows.
 */
using System;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// The Business Object to execute AseBulkCopy operatopr 
    /// </summary>
    internal class AseBulkCopyBusiness : IDisposable
    {
        protected int _batchSize;
        protected AseBulk _AseBulk;
        protected AseBulkManager _AseBulkManager;
        protected AseBulkCopyColumnMappingCollection _collumnsMap;
        protected AseTransaction _transaction;
        protected AseBulkCopyOptions _options;
        protected AseBulkCopy _bulkCopy;
        protected AseConnection _conn;
        protected int _colCount;
        protected int _colCountreader;
        protected int _bulkLoad = 1;//bulkLoad =0 value mean non-bulk, other bulk
        protected int _timeout = 30;
        protected String _schemaName = "";
        protected String _catalogName = "";
        protected String _tableName = "";

        /// <summary>
        /// With a null bulkCopy, all fields except _batchSize and _bulkCopy keep their defaults.
        /// _colCount is the number of schema rows, and the names come from the first row only, so
        /// an empty schema leaves them empty; a value that is not a string in those columns yields
        /// null through the as cast.
        /// </summary>
        internal AseBulkCopyBusiness(AseBulkCopy bulkCopy, int batchSize)
        {
            _batchSize = batchSize;
            _bulkCopy = bulkCopy;
            if (_bulkCopy != null)
            {
                _bulkLoad = _bulkCopy._bulkLoad;
                _collumnsMap = _bulkCopy._columnsMap;
                _transaction = _bulkCopy._transaction;
                _timeout = _bulkCopy._timeout;
                _options = _bulkCopy._options;
                _conn = _bulkCopy._conn;
                if (_bulkCopy._schema != null)
                {
                    _colCount = _bulkCopy._schema.Rows.Count;
                    if (_colCount > 0)
                    {
                        _schemaName = _bulkCopy._schema.Rows[0]["TABLE_SCHEMA"] as string;
                        _catalogName = _bulkCopy._schema.Rows[0]["TABLE_CATALOG"] as string;
                        _tableName = _bulkCopy._schema.Rows[0]["TABLE_NAME"] as string;
                    }
                }
            }
        }

        ~AseBulkCopyBusiness()
        {
        }

        #region IDisposable Members
        public void Dispose()
        {
        }
        #endregion

    }//end Class
}//end namespace
