using System;
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Fills a DataSet from, and writes its changes back through, AseCommand objects.
	/// </summary>
	public sealed class AseDataAdapter : DbDataAdapter
	{
		private AseCommandBuilder _commandBuilder;

		/// <summary>
		/// Initializes a new instance of the <see cref="AseDataAdapter"/> class.
		/// </summary>
		public AseDataAdapter()
		{
		}

		public new AseCommand SelectCommand
		{
			get { return (AseCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		public new AseCommand InsertCommand
		{
			get { return (AseCommand)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		public new AseCommand UpdateCommand
		{
			get { return (AseCommand)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}

		public new AseCommand DeleteCommand
		{
			get { return (AseCommand)base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}

		/// <summary>
		/// Set by the command builder when it is linked to this adapter. A row with no command of
		/// its own gets the builder's generated command in OnRowUpdating.
		/// </summary>
		internal AseCommandBuilder CommandBuilder
		{
			get { return _commandBuilder; }
			set { _commandBuilder = value; }
		}

		public event EventHandler<AseRowUpdatedEventArgs> RowUpdated;

		public event EventHandler<AseRowUpdatingEventArgs> RowUpdating;

		protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new AseRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new AseRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			if (RowUpdated != null)
			{
				RowUpdated(this, (AseRowUpdatedEventArgs)value);
			}
		}

		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			AseRowUpdatingEventArgs e = (AseRowUpdatingEventArgs)value;
			if (e.Command == null && _commandBuilder != null)
			{
				switch (e.StatementType)
				{
					case StatementType.Insert:
						e.Command = _commandBuilder.GetInsertCommand();
						break;
					case StatementType.Update:
						e.Command = _commandBuilder.GetUpdateCommand();
						break;
					case StatementType.Delete:
						e.Command = _commandBuilder.GetDeleteCommand();
						break;
				}
				// The generated command's parameters take their values from the row being updated.
				foreach (AseParameter parameter in e.Command.Parameters)
				{
					if (!string.IsNullOrEmpty(parameter.SourceColumn))
					{
						parameter.Value = e.Row[e.TableMapping.GetColumnMappingBySchemaAction(parameter.SourceColumn, MissingMappingAction).DataSetColumn, parameter.SourceVersion];
					}
				}
			}

			if (RowUpdating != null)
			{
				RowUpdating(this, e);
			}
		}
	}
}
