/*
 * Keeps an ArrayList of AseParameter objects tied to one AseCommand and exposes it through
 * IDataParameterCollection. Every typed Add overload builds a parameter and passes it to
 * Add(AseParameter). That method attaches the command and checks the name when the command uses
 * named parameters. It then either appends the parameter or inserts it at its preset
 * ParameterIndex. Insert and RemoveAt renumber ParameterIndex to match list position. Name lookups
 * are linear scans.
 */
using System;
using System.Collections;
using System.Data;
using Sybase.Data.AseClient;

namespace Sybase.Data.AseClient1
{
	internal sealed class AseParameterCollection : ArrayList, IDataParameterCollection
	{
		AseCommand	_command;

		internal AseParameterCollection (AseCommand command)
		{
			_command = command;
		}

		internal AseParameterMode ParameterMode 
		{
			get 
			{
				// Index mode applies unless the command's NamedParameters is true.
				return _command.NamedParameters == false ? AseParameterMode.Index : AseParameterMode.Name;
			}
		}

        public Sybase.Data.AseClient.AseParameter Add(Sybase.Data.AseClient.AseParameter p)
        {
			p.Command = _command;

			// Only named mode needs a name; in index mode a null name is accepted.
			if (ParameterMode == AseParameterMode.Name && p.ParameterName == null)
				throw new ArgumentException("Using named parameters, but ParameterName not set", "p.ParameterName");

			// A negative index means the parameter has no position yet, so it is appended and
			// given the slot base.Add returns. With two entries present, it gets 2.
			if (p.ParameterIndex < 0)
			{
				p.ParameterIndex = base.Add(p);
			} 
			else 
			{
				try
				{
					// This calls Insert(int, AseParameter), whose index check passes because the
					// index comes from the parameter itself. An index past Count, such as 5 with
					// two entries, raises ArgumentOutOfRangeException, which is rethrown as
					// IndexOutOfRangeException.
					this.Insert(p.ParameterIndex, p);
				}
				catch (ArgumentOutOfRangeException ex)
				{
					throw new IndexOutOfRangeException(ex.Message, ex);
				}
			}
			return p;
		}

		public override int Add(Object o) 
		{
			// Only AseParameter is accepted; any other object gives NotSupportedException.
			if (o is AseParameter) 
			{
				AseParameter p = (AseParameter)o;
				Add(p);
				return p.ParameterIndex;
			}
			throw new NotSupportedException("AseParameterCollection.Add: "+o.GetType().ToString());
		}

		public Sybase.Data.AseClient.AseParameter Add(String name, Sybase.Data.AseClient.AseDbType dataType)
		{
			AseParameter p = new AseParameter ( name, dataType);
			return Add(p);
		}

		public AseParameter Add (String name, Object value)
		{
			AseParameter p = new AseParameter(name, value);
			return Add(p);
		}

