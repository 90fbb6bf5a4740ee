/*
 * Wraps the adapter's RowUpdated event data so handlers get the command typed as AseCommand.
 * Everything else comes from RowUpdatedEventArgs, which receives all four constructor arguments
 * unchanged.
 */
using System.Data;
using System.Data.Common;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Provides data for the AseDataAdapter.RowUpdated event.
    /// </summary>
    public sealed class AseRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the AseRowUpdatedEventArgs class.
        /// </summary>
        /// <param name="row">The DataRow sent through an Update.</param>
        /// <param name="command">The AseCommand executed when Update is issued.</param>
        /// <param name="statementType">The type of SQL executed.</param>
        /// <param name="tableMapping">
        /// The DataTableMapping sent through an Update.
        /// </param>
        public AseRowUpdatedEventArgs(DataRow row, IDbCommand command,
    		StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping)
        {
        }

        /// <summary>
        /// The AseCommand executed when Update is called.
        /// </summary>
        public AseCommand Command
        {
            // Casts the stored command back to AseCommand. If the event was raised with a
            // different IDbCommand type, the cast throws InvalidCastException; a null command
            // returns null.
            get { return (AseCommand)base.Command; }
        }
    }
}
