using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using Sybase.Data.AseClient1;

namespace Sybase.Data.AseClient
{
	#region AseDataReader

	/// <summary>
	/// AseDataReader Member
	/// </summary>
	public sealed class AseDataReader : DbDataReader, IListSource
    {
        // '-XXX'='AseDataReader实现IListSource接口的属性和方法'

        #region Inner Field

        /// <summary>
        /// 本AseDataReader对象对应的实现对象。
        /// </summary>
        internal Sybase.Data.AseClient1.AseDataReader oldReader;
        internal string _missingKey;

        #endregion

        #region Constructor and Destructor

        internal AseDataReader(AseCommand command, CommandBehavior commandBehavior)
        {
            // The inner reader receives this wrapper as its owner, so it can hand the public
            // object back out. Every member below depends on oldReader, which is assigned only
            // here.
            oldReader = new Sybase.Data.AseClient1.AseDataReader(this, command, commandBehavior);
            // This runs once, after the inner reader exists and before any caller can reach Read
            // or HasRows on this wrapper.
            oldReader.SetHasNext();
        }

        /// <summary>
        /// Finalizes the AseDataReader class
        /// </summary>
        ~AseDataReader()
        {
            // The finalizer passes false, so the base class skips its Close call. The inner reader
            // still receives Dispose(false) through the method below.
            Dispose(false);
        }
        #endregion

        #region Close and Dispose

        /// <summary>
        /// Close the AseDataReader object.
        /// </summary>
        public override void Close()
        {
            oldReader.Close();
        }

        /// <summary>
        /// This is an internal overload that lets the library pass the unregister flag through. The
        /// public Close leaves that choice to the inner reader's default.
        /// </summary>
        internal void Close(bool isNeedUnregCmd)
        {
            oldReader.Close(isNeedUnregCmd);
        }

        /// <summary>
        /// The base class is disposed first and the inner reader second.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The null check matters when the inner constructor threw. The finalizer still runs on
            // the partly built object, and oldReader is null at that point.
            if (oldReader != null)
            {
                oldReader.Dispose(disposing);
            }
        }

        #endregion

        #region GetXXX 数据类型
        #region GetXXX - Fields
        #region GetXXX - Columns

        /// <summary>
        /// Gets the current depth within a nested results set.
        /// </summary>
        public override int Depth
        {
            get { return oldReader.Depth; }
        }

        /// <summary>
        /// Gets the number of columns in the current row.
        /// </summary>
        public override int FieldCount
        {
            get
            {
                // This reads the inner reader's field directly rather than a property, so no extra
                // checks run here.
                return oldReader._fieldCount;
            }
        }

        /// <summary>
        /// Gets the value of the specified column as Boolean.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in Boolean.</returns>
        public override bool GetBoolean(int ordinal)
        {
            return oldReader.GetBoolean(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column as byte.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in byte.</returns>
        public override byte GetByte(int ordinal)
        {
            return oldReader.GetByte(ordinal);
        }

        /// <summary>
        /// Reads the value of specified column row by row.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <param name="dataIndex">The index within the column.</param>
        /// <param name="buffer">The buffer used to store value read.</param>
        /// <param name="bufferIndex">The index within the buffer.</param>
        /// <param name="length">The length of the request.</param>
        /// <returns>The actual length read.</returns>
        public override long GetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            // The arguments pass through unchanged. This wrapper does no range or null checks on
            // the buffer, offsets or length, so those rules are the inner reader's.
            return oldReader.GetBytes(ordinal, dataIndex, buffer, bufferIndex, length);
        }

        /// <summary>
        /// Gets the value of the specified column as single character.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column as a character.</returns>
        public override char GetChar(int ordinal)
        {
            return oldReader.GetChar(ordinal);
        }

        /// <summary>
        /// Reads the value of specified column row by row as a character.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <param name="dataIndex">The index within the column.</param>
        /// <param name="buffer">The buffer used to store value read.</param>
        /// <param name="bufferIndex">The index within the buffer.</param>
        /// <param name="length">The length of the request.</param>
        /// <returns>The actual length read.</returns>
        public override long GetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            // As with GetBytes, every argument goes straight to the inner reader with no checks
            // here.
            return oldReader.GetChars(ordinal, dataIndex, buffer, bufferIndex, length);
        }

        /// <summary>
        /// Gets the name of the source data type.
        /// </summary>
        /// <param name="index">The zero-based column to be retrieved.</param>
        /// <returns>The name of the specified data type.</returns>
        public override string GetDataTypeName(int index)
        {
            return oldReader.GetDataTypeName(index);
        }

