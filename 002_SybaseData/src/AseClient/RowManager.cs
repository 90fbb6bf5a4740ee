/*
 * Parses a row-format token from a TDS input stream into per-column metadata and tracks which
 * columns are visible. Read must run first: it skips the token's length field and reads the column
 * count. It then lets each ColumnMetaData read its own format, records a display name for every
 * column and counts the columns not flagged hidden. The accessors serve that state, and
 * GetVisibleColInxes lazily maps positions among visible columns to positions among all TDS
 * columns.
 */
using System;

namespace Sybase.Data.AseClient
{
    internal class RowManager
    {
        /// <summary>
        /// Represents the TDS stream type containing column information.
        /// </summary>
        protected TdsTypesDefines _rowfmtType;

        /// <summary>
        /// The input stream buffer to be read from.
        /// </summary>
        protected DataInputStreamBuffer _inputStream;

        /// <summary>
        /// An array of ColumnMetaData objects.
        /// </summary>
        protected ColumnMetaData[] _cols;

        protected short _id;

        /// <summary>
        /// The number of columns contained in the row.
        /// </summary>
        protected int _numOfCols = UninitializedNumericField;

        /// <summary>
        /// Counts columns without the hidden status bit; like _numOfCols it stays -1 until Read
        /// finds at least one column.
        /// </summary>
        protected int _numOfVisibleCols = UninitializedNumericField;

        /// <summary>
        /// Built on the first call to GetVisibleColInxes; entry j is the TDS index of the j-th
        /// visible column.
        /// </summary>
        private int[] _visibleColInxes;

        /// <summary>
        /// Filled alongside _visibleColInxes, so it stays null until GetVisibleColInxes has run.
        /// </summary>
        internal string[] _visibleColNames;

        /// <summary>
        /// Holds one name per TDS column, hidden ones included, set by Read: the label when it is
        /// non-empty, otherwise the column name.
        /// </summary>
        internal string[] _regularColNames;

        protected static int UninitializedNumericField = -1;

        /// <summary>
        /// Copied into each column's info before that column's format is read.
        /// </summary>
        internal bool _useAseDecimal;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RowManager()
        {
            _rowfmtType = TdsTypesDefines.TDS_UNDEFINED;
            _inputStream = null;
        }

        /// <summary>
        /// Initializes a RowManager instace with the given values.
        /// </summary>
        public RowManager(DataInputStreamBuffer inStream, byte rowfmt, bool useAseDecimal)
        {
            _inputStream = inStream;

            _rowfmtType = (TdsTypesDefines)rowfmt;
            _useAseDecimal = useAseDecimal;
        }

        /// <summary>
        /// Reads the row information from a TDS input stream.
        /// </summary>
        public virtual void Read()
        {
            // The leading length field is read only to advance the stream: four bytes for ROWFMT2,
            // two otherwise.
            if (_rowfmtType == TdsTypesDefines.TDS_ROWFMT2)
            {
                _inputStream.ReadInt();
            }
            else
            {
                _inputStream.ReadShort();
            }

            _numOfCols = _inputStream.ReadShort();

            // With a zero or negative count, _cols and _regularColNames stay null, and GetNumCols
            // keeps returning -1.
            if (_numOfCols > 0)
            {
                _cols = new ColumnMetaData[_numOfCols];
                _regularColNames = new string[_numOfCols];
                _numOfVisibleCols = 0;
                for (short i = 0; i < _numOfCols; i++)
                {
                    ColumnMetaData tds_col = new ColumnMetaData();
                    _cols[i] = tds_col;

                    // Set before ReadFmt so the column reads its format with this option already
                    // in place.
                    _cols[i]._columnInfo._useAseDecimal = _useAseDecimal;
                    _cols[i].ReadFmt(_inputStream, _rowfmtType);

                    // m_offset records the column's position among all TDS columns, hidden ones
                    // included.
                    _cols[i].m_offset = i;
                    if (_cols[i]._columnInfo._label != null && _cols[i]._columnInfo._label.Length > 0)
                    {
                        _regularColNames[i] = _cols[i]._columnInfo._label;
                    }
                    else
                    {
                        _regularColNames[i] = _cols[i]._columnInfo._name;
                    }
                    // A column counts as hidden when its status has the TDS_ROW_HIDDEN bit set;
                    // only non-hidden columns raise the visible count.
                    if ((_cols[i].m_status & (int)TdsTypesDefines.TDS_ROW_HIDDEN) != 0)
                    {
                        _cols[i].m_isHidden = true;
                    }
                    else
                    {
                        _cols[i].m_isHidden = false;
                        _numOfVisibleCols++;
                    }
                }
            }
        }

        public short GetId()
        {
            return _id;
        }

        public TdsTypesDefines GetRowType()
        {
            return _rowfmtType;
        }

        public int GetNumOfTdsCols()
        {
            return _numOfCols;
        }

        public int GetNumCols()
        {
            return _numOfVisibleCols;
        }

        public ColumnMetaData GetTdsCol(int index)
        {
            // Indexes run over all TDS columns, hidden ones included. Any index outside 0 to
            // _numOfCols-1 throws, and so does every index before Read, while the count is still
            // -1.
            if (index >= 0 && index < _numOfCols)
            {
                return _cols[index];
            }
            throw new System.IndexOutOfRangeException();
        }

        /// <summary>
        /// Requires Read to have run. For example, four columns with column 1 hidden give [0, 2,
        /// 3], and _visibleColNames gets the three matching names. The array is cached after the
        /// first call, so later calls return the same array.
        /// </summary>
        public int[] GetVisibleColInxes()
        {
            if (_visibleColInxes == null)
            {
                _visibleColInxes = new int[_numOfVisibleCols];
                _visibleColNames = new string[_numOfVisibleCols];
                int j = 0;
                for (int i = 0; i < _numOfCols; i++)
                {
                    if (!_cols[i].m_isHidden)
                    {
                        _visibleColInxes[j] = i;
                        _visibleColNames[j] =
                            (_cols[i]._columnInfo._label != null && _cols[i]._columnInfo._label.Length > 0)
                                ? _cols[i]._columnInfo._label
                                : _cols[i]._columnInfo._name;
                        j++;
                    }
                }
            }
            return _visibleColInxes;
        }
    }
}
