using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// A callback object for a streaming query.
/// </summary>
[DataAccessApi]
public abstract class StreamingQueryCallback
{
    /// <summary>
    /// Called by a streaming query when <see cref="DataAdapter.OnExecuteQueryStreaming"/> has produced results.
    /// </summary>
    /// <param name="streamingQueryResult">The result.</param>
    [DataAccessApi]
    public abstract void OnDataAvailable(StreamingQueryResult streamingQueryResult);

    /// <summary>
    /// Called by a streaming query when it has been closed by an external query.
    /// </summary>
    /// <see cref="DataAdapter.CreateExternalQuery"/>
    [DataAccessApi]
    public virtual void OnExternalQueryClosed()
    {
    }
}
