using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.Components;

/// <summary>
/// Adapts a <see cref="DataNodeCollection"/> to an <see cref="IIndexable&lt;String&gt;"/>, the formatted value of the <see cref="DataNodeCollection"/> is used as value in the <see cref="IIndexable&lt;String&gt;"/>.
/// </summary>
[DoNotUseOutsideAssembly]
internal class DataNodeCollectionStringListAdapter : IIndexable<string>
{
    /// <summary>
    /// Held by reference and read on every access, so Count and the indexer follow any later
    /// changes to the collection.
    /// </summary>
    private readonly DataNodeCollection nodes;

    /// <summary>
    /// Creates a <see cref="DataNodeCollectionStringListAdapter"/> from a <see cref="DataNodeCollection"/>, the formatted value of the <see cref="DataNodeCollection"/> is used as value in the <see cref="IIndexable&lt;String&gt;"/>.
    /// </summary>
    /// <param name="nodes">The <see cref="DataNodeCollection"/> to adapt.</param>
    public DataNodeCollectionStringListAdapter(DataNodeCollection nodes)
    {
        // The collection is stored as given; no copy is taken.
        this.nodes = nodes;
    }

    /// <summary>
    /// Gets the number of elements in the collection.
    /// </summary>
    public int Count { get { return nodes.Count; } }

    /// <summary>
    /// Gets the element at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the element to get.</param>
    /// <returns>The element at the specified index.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than 0 or index is equal to or greater than <see cref="Count"/>.</exception>
    public string this[int index] { get { return nodes.GetFormattedNode(index); } }
}
