using System;
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Generates the INSERT, UPDATE and DELETE commands of an <see cref="AseDataAdapter"/> from its
	/// select command. The work is done by the inner builder (oldCommandBuilder).
	/// </summary>
	public sealed class AseCommandBuilder : DbCommandBuilder
	{
		internal Sybase.Data.AseClient1.AseCommandBuilder oldCommandBuilder;

		/// <summary>
		/// Initializes a new instance of the <see cref="AseCommandBuilder"/> class.
		/// </summary>
		public AseCommandBuilder()
		{
			oldCommandBuilder = new Sybase.Data.AseClient1.AseCommandBuilder(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				oldCommandBuilder.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Setting it goes through the base class, which calls SetRowUpdatingHandler; that links
		/// the inner builder, and the inner builder links the adapter back to this builder.
		/// </summary>
		public new AseDataAdapter DataAdapter
		{
			get { return (AseDataAdapter)base.DataAdapter; }
			set { base.DataAdapter = value; }
		}

		public override string QuotePrefix
		{
			get { return oldCommandBuilder.QuotePrefix; }
			set { oldCommandBuilder.QuotePrefix = value; }
		}

		public override string QuoteSuffix
		{
			get { return oldCommandBuilder.QuoteSuffix; }
			set { oldCommandBuilder.QuoteSuffix = value; }
		}

		public new AseCommand GetInsertCommand()
		{
			return oldCommandBuilder.GetInsertCommand();
		}

		public new AseCommand GetUpdateCommand()
		{
			return oldCommandBuilder.GetUpdateCommand();
		}

		public new AseCommand GetDeleteCommand()
		{
			return oldCommandBuilder.GetDeleteCommand();
		}

		public override void RefreshSchema()
		{
			oldCommandBuilder.RefreshSchema();
			base.RefreshSchema();
		}

		/// <summary>
		/// The base class calls this with the new adapter when linking and with the current
		/// adapter when unlinking.
		/// </summary>
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			if (adapter == base.DataAdapter)
			{
				oldCommandBuilder.DataAdapter = null;
			}
			else
			{
				oldCommandBuilder.DataAdapter = (AseDataAdapter)adapter;
			}
		}

		// The generated commands name their parameters "@p1", "@p2", ... (1-based).
		protected override string GetParameterName(int parameterOrdinal)
		{
			return "@p" + parameterOrdinal.ToString();
		}

		protected override string GetParameterName(string parameterName)
		{
			return "@" + parameterName;
		}

		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			return "@p" + parameterOrdinal.ToString();
		}

		// The inner builder sets the parameter types itself.
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
		}
	}
}
