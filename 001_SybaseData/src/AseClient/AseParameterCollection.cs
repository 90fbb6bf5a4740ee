using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// A collection of <see cref="AseParameter"/> objects. This class cannot
	/// be inherited.
	/// </summary>
	public sealed class AseParameterCollection : DbParameterCollection
	{
		#region Fields

		/// <summary>
		/// Every operation on this class is passed on to this inner collection, so both always hold
		/// the same parameters in the same order.
		/// </summary>
		internal Sybase.Data.AseClient1.AseParameterCollection oldParameterCollection;
		#endregion

		#region Constructors
		internal AseParameterCollection(AseCommand command)
		{
			oldParameterCollection = new Sybase.Data.AseClient1.AseParameterCollection(command);
		}
		internal Sybase.Data.AseClient1.AseParameterMode ParameterMode { get { return oldParameterCollection.ParameterMode; } }

		#endregion

		#region Methods
		public AseParameter Add(AseParameter p) 
		{
			return oldParameterCollection.Add(p);
		}
		/// <summary>
		/// The cast picks the ArrayList overload, so the object is stored as given, with no
		/// AseParameter check, and its position is returned.
		/// </summary>
		public override int Add(object o)
		{
			return ((ArrayList)oldParameterCollection).Add(o);
		}
		public AseParameter Add(string name, AseDbType dataType)
		{
			return oldParameterCollection.Add(name, dataType);
		}
		public AseParameter Add(string name, object value)
		{
			return oldParameterCollection.Add(name, value);
		}
		public AseParameter Add(string name, AseDbType dataType, int size)
		{
			return oldParameterCollection.Add(name, dataType, size);
		}
		public AseParameter Add(string name, AseDbType dataType, int size, string sourceColumn)
		{
			return oldParameterCollection.Add(name, dataType, size, sourceColumn);
		}
		public AseParameter Add(string parameterName,
				   AseDbType dbType,
				   int		size,
				   ParameterDirection	direction,
				   bool	isNullable,
				   byte	precision,
				   byte	scale,
				   string	sourceColumn,
				   DataRowVersion sourceVersion,
				   object	value)
		{
			return oldParameterCollection.Add(parameterName, dbType, size, direction, isNullable, precision, scale, sourceColumn,
				sourceVersion, value);
		}

		public AseParameter Add(int index, AseDbType dataType)
		{
			return oldParameterCollection.Add(index, dataType);
		}
		public AseParameter Add(int index, object value)
		{
			return oldParameterCollection.Add(index, value);
		}
		public AseParameter Add(int index, AseDbType dataType, int size)
		{
			return oldParameterCollection.Add(index, dataType, size);
		}
		public AseParameter Add(int index, AseDbType dataType, int size, string sourceColumn)
		{
			return oldParameterCollection.Add(index, dataType, size, sourceColumn);
		}
		public AseParameter Add(int index,
				   AseDbType dbType,
				   int			size,
				   ParameterDirection	direction,
				   bool			isNullable,
				   byte			precision,
				   byte			scale,
				   string		sourceColumn,
				   DataRowVersion	sourceVersion,
				   object		value)
		{
			return oldParameterCollection.Add(index, dbType, size, direction, isNullable, precision, scale, sourceColumn,
				sourceVersion, value);
		}
		/// <summary>
		/// Add a AseParameter/value pair to the end of the list and reparse the command text.
		/// </summary>
		/// <param name="name">Parameter name, leave blank for positional parameters.</param>
		/// <param name="value">Value to use.</param>
		/// <returns>Reference to the new parameter.</returns>
		public AseParameter AddWithValue(string name, object value)
		{
			AseParameter parm = oldParameterCollection.Add(name, value);
			parm.Command.ParseCommandText();
			return parm;
		}

		
		/// <summary>
		/// Insert a new parameter in the list at the specific position
		/// </summary>
		/// <param name="index">Index</param>
		/// <param name="p">Parameter</param>
		public void Insert(int index, AseParameter p) 
		{
			oldParameterCollection.Insert(index, p);
		}
		
		/// <summary>
		/// Remove a parameter from the list
		/// </summary>
		/// <param name="p">Parameter</param>
		public void Remove(AseParameter p) 
		{
			oldParameterCollection.Remove(p);
		}
		/// <summary>
		/// Returns if an aseparameter exists in the collection.
		/// </summary>
		/// <param name="parameterName">The name of the parameter.</param>
		public override bool Contains(string parameterName)
		{
			return oldParameterCollection.Contains(parameterName);
		}
		/// <summary>
		/// Gets the location of an AseParameter in the colleciton.
		/// </summary>
		/// <param name="parameterName">Name of the aseparameter.</param>
		public override int IndexOf(string parameterName)
		{
			return oldParameterCollection.IndexOf(parameterName);
		}
		/// <summary>
		/// Removes the AseParameter from the collection.
		/// </summary>
		/// <param name="parameterName">Name of the aseparameter.</param>
		public override void RemoveAt(string parameterName)
		{
			oldParameterCollection.RemoveAt(parameterName);
		}
		/// <summary>
		/// Gets the parameter by the name of the parameter, or the index of the 
		/// collection.
		/// </summary>
		public AseParameter this[string parameterName]
		{
			// A name that is not found throws IndexOutOfRangeException carrying the name, rather
			// than returning null.
			get 
			{
				int index = IndexOf(parameterName);
				if (index >= 0)
					return oldParameterCollection[index];
				else 
					throw new IndexOutOfRangeException(parameterName);
			}
			// Setting an unknown name appends the value instead of throwing, so the value's own
			// ParameterName decides what is later found under this name.
			set
			{
				int index = IndexOf(parameterName);
				if (index >= 0)
					oldParameterCollection[index] = value;
				else
					this.Add(value);
			}
		}

		/// <summary>
		/// Gets the parameter by the name of the parameter, or the index of the 
		/// collection.
		/// </summary>
		public AseParameter this[int index]
		{
			get 
			{
				// Only negative indexes are rejected here; an index past the end is left to the
				// inner collection.
				if (index >= 0)
					return oldParameterCollection[index];
				else 
					throw new IndexOutOfRangeException();
			}
			set 
			{
				if (index >= 0)
					oldParameterCollection[index] = value;
				else 
					throw new IndexOutOfRangeException();
			}
		}

		public override void AddRange(Array values)
		{
			oldParameterCollection.AddRange(values);
		}
		public override void Clear()
		{
			oldParameterCollection.Clear();
		}
		/// <summary>
		/// The ArrayList cast makes this a match on the object itself, not on a parameter name.
		/// </summary>
		public override bool Contains(object value)
		{
			return ((ArrayList)oldParameterCollection).Contains(value);
		}
		public override void CopyTo(Array array, int index)
		{
			oldParameterCollection.CopyTo(array, index);
		}

		public override int Count { get { return oldParameterCollection.Count; } }
		public override IEnumerator GetEnumerator()
		{
			return oldParameterCollection.GetEnumerator();
		}
		/// <summary>
		/// The match is on ParameterName with ordinal, case-sensitive string equality, and the
		/// first match wins. When nothing matches, NotSupportedException is thrown, not
		/// IndexOutOfRangeException.
		/// </summary>
		protected override DbParameter GetParameter(string parameterName)
		{
			int i = 0;
			IEnumerator enumerator = GetEnumerator();
			while(enumerator.MoveNext())
			{
				AseParameter param = (AseParameter)enumerator.Current;
				if(param.ParameterName == parameterName)
					return (DbParameter)enumerator.Current;
				i++;
			}
			throw new NotSupportedException("AseParameter does not support ParameterName");
		}
		/// <summary>
		/// This looks for a parameter whose ParameterIndex equals the argument, not for the
		/// parameter at that list position. For example, if the list holds parameters with
		/// ParameterIndex 2 and 1, then GetParameter(1) returns the second element.
		/// </summary>
		protected override DbParameter GetParameter(int index)
		{
			int i = 0;
			IEnumerator enumerator = GetEnumerator();
			while(enumerator.MoveNext())
			{
				AseParameter param = (AseParameter)enumerator.Current;
				if(param.ParameterIndex == index)
					return (DbParameter)enumerator.Current;
				i++;
			}
			throw new NotSupportedException("AseParameter does not support ParameterName");
		}
		public override int IndexOf(object value)
		{
			return ((ArrayList)oldParameterCollection).IndexOf(value);
		}
		/// <summary>
		/// Only AseParameter is accepted; any other type throws NotSupportedException. A null value
		/// throws NullReferenceException when the message is built.
		/// </summary>
		public override void Insert(int index, object value)
		{
			if(value is AseParameter)
			{
				AseParameter param = (AseParameter)value;
				// The cast makes the call go to the typed overload, not back into this method.
				Insert(index, param);
			}
			else
				throw new NotSupportedException("AseParameterCollection.Insert: " + value.GetType().ToString());
		}
		public override bool IsFixedSize { get { return oldParameterCollection.IsFixedSize; } }
		public override bool IsReadOnly { get { return oldParameterCollection.IsReadOnly; } }
		public override bool IsSynchronized { get { return oldParameterCollection.IsSynchronized; } }
		public override void Remove(object value)
		{
			if(value is AseParameter)
			{
				AseParameter param = (AseParameter)value;
				Remove(param);
			}
			else
				throw new NotSupportedException("AseParameterCollection.Remove: " + value.GetType().ToString());
		}
		public override void RemoveAt(int index)
		{
			oldParameterCollection.RemoveAt(index);
		}

		/// <summary>
		/// The first parameter whose name matches is replaced in the list by the DbParameter.
		/// When nothing matches, the call does nothing without any
		/// error.
		/// </summary>
		protected override void SetParameter(string parameterName, DbParameter value)
		{
			int i = 0;
			IEnumerator enumerator = GetEnumerator();
			while(enumerator.MoveNext())
			{
				AseParameter param = (AseParameter) enumerator.Current;
				if(param.ParameterName == parameterName)
				{
					oldParameterCollection[i] = (AseParameter)value;
					return;
				}
				i++;
			}
		}
		/// <summary>
		/// As with the name overload, this matches on ParameterIndex, and the first matching parameter
		/// is replaced in the list by the DbParameter.
		/// </summary>
		protected override void SetParameter(int index, DbParameter value)
		{
			int i = 0;
			IEnumerator enumerator = GetEnumerator();
			while(enumerator.MoveNext())
			{
				AseParameter param = (AseParameter) enumerator.Current;
				if(param.ParameterIndex == index)
				{
					oldParameterCollection[i] = (AseParameter)value;
					return;
				}
				i++;
			}
		}
		public override object SyncRoot { get { return oldParameterCollection.SyncRoot; } }
		#endregion
	}
}
