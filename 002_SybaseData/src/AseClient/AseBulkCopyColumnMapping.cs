using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// This class maps a source column to a destination column for the AseBulkCopy
	/// class.  
	/// </summary>	
	/// <example>
	/// <para> The example shows how to iterate through a DataReader, 
	///	copy the colunms from the DataReader to the ase data source -AseBulkCopyColumnMapping-, 
	///	and then perform a bulk copy.</para>
	///
	///	<para>The AseBulkCopy and the AseBulkCopyColumnMappings are implemented in the Load method: </para>
	///	<code lang="VB" escaped="true">
	///	Sub Load(ByVal dbConnection As AseConnection, ByVal textRead As TextReader, ByVal sChunk As String)
	///    Dim bulkCopyOpts As AseBulkCopyOptions
	///
	///    Try
	///
	///         Dim bulkCopy As AseBulkCopy = New AseBulkCopy(dbConnection, bulkCopyOpts)
	///
	///         With bulkCopy
	///              .DestinationTableName = "mytable"
	///              .BatchSize = 10
	///              .NotifyAfter = 5
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 1", 0))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 2", 1))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 3", 2))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 4", 3))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 5", 4))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 6", 5))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 7", 6))
	///              .ColumnMappings.Add(New AseBulkCopyColumnMapping("Column 8", 7))
	///              If (Not (Me.txtTimeout.Text) = System.String.Empty) Then
	///                  .BulkCopyTimeout = Convert.ToInt32(Me.txtTimeout.Text)
	///              End If
	///
	///              'Open up the text file that contains the data to be bulk copied
	///              If (Not (textRead) Is Nothing) Then
	///                  'Pass the file name into a IDataReader created by the StreamReader
	///                  'and set the delimiter to a tab, and set the header row to false
	///                  Dim reader As TabDelimitedReader = New TabDelimitedReader(textRead, False)
	///                  
	///                  'Create a IDataReader loop to write the text file data to the dataBase
	///                  If Not (bulkCopy Is Nothing) And Not reader Is Nothing Then
	///                       bulkCopy.WriteToServer(reader)
	///                  End If
	///
	///                  reader.Close()
	///                  reader = Nothing
	///              End If
	///
	///              lblRowCount.Text = bulkCopy.RowsCopied.ToString
	///              .Close()
	///
	///          End With
	///
	///      Catch ex As System.Exception
	///           MessageBox.Show(ex.Message)
	///      Finally
	///          If Not (textRead) Is Nothing Then
	///               textRead.Close()
	///          End If
	///      End Try
	/// End Sub
	/// </code>
	/// </example>
	public sealed class AseBulkCopyColumnMapping
	{
		private string  _sourceName;
		private string  _destinationName;
		private int _sourceInx = -1;
		private int _destinationInx = -1;

		public int DestinationOrdinal
		{
			get
			{
				return (_destinationInx);
			}

			set 
			{
				this._destinationInx = value;
			}

		}

		public int SourceOrdinal
		{
			get
			{
				return (_sourceInx);
			}
			set
			{
				this._sourceInx = value;
			}
		}

		public string DestinationColumn
		{
			get
			{
				return (_destinationName);
			}
			set
			{
				this._destinationName = value;
			}

		}

		public string SourceColumn
		{
			get
			{
				return (_sourceName);
			}
			set
			{
				this._sourceName = value;
			}
		}

		/// <summary>
		/// Two mappings are equal when their source ordinals match and are set, or their source
		/// names match and are not null; destinations are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			bool isSuccess= false;
            if (obj != null && obj.GetType() == typeof(AseBulkCopyColumnMapping))
            {
                // The -1 check stops two mappings built by name, both with the default ordinal,
                // from matching on ordinal alone.
                if ((((AseBulkCopyColumnMapping)obj)._sourceInx == _sourceInx && _sourceInx != -1) ||
                    (isEqual(((AseBulkCopyColumnMapping)obj)._sourceName, _sourceName) && _sourceName != null))
                {
                    isSuccess = true;
                }
            }


            return isSuccess;
		}

		public override int GetHashCode()  
		{
			// Equals matches on ordinal or on name, and both are settable, so no field-based hash
			// stays consistent with it; a single shared value keeps equal mappings together.
			return 0;
		}

        private bool isEqual(string str1, string str2)
        {
            if (str1 == null)
            {
                if (str2 == null)
                {
                    return true;
                }
                return false;
            }
            if (str2 == null)
            {
                return false;
            }
            return (str1.Equals(str2));
        }

		/// <summary>
		/// // overloaded constructors
		/// </summary>
		public AseBulkCopyColumnMapping(int sourceInx, int dbInx)
		{
			_sourceInx = sourceInx;
			_destinationInx = dbInx;

		}

		/// <summary>
		/// // overloaded constructors
		/// </summary>
		public AseBulkCopyColumnMapping(string sourceName, string dbName)
		{
			_sourceName = sourceName;
			_destinationName =  dbName;

		}

		/// <summary>
		/// // overloaded constructors
		/// </summary>
		public AseBulkCopyColumnMapping()
		{
		}
	}

}
