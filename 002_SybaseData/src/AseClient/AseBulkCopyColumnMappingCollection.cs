using System;
using System.Collections;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// AseBulkCopyColumnMappings. Column mappings determine the relationship between columns in the data source being copied by AseBulkCopy and columns in the destination table in Sybase ASE. https://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlbulkcopycolumnmappingcollection
	/// </summary>
	public class AseBulkCopyColumnMappingCollection : CollectionBase {

	/// <summary>
	/// Gets the column mapping at the specified index.
	/// </summary>
	/// <param name="index">The zero-based index of the column mapping (0, 1, 2, ... )</param>
	public AseBulkCopyColumnMapping this[int index] 
	{
		get 
		{
			return (AseBulkCopyColumnMapping)List[index];
		}
		set 
		{
			List[index] = value;
		}
	}

	/// <summary>
	/// Adds a new AseBulkCopyColumnMapping to the collection of column mappings.
	/// </summary>
	/// <param name="value">The new AseBulkCopyColumnMapping to add.</param>
	public int Add(AseBulkCopyColumnMapping value) 
	{
		return List.Add(value);
	}

	/// <summary>
	/// Finds the index for the specified column mapping. 
	/// </summary>
	/// <param name="value">The AseBulkCopyColumnMapping for which to search.
	/// </param>
	public int IndexOf(AseBulkCopyColumnMapping value) 
	{
		return(List.IndexOf(value));
	}
	
	/// <summary>
	///  Inserts a new AseBulkCopyColumnMapping into the collection of column 
	///  mappings at the specified index.
	/// </summary>
	/// <param name="index">The zero-based index where the column mapping 
	///  should be placed (0, 1, 2, ...)</param>
	///
	/// <param name="value">The new AseBulkCopyColumnMapping to add.</param>
	public void Insert(int index, AseBulkCopyColumnMapping value) 
	{
		List.Insert(index, value);
	}

	/// <summary>
	/// Removes the specified AseBulkCopyColumnMapping from the collection.
	/// </summary>
	/// 
	/// <param name="value">The AseBulkCopyColumnMapping to be removed.</param>
	public void Remove(AseBulkCopyColumnMapping value) 
	{
		List.Remove(value);
	}

	/// <summary>
	/// Gets a value indicating whether the specified 
	/// AseBulkCopyColumnMapping can be found in the collection of column 
	/// mappings.
	/// </summary>
	/// <param name="value">The AseBulkCopyColumnMapping to look for in the 
	/// collection.</param>
	public bool Contains(AseBulkCopyColumnMapping value) 
	{
		// Contains, IndexOf and Remove use Equals, so they match on source column only and find
		// the first such mapping.
		return (List.Contains(value));
	}

	protected override void OnValidate(Object value) 
	{
		// Requires the exact type; a null value is rejected by the base class with
		// ArgumentNullException.
		base.OnValidate(value);
		if (value.GetType() != typeof(AseBulkCopyColumnMapping)) 
		{
			throw new ArgumentException("value must be of type AseBulkCopyColumnMapping", 
				"value");
		}
	}

}
}
