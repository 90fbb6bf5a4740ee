using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Generic;
using System.Reflection;
using Sybase.Data.AseClient1;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Keeps the parameters of one AseCommand in insertion order. Each parameter that is added is
    /// given that command, so its connection can be used for errors.
    /// </summary>
    public sealed class AseParameterCollection : DbParameterCollection
    {
        /// <summary>
        /// Used by ValidateType to reject values that are not AseParameter, including derived types
        /// checked with IsInstanceOfType.
        /// </summary>
        private static Type ItemType = typeof(AseParameter);
        private List<AseParameter> _itemList = new List<AseParameter>();
        AseCommand _command;

        internal AseParameterCollection(AseCommand command)
        {
            _command = command;
        }

        #region Public members

        /// <summary>
        /// Returns the count of the parameter collection.
        /// </summary>
        public override int Count
        {
            get { return _itemList.Count; }
        }

        /// <summary>
        /// Indicates if the collection size if fixed or not.
        /// </summary>
        public override bool IsFixedSize
        {
            get { return ((IList)_itemList).IsFixedSize; }
        }

        /// <summary>
        /// Indicates if the collection is read-only or not.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return ((IList)_itemList).IsReadOnly; }
        }

        /// <summary>
        /// Indicates if the collection is synchronized.
        /// </summary>
        public override bool IsSynchronized
        {
            get { return ((ICollection)_itemList).IsSynchronized; }
        }

        /// <summary>
        /// Provides the object to use to synchronized the collection.
        /// </summary>
        public override object SyncRoot
        {
            get { return ((ICollection)_itemList).SyncRoot; }
        }

        public AseParameter this[int index]
        {
            get { return (AseParameter)GetParameter(index); }
            set { SetParameter(index, value); }
        }

        public AseParameter this[string parameterName]
        {
            get { return (AseParameter)GetParameter(parameterName); }
            set { SetParameter(parameterName, value); }
        }

        public AseParameter Add(AseParameter parameter)
        {
			// Validate runs before the item is added, so a null or wrong-typed argument throws and
			// the list stays unchanged.
			Validate(-1, parameter);
			_itemList.Add(parameter);
			parameter.Command = _command;

			// A parameter already carrying an index keeps it. Otherwise it gets its position, so
			// the third parameter added receives 2.
			if (parameter.ParameterIndex == -1)
				parameter.ParameterIndex = Count - 1;

			return parameter;
		}

        public override int Add(object parameter)
        {
            ValidateType(parameter);
            AseParameter param = (AseParameter)parameter;
            Add(param);
            // Count - 1 is the position of the item just appended, because Add always appends at
            // the end.
            return Count - 1;
        }

		public AseParameter Add(string parameterName, AseDbType parameterType)
		{
			return Add(new AseParameter(parameterName, parameterType));
		}

		public AseParameter Add(string parameterName, object parameterValue)
		{
			return Add(new AseParameter(parameterName, parameterValue));
		}

		public AseParameter Add(string parameterName, AseDbType parameterType, int parameterSize)
		{
			return Add(new AseParameter(parameterName, parameterType, parameterSize));
		}

		public AseParameter Add(string parameterName, AseDbType parameterType, int parameterSize, string sourceColumn)
		{
			return Add(new AseParameter(parameterName, parameterType, parameterSize, sourceColumn));
		}

		public AseParameter Add(int index, AseDbType parameterType)
		{
			return Add(new AseParameter(index, parameterType));
		}

		public AseParameter Add(int index, object parameterValue)
		{
			return Add(new AseParameter(index, parameterValue));
		}

		public AseParameter Add(int index, AseDbType parameterType, int parameterSize)
		{
			return Add(new AseParameter(index, parameterType, parameterSize));
		}

		public AseParameter Add(int index, AseDbType parameterType, int parameterSize, string sourceColumn)
		{
			return Add(new AseParameter(index, parameterType, parameterSize, sourceColumn));
		}

		public void AddRange(AseParameter[] values)
		{
			AddRange((Array)values);
		}

		public override void AddRange(Array values)
		{
			// A null array is reported as an AseException tied to the command's connection, not as
			// ArgumentNullException.
			if (values == null)
				throwAseException(DriverMsgNumber.ERR_ARGUMENTNULL);

			// Items are added one by one, so an invalid element throws after the elements before
			// it have already been added.
			foreach (object parameter in values)
				Add(parameter);
		}

		public AseParameter AddWithValue(string parameterName, object parameterValue)
		{
			return Add(new AseParameter(parameterName, parameterValue));
		}

		/// <summary>
		/// Allows clearing of the collection.
		/// </summary>
		public override void Clear()
		{
			_itemList.Clear();
		}

        /// <summary>
        /// Allows checking of an object if it exist in the collection.
        /// </summary>
        /// <param name="value">Value to look for.</param>
        /// <returns>True/False depending on the existance of the object inthe collection.</returns>
        public bool Contains(AseParameter value)
		{
			return (-1 != this.IndexOf(value));
		}

        /// <summary>
        /// Allows checking of an object if it exist in the collection.
        /// </summary>
        /// <param name="value">Value to look for.</param>
        /// <returns>True/False depending on the existance of the object inthe collection.</returns>
        public override bool Contains(object value)
		{
			return (-1 != IndexOf(value));
		}

		/// <summary>
		/// Verify if the parameter exists in the collection.
		/// </summary>
		/// <param name="parameterName">Name of the parameter to check.</param>
		/// <returns>true if exists; false otherwise.</returns>
		public override bool Contains(string parameterName)
		{
			return (-1 != IndexOf(parameterName));
		}

		/// <summary>
		/// Copies the collection to an array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="index"></param>
		public override void CopyTo(Array array, int index)
		{
            // A typed target array uses List.CopyTo directly; any other Array goes through
            // SetValue, which checks the element type of each item.
            if (array is AseParameter[])
            {
                _itemList.CopyTo((AseParameter[])array, index);
                return;
            }

            int count = _itemList.Count;
            for (int i = 0; i < count; ++i)
                array.SetValue(_itemList[i], index + i);
		}

        /// <summary>
        /// Allows you to copy the collection to an AseParameter array.
        /// </summary>
        /// <param name="array">Object to copy to.</param>
        /// <param name="index">Starting index of the collection.</param>
        public void CopyTo(AseParameter[] array, int index)
        {
            _itemList.CopyTo(array, index);
        }

        /// <summary>
        /// Allows enumeration of the collection.
        /// </summary>
        /// <returns>Enumerator object.</returns>
        public override IEnumerator GetEnumerator()
		{
			return _itemList.GetEnumerator();
		}

        /// <summary>
        /// This method retrieves the collection's index of the object that is passed in.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>The index of the object in the collection.</returns>
        public int IndexOf(AseParameter value)
		{
			if (null != value)
			{
				int count = _itemList.Count;
				for (int i = 0; i < count; i++)
				{
					// The comparison is by reference, so a different parameter with equal name and
					// value is not treated as found.
					if ((object)value == _itemList[i])
						return i;
				}
			}
			return -1;
		}

        /// <summary>
        /// This method retrieves the collection's index of the object that is passed in.
        /// </summary>
        /// <param name="value">AseParameter object.</param>
        /// <returns>The index of the object in the collection.</returns>
        public override int IndexOf(object value)
		{
			// Unlike the typed overload, a null argument throws here instead of returning -1.
			ValidateType(value);

			return IndexOf((AseParameter)value);
		}

		/// <summary>
		/// This method retrieves the index of the parameter to be searched for.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <returns>-1 if not found; otherwise returns the index of the parameter.</returns>
		public override int IndexOf(string parameterName)
		{
			int count = _itemList.Count;
			for (int index = 0; index < count; ++index)
			{
				// A name matches with or without its leading '@', so "id" finds "@id"; the first
				// match wins if names repeat.
				if (parameterName == _itemList[index].ParameterName || "@" + parameterName == _itemList[index].ParameterName)
					return index;
			}

			return -1;
		}

        /// <summary>
        /// This method allows you to insert an AseParameter at a specific place in the collection.
        /// </summary>
        /// <param name="index">Index to insert to.</param>
        /// <param name="parameter">Value to insert to the collection.</param>
        public void Insert(int index, AseParameter parameter)
		{
			Validate(index, parameter);
			_itemList.Insert(index, parameter);
			parameter.Command = _command;

			// A parameter without an index gets the position where it was placed.
			if (parameter.ParameterIndex == -1)
				parameter.ParameterIndex = index;
		}

        /// <summary>
        /// This method allows you to insert an AseParameter at a specific place in the collection.
        /// </summary>
        /// <param name="index">Index to insert to.</param>
        /// <param name="parameter">value to insert to the collection.</param>
        public override void Insert(int index, object parameter)
		{
			ValidateType(parameter);
			Insert(index, (AseParameter)parameter);
		}

		/// <summary>
        /// Allows you to remove an item from the collection.
        /// </summary>
        /// <param name="value">Value to remove.</param>
        public void Remove(AseParameter value)
		{
			int index = IndexOf(value);

			if (-1 == index)
				throwAseException(DriverMsgNumber.ERR_INVALID_PARAM);

			RemoveIndex(index);
		}

        /// <summary>
        /// Allows you to remover an item from the collection.
        /// </summary>
        /// <param name="value">Value to remove.</param>
        public override void Remove(object value)
		{
			ValidateType(value);
			Remove((AseParameter)value);
		}

		/// <summary>
		/// This method allows you to remove an AseParameter based on the specified index.
		/// </summary>
		/// <param name="index">Index to remove.</param>
		public override void RemoveAt(int index)
		{
			RangeCheck(index);
			RemoveIndex(index);
		}

		/// <summary>
		/// This method allows you to remove an AseParameter based on the specified parameter name.
		/// </summary>
		/// <param name="parameterName">Parameter name to remove.</param>
		public override void RemoveAt(string parameterName)
		{
			// An unknown name gives -1, and List.RemoveAt then throws ArgumentOutOfRangeException
			// instead of an AseException.
			int index = IndexOf(parameterName);
			RemoveIndex(index);
		}

		protected override void SetParameter(int index, DbParameter parameter)
		{
			RangeCheck(index);
			Replace(index, parameter);
		}

		protected override void SetParameter(string parameterName, DbParameter parameter)
		{
			int index = IndexOf(parameterName);

			if (index < 0)
				throwAseException(DriverMsgNumber.ERR_INVALID_PARAM);
			
			Replace(index, parameter);
		}

		protected override DbParameter GetParameter(int index)
		{
			RangeCheck(index);
			return _itemList[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			int index = IndexOf(parameterName);

			if (index < 0)
				throw new IndexOutOfRangeException(parameterName);

			return _itemList[index];
		}

        #endregion

        #region Private methods

        private void Validate(int index, object parameter)
        {
            ValidateType(parameter);

            // A parameter that is already in the collection is refused when it is placed at a
            // different position. Index -1 means an append, which skips this check.
            int existingIndex = IndexOf(parameter);
            if (existingIndex != -1 && index != -1 && existingIndex != index)
                throwAseException(DriverMsgNumber.ERR_INVALID_PARAM);

            AseParameter param = (AseParameter)parameter;
            // An unnamed parameter gets a name from its position, such as "@p3" for index 3; an
            // append passes -1 and so uses the position it will take, which is Count.
            if (param.ParameterName == null || param.ParameterName.Length == 0)
                param.ParameterName = "@p" + (index == -1 ? Count : index);

            // The name is read at [0] after the step above, so it is never empty here. The '@' is
            // added only when the name equals the source column.
            if (param.ParameterName[0] != '@' && param.ParameterName == param.SourceColumn)
                param.ParameterName = "@" + param.ParameterName;
        }

        private void ValidateType(object parameter)
        {
            if (parameter == null)
                throwAseException(DriverMsgNumber.ERR_ARGUMENTNULL);

            if (!ItemType.IsInstanceOfType(parameter))
                throwAseException(DriverMsgNumber.ERR_INVALID_PARAM);
        }

        private void RangeCheck(int index)
        {
            // Valid indexes run from 0 to Count - 1; on an empty collection every index fails.
            if (index < 0 || Count <= index)
                throwAseException(DriverMsgNumber.ERR_BAD_PARAM_INDEX);
        }

        private void RemoveIndex(int index)
        {
            _itemList.RemoveAt(index);
        }

        private void Replace(int index, object value)
        {
            Validate(index, value);
            AseParameter param = (AseParameter)value;
            _itemList[index] = param;
            param.Command = _command;
        }

        private void throwAseException(DriverMsgNumber msgNumber)
        {
            // The exception carries the command's connection, so _command must be non-null
            // whenever an error is raised.
            throw new AseException(msgNumber, GetConnection());
        }

        private AseConnection GetConnection()
        {
            return _command.Connection;
        }
        #endregion

        internal AseParameterMode ParameterMode
        {
            get
            {
                // Whether parameters bind by name or by position follows the command's setting,
                // not the names held in this collection.
                if (_command.NamedParameters)
                    return AseParameterMode.Name;

                return AseParameterMode.Index;
            }
        }
    }
}
