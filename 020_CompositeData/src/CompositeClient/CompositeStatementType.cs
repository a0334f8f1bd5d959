namespace Composite.Data.CompositeClient;

/// <summary>
/// Kinds of statement: plain, prepared, or callable.
/// </summary>
internal enum CompositeStatementType
{
    /// <summary>
    /// Composite statement.
    /// </summary>
    Statement,

    /// <summary>
    /// Composite Prepared statement.
    /// </summary>
    PreparedStatement,

    /// <summary>
    /// Composite Callable statement.
    /// </summary>
    CallableStatement
}
