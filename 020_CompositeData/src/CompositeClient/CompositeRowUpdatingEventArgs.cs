using System.Data;
using System.Data.Common;

namespace Composite.Data.CompositeClient;

/// <summary>
/// Event data of CompositeDataAdapter.RowUpdating, raised before a row is sent to the server.
/// </summary>
public sealed class CompositeRowUpdatingEventArgs : RowUpdatingEventArgs
{
    public CompositeRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
        : base(row, command, statementType, tableMapping)
    {
    }

    /// <summary>
    /// The command that will be executed for the row.
    /// </summary>
    public new CompositeCommand Command
    {
        get { return (CompositeCommand) base.Command; }
        set { base.Command = value; }
    }
}
