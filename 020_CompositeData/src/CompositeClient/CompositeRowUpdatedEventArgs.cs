using System.Data;
using System.Data.Common;

namespace Composite.Data.CompositeClient;

/// <summary>
/// Event data of CompositeDataAdapter.RowUpdated, raised after a row has been sent to the server.
/// </summary>
public sealed class CompositeRowUpdatedEventArgs : RowUpdatedEventArgs
{
    public CompositeRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        : base(row, command, statementType, tableMapping)
    {
    }

    /// <summary>
    /// The command that was executed for the row.
    /// </summary>
    public new CompositeCommand Command
    {
        get { return (CompositeCommand) base.Command; }
    }
}
