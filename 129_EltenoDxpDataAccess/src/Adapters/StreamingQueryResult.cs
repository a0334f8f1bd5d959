using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// The result object for a streaming query.
/// </summary>
[DataAccessApi]
public abstract class StreamingQueryResult
{
    /// <summary>
    /// Starts at one for the creator's reference; IncRef and DecRef adjust it, and resources are
    /// released when it falls to zero.
    /// </summary>
    private int refCount;

    /// <summary>
    /// Creates a new instance of the <see cref="StreamingQueryResult"/> class.
    /// </summary>
    protected StreamingQueryResult()
    {
        // On a new object the field is zero, so this sets it to one with an atomic write.
        Interlocked.CompareExchange(ref this.refCount, 1, 0);
    }

    /// <summary>
    /// An atomic read: compare-and-swap with equal values never changes the field, but always
    /// returns its current value.
    /// </summary>
    internal int RefCount => Interlocked.CompareExchange(ref this.refCount, 0, 0);

    /// <summary>
    /// Writes the result to a <see cref="QueryResultWriter"/> instance.
    /// </summary>
    /// <remarks>
    /// Prefer <see cref="TryWriteResultDirect(QueryResultWriter2, CancellationToken, out DataAdapterMethodError)"/> over this API unless you have a specific reason to use this method.
    /// </remarks>
    /// <param name="resultWriter">The writer.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>An error, or <c>null</c> if the write is successful.</returns>
    public abstract DataAdapterMethodError? WriteResult(QueryResultWriter resultWriter, CancellationToken cancellationToken);

    /// <summary>
    /// Writes the result to a <see cref="QueryResultWriter2"/> instance.
    /// </summary>
    /// <remarks>
    /// Only override if supported by the analysis and client.
    /// </remarks>
    /// <param name="resultWriter">The result writer.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="error">An error, or <c>null</c> if the write is successful.</param>
    /// <returns><c>true</c> if result was written, <c>false</c> otherwise.</returns>
    public virtual bool TryWriteResultDirect(
        QueryResultWriter2 resultWriter,
        CancellationToken cancellationToken,
        out DataAdapterMethodError? error)
    {
        // The default means "direct writing not supported", and callers are then expected to use
        // WriteResult.
        error = null;
        return false;
    }

    /// <summary>
    /// This method should be overridden by a StreamingQueryResult implementation if
    /// it needs to release any unmanaged resources, such as buffered results or files.
    ///
    /// This method will be called by the abstract layer when the last reference to
    /// this StreamingQueryResult is lost, which may occur in any thread. Note that this
    /// may or may not be the thread which the result has been allocated in, and the
    /// method should not rely on this to be the case.
    /// </summary>
    protected virtual void ReleaseResources()
    {
    }

    internal void IncRef()
    {
        Interlocked.Increment(ref this.refCount);
    }

    internal void DecRef()
    {
        // Only the caller whose decrement reaches zero releases resources, so they are released
        // once even when references drop on different threads.
        if (Interlocked.Decrement(ref this.refCount) == 0)
        {
            this.ReleaseResources();
        }
    }
}
