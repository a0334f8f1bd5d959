/*
 * Declares the contract for a node in a data tree. Each node enumerates its child nodes, knows its
 * root, parent, siblings and DataTreePath, and offers navigation, path-based selection, in-place
 * edits and typed reads.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree
{
    using System;
    using System.Collections.Generic;

    public interface IDataTreeNode : IEnumerable<IDataTreeNode>
    {
        IDataTreeNode Root { get; }

        DataTreeNodeType Type { get; }

        bool HasValues { get; }

        /// <summary>
        /// NextNode and PreviousNode have setters, while Root, Parent and Path are read-only.
        /// </summary>
        IDataTreeNode NextNode { get; set; }

        IDataTreeNode PreviousNode { get; set; }

        IDataTreeNode Parent { get; }

        DataTreePath Path { get; }

        /// <summary>
        /// Children can be reached by string key or by integer index, and both indexers also have
        /// setters.
        /// </summary>
        IDataTreeNode this[string key] { get; set; }

        IDataTreeNode this[int index] { get; set; }

        IEnumerable<IDataTreeNode> SelectChildren(DataTreePath relativePath);

        bool DeepEquals(IDataTreeNode t1, IDataTreeNode t2);

        void AddAfterSelf(object content);

        void AddBeforeSelf(object content);

        IEnumerable<IDataTreeNode> Ancestors();

        IEnumerable<IDataTreeNode> AncestorsAndSelf();

        IEnumerable<IDataTreeNode> AfterSelf();

        IEnumerable<IDataTreeNode> BeforeSelf();

        void Remove();

        void Replace(IDataTreeNode value);

        IDataTreeNode SelectNode(DataTreePath path);

        IDataTreeNode SelectNode(DataTreePath path, bool throwIfNoMatch);

        IEnumerable<IDataTreeNode> SelectNodes(DataTreePath path);

        IEnumerable<IDataTreeNode> SelectNodes(DataTreePath path, bool throwIfNoMatch);

        int? CastToInt();

        float? CastToFloat();

        string CastToString();

        bool? CastToBool();
    }
}
