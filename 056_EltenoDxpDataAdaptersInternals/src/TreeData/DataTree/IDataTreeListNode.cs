namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree
{
    using System.Collections.Generic;

    /// <summary>
    /// A list node. Adds <see cref="Count"/> and <see cref="Children"/>.
    /// </summary>
    public interface IDataTreeListNode : IDataTreeNode, IEnumerable<IDataTreeNode>
    {
        /// <summary>
        /// Gets the number of children, may be <c>0</c>.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets all children. Mirrors the interface of a <see cref="Dictionary{T,T}.KeyCollection"/> and <see cref="Dictionary{T,T}.ValueCollection"/>.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IDataTreeNode> Children();
    }
}
