/*
 * Gives RowUpdating handlers the command as AseCommand, hiding the base Command property with new
 * so it can be both read and replaced. The row, statement type and mapping come from
 * RowUpdatingEventArgs.
 */
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// 
    /// Provides data for the AseDataAdapter.RowUpdating event.
    /// </summary>
	public sealed class AseRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the AseRowUpdatingEventArgs class.
        /// </summary>
        /// <param name="row">The DataRow sent through an Update.</param>
        /// <param name="command">The AseCommand executed when Update is issued.</param>
        /// <param name="statementType">The type of SQL executed.</param>
        /// <param name="tableMapping">
        /// The DataTableMapping sent through an Update.
        /// </param>
        public AseRowUpdatingEventArgs(DataRow row, IDbCommand command,
            StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        /// <summary>
        /// The AseCommand executed when Update is called.
        /// </summary>
        new public AseCommand Command
        {
            // Throws InvalidCastException if the base holds a command that is not an AseCommand;
            // null passes through.
            get { return (AseCommand)base.Command; }
            // Writes through to the base property, so the base Command and this one always hold
            // the same object.
            set { base.Command = value; }
        }
    }
}