        /// <summary>
        /// Gets the value of the specified column as DateTime.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in DateTime.</returns>
        public override DateTime GetDateTime(int ordinal)
        {
            return oldReader.GetDateTime(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column as decimal.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in decimal.</returns>
        public override decimal GetDecimal(int ordinal)
        {
            return oldReader.GetDecimal(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column as double.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in double.</returns>
        public override double GetDouble(int ordinal)
        {
            return oldReader.GetDouble(ordinal);
        }

        /// <summary>
        /// Returns an Enumerator object to iterate the collection.
        /// </summary>
        /// <returns>An enumerator object.</returns>
        public override IEnumerator GetEnumerator()
        {
            // The enumerator comes from the inner reader. Moving it advances the same forward-only
            // cursor as Read.
            return oldReader.GetEnumerator();
        }

        /// <summary>
        /// Gets the type of the specified column.
        /// </summary>
        /// <param name="index">The zero-based column to be retrieved.</param>
        /// <returns>The type of the specified column.</returns>
        public override Type GetFieldType(int index)
        {
            return oldReader.GetFieldType(index);
        }

        /// <summary>
        /// Gets the value of the specified column as single-precision float.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in single-precision float.</returns>
        public override float GetFloat(int ordinal)
        {
            return oldReader.GetFloat(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column as GUID.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in GUID.</returns>
        public override Guid GetGuid(int ordinal)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets the value of the specified column as short.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in short.</returns>
        public override short GetInt16(int ordinal)
        {
            return oldReader.GetInt16(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column as int.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in int.</returns>
        public override int GetInt32(int ordinal)
        {
            return oldReader.GetInt32(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column as long.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in long.</returns>
        public override long GetInt64(int ordinal)
        {
            return oldReader.GetInt64(ordinal);
        }

        /// <summary>
        /// Not support.
        /// </summary>
        public UInt16 GetUInt16(int ordinal)
        {
            return oldReader.GetUInt16(ordinal);
        }

        /// <summary>
        /// Not support.
        /// </summary>
        public UInt32 GetUInt32(int ordinal)
        {
            return oldReader.GetUInt32(ordinal);
        }

        /// <summary>
        /// Not support.
        /// </summary>
        public UInt64 GetUInt64(int ordinal)
        {
            return oldReader.GetUInt64(ordinal);
        }

        /// <summary>
        /// Gets the name of the specified column.
        /// </summary>
        /// <param name="index">The zero-based column to be retrieved.</param>
        /// <returns>The name of the specified column.</returns>
        public override String GetName(int index)
        {
            String message;
            try
            {
                // 判断是否从executeNonQuery()中进入。过程参数个数可能大于返回的结果集列数
                if (oldReader._rowManager._visibleColNames != null)
                {
                    return oldReader._rowManager._visibleColNames[index];
                }
                else if (oldReader._rowManager._regularColNames != null)
                {
                    return oldReader._rowManager._regularColNames[index];
                }
            }
            catch (Exception)
            {
                // Every exception from the lookup, including a null _rowManager, is rethrown as
                // IndexOutOfRangeException so callers see one failure type for a bad column.
                message = string.Format("Column referenced by index ({0}) does not exist", index.ToString());
                throw new IndexOutOfRangeException(message);
            }
            // This is reached only when neither name list is set. The caller then gets null rather
            // than an exception.
            return null;
        }

        /// <summary>
        /// Gets the index of specified column name.
        /// </summary>
        /// <param name="name">The name of specified column.</param>
        /// <returns>The index of specified column.</returns>
        public override Int32 GetOrdinal(String name)
        {
            // An unknown name fails here, inside the inner reader, before any value is read. The
            // string indexer relies on this.
            return oldReader.GetOrdinal(name);
        }

        /// <summary>
        /// Returns the schema of the columns.
        /// </summary>
        /// <returns>A DataTable that is the schema of the columns.</returns>
        public override DataTable GetSchemaTable()
        {
            // The schema table is whatever the inner reader builds. It is passed on unchanged.
            return oldReader.GetSchemaTable();
        }

        /// <summary>
        /// Gets the value of the specified column as String.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column in String.</returns>
        public override String GetString(Int32 ordinal)
        {
            return oldReader.GetString(ordinal);
        }

        /// <summary>
        /// Gets the value of the specified column.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>The value of the specified column.</returns>
        public override Object GetValue(Int32 ordinal)
        {
            return oldReader.GetValue(ordinal);
        }

        /// <summary>
        /// Gets all the values of the columns to a object array.
        /// </summary>
        /// <returns>A object array to be retrieved.</returns>
        public override Int32 GetValues(Object[] values)
        {
            return oldReader.GetValues(values);
        }

        /// <summary>
        /// Gets a value indicating whether the AseDataReader contains one or more rows.
        /// </summary>
        public override Boolean HasRows
        {
            get
            {
                return oldReader.HasRows;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the AseDataReader is closed.
        /// </summary>
        public override Boolean IsClosed
        {
            get
            {
                // This also reads the inner field directly. It reflects only what the inner reader
                // recorded on Close.
                return oldReader._isClosed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the column contains nonexistent or missing values.
        /// </summary>
        /// <param name="ordinal">The zero-based column to be retrieved.</param>
        /// <returns>true if the column contains non-existent or missing values; otherwise false.</returns>
        public override Boolean IsDBNull(Int32 ordinal)
        {
            String message;
            try
            {
                if (oldReader._readibleColInx != null)
                {
                    // A value of -1 in _isNullOrLen marks a null column. When _readibleColInx is
                    // set, the caller's ordinal is first mapped through it to a slot in
                    // _isNullOrLen. For example, with _readibleColInx = {0, 2, 3}, ordinal 1 reads
                    // _isNullOrLen[2].
                    return oldReader._isNullOrLen[oldReader._readibleColInx[ordinal]] == -1;
                }
                else
                {
                    return oldReader._isNullOrLen[ordinal] == -1;
                }
            }
            catch (Exception)
            {
                // Any failure in the lookup above surfaces as IndexOutOfRangeException, the same
                // type and message GetName uses. This covers a bad ordinal and a missing map
                // entry.
                message = string.Format("Column referenced by index ({0}) does not exist", ordinal.ToString());
                throw new IndexOutOfRangeException(message);
            }
        }

        #endregion
        #endregion
        #endregion

        #region NextResult

        /// <summary>
        /// Advances the data reader to the next result, when reading the results of batch SQL statements.
        /// </summary>
        /// <returns>true if there are more result sets; otherwise false.</returns>
        public override Boolean NextResult()
        {
            return oldReader.NextResult();
        }

        /// <summary>
        /// This is an internal overload that lets the library decide whether output parameters are
        /// processed while advancing. The public NextResult leaves that to the inner reader.
        /// </summary>
        internal bool NextResult(bool isNeedProcessOutParams)
        {
            return oldReader.NextResult(isNeedProcessOutParams);
        }

        #endregion

        #region Read
        #region Read - For XXX
        #region Read - For Read

        #region Read - For Public Read

        /// <summary>
        /// Read the reader object.
        /// </summary>
        /// <returns>true if there exists more rows; otherwise false.</returns>
        public override Boolean Read()
        {
            return oldReader.Read();
        }

        #endregion
        #endregion
        #endregion
        #endregion

        #region RecordsAffected
        #region Read - For RecordsAffected

        /// <summary>
        /// Gets the number of rows inserted, updated, or deleted.
        /// </summary>
        public override Int32 RecordsAffected
        {
            get { return oldReader.RecordsAffected; }
        }

        #endregion
        #endregion

        #region AseDataReader - Property

        /// <summary>
        /// Gets the value of a column in its native format with the specified name.
        /// </summary>
        public override Object this[String name]
        {
            get
            {
                // The name is resolved to an ordinal first, so the name indexer follows both
                // GetOrdinal's and GetValue's failure rules.
                return GetValue(GetOrdinal(name));
            }
        }

        /// <summary>
        /// Gets the value of a column in its native format with the specified index.
        /// </summary>
        public override Object this[Int32 index]
        {
            get
            {
                // This is the same as calling GetValue, and a bad index fails the same way.
                return GetValue(index);
            }
        }

        #endregion

        #region IListSource成员

        /// <summary>
        /// GetList and ContainsListCollection implement IListSource so the reader can be bound as a
        /// list source. Both forward to the inner reader.
        /// </summary>
        public IList GetList()
        {
            return oldReader.GetList();
        }

        public bool ContainsListCollection
        {
            get { return oldReader.ContainsListCollection; }
        }

        #endregion

        #region unsupport TimeSpan for Java hibernate

        public TimeSpan GetTimeSpan(int ordinal)
        {
            // This always throws NotSupportedException, whatever the ordinal, and reads nothing
            // from the current row.
            throw new NotSupportedException("AseDataReader.GetTimeSpan()");
        }

        #endregion

    }

    #endregion
}