		public Sybase.Data.AseClient.AseParameter Add(String name, Sybase.Data.AseClient.AseDbType dataType, Int32 size)
		{
			AseParameter p = new AseParameter(name, dataType, size);
			return Add(p);
		}
		public Sybase.Data.AseClient.AseParameter Add(String name, Sybase.Data.AseClient.AseDbType dataType, Int32 size, String sourceColumn)
		{
			AseParameter p = new AseParameter(name, dataType, size, sourceColumn);
			return Add(p);
		}
		public Sybase.Data.AseClient.AseParameter Add(String parameterName, Sybase.Data.AseClient.AseDbType dbType, Int32 size, ParameterDirection direction, bool isNullable, Byte precision, Byte scale, String sourceColumn, DataRowVersion sourceVersion, Object value)
		{
			AseParameter p = new AseParameter(parameterName, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
			return Add(p);
		}

		public AseParameter Add (Int32 index, Sybase.Data.AseClient.AseDbType dataType)
		{
			AseParameter p = new AseParameter (index, dataType);
			return Add(p);
		}

		public AseParameter Add (Int32 index, Object value)
		{
			AseParameter p = new AseParameter (index, value);
			return Add(p);
		}
		
		public AseParameter Add (Int32 index, Sybase.Data.AseClient.AseDbType dataType, Int32 size)
		{
			AseParameter p = new AseParameter (index, dataType, size);
			return Add(p);
		}

		public AseParameter Add (Int32 index, Sybase.Data.AseClient.AseDbType dataType,  Int32 size, String sourceColumn)
		{
			AseParameter p = new AseParameter (index, dataType, size, sourceColumn);
			return Add(p);
		}

		public AseParameter Add (Int32 index, Sybase.Data.AseClient.AseDbType dbType,  Int32 size, ParameterDirection direction, Boolean isNullable, Byte precision, Byte scale, String sourceColumn, DataRowVersion sourceVersion, Object value)
		{
			AseParameter p = new AseParameter (index, dbType,  size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
			return Add(p);
		}
		public void Insert (int index, AseParameter p)
		{
			p.Command = _command;
			// A parameter that already has a position may only be inserted at that same position.
			if (p.ParameterIndex >= 0 && p.ParameterIndex != index)
				throw new ArgumentException("index != p.ParameterIndex", "index");
			if (p.ParameterIndex < 0) p.ParameterIndex = index;
			base.Insert(index, p);
			// Insertion shifts later entries, so all of them are renumbered. Inserting at 0 into
			// [a(0), b(1)] gives a 1 and b 2.
			UpdateIndexes();
		}
		
		public void Remove (AseParameter p)
		{
			base.Remove(p);
		}

		public Boolean Contains(String parameterName) 
		{
			int index = IndexOf(parameterName);
			return index < 0 ? false : true;
		}

		/// <summary>
		/// The comparison is exact and case-sensitive, and the first match wins. A null name
		/// matches a parameter whose name is null.
		/// </summary>
		public Int32 IndexOf(String parameterName) 
		{
			int index = 0;
			foreach (AseParameter parameter in this)
			{
				if (parameter.ParameterName == parameterName)
					return index;
				index += 1;
			}
			return -1;
		}

		void UpdateIndexes() 
		{
			int index = 0;
			foreach (AseParameter parameter in this) 
			{
				// Each parameter's ParameterIndex is set to its position as found by
				// ArrayList.IndexOf(object).
				parameter.ParameterIndex = IndexOf(parameter);
				index += 1;
			}
		}
		public override void RemoveAt(Int32 index) 
		{ 
			base.RemoveAt(index); 
			// Later entries move down one slot, so they are renumbered.
			UpdateIndexes();
		}
		public void RemoveAt(String parameterName) 
		{ 
			int index = IndexOf(parameterName);
			// An unknown name is ignored rather than raising an error.
			if (index >= 0)
				RemoveAt(index); 
		}
		Object IDataParameterCollection.this[String parameterName] 
		{
			get { return this[parameterName]; }
			set { this[parameterName] = (AseParameter)value; }
		}

		public AseParameter this[String parameterName] 
		{
			get 
			{
				int index = IndexOf(parameterName);
				if (index >= 0)
					return this[index];
				// A missing name throws, with the name as the message.
				throw new  IndexOutOfRangeException(parameterName);
			}
			set 
			{
				int index = IndexOf(parameterName);
				if (index >= 0) 
				{
					this[index] = value;
					return;
				} 
				else 
				{
					// When the name is absent, the setter appends the value through Add, so the
					// same naming and index rules apply.
					Add(value);
					return;
				}
			}
		}
		Object IList.this[Int32 index]
		{
			get { return this[index]; }
			// A value that is not an AseParameter fails this cast with InvalidCastException.
			set { this[index] = (AseParameter)value;}
		}

		public AseParameter this[Int32 index]
		{
			get { return (AseParameter)base[index]; }
			set 
			{
				// The command is attached before the value is stored, as in Add and Insert.
				value.Command = _command;
				base[index] = value;
			}
		}

	}
}
