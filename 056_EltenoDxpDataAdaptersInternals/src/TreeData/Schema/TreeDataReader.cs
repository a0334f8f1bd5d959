using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// A data reader for a tree data source. It reads values from a data
    /// tree source to a data source that works with tables of strings.
    /// </summary>
    internal class TreeDataReader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TreeDataReader));

        /// <summary>
        /// Read data from a tree data source and to memory.
        /// </summary>
        /// <param name="primaryListNode">The primary table to read data from.</param>
        /// <param name="joinListNode">Another table to join into the primary table.</param>
        /// <param name="rootDataNode">The root data node of the data source to read data from.</param>
        public static List<IDictionary<string, string>> Read(ListNode primaryListNode, ListNode joinListNode, IDataTreeNode rootDataNode)
        {
            // The single join table is wrapped in a one-element array, so a null join node is
            // passed on as an element and not replaced by an empty collection.
            return Read(primaryListNode, new[] { joinListNode }, rootDataNode);
        }

        /// <summary>
        /// Read data from a tree data source and to memory.
        /// </summary>
        /// <param name="primaryListNode">The primary table to read data from.</param>
        /// <param name="joinListNodes">Other tables to join into the primary table.</param>
        /// <param name="rootDataNode">The root data node of the data source to read data from.</param>
        public static List<IDictionary<string, string>> Read(ListNode primaryListNode, IReadOnlyCollection<ListNode> joinListNodes, IDataTreeNode rootDataNode)
        {
            Logger.Debug("Reading data from a tree data source.");
            // A null join collection is treated as no joins, so each row then holds only the
            // primary table's columns.
            joinListNodes ??= Array.Empty<ListNode>();
            var tokens = rootDataNode.SelectChildren(primaryListNode.Path);
            var items = new List<IDictionary<string, string>>();
            // Every path and name computed inside this block is relative to the primary table, so
            // value paths resolve against each item token and not the document root.
            using (primaryListNode.SetAsContext())
            {
                foreach (var token in tokens)
                {
                    // Defined inside the loop so it captures the current item token; values for
                    // joined tables are still selected from that primary item.
                    void PopulateList(TreeNode node, IDictionary<string, string> values)
                    {
                        /*
                         * Structure table example:
                         * StructureNode
                         * -> ValueNode
                         * ---> ValueNode
                         */
                        if (node is ValueNode byValueNode)
                        {
                            Logger.TraceFormat("Add data from value node '{0}' ({1})", node.Name, node.FullyQualifiedName);
                            // Only the first match is used, and a missing node gives a null value,
                            // so absent fields still produce a key.
                            var value = token.SelectNodes(byValueNode.Path).FirstOrDefault()?.CastToString();
                            // Dictionary.Add throws on a duplicate key, so two value nodes with
                            // the same fully qualified name in one row fail the whole read.
                            values.Add(node.FullyQualifiedName, value);
                        }
                        else if (node is StructureNode structureNode)
                        {
                            foreach (var child in structureNode.Children)
                            {
                                PopulateList(child, values);
                            }
                        }
                    }

                    var values = new Dictionary<string, string>();
                    PopulateList(primaryListNode.ItemsNode, values);
                    foreach (var joinListNode in joinListNodes)
                    {
                        // The join context prefixes names and paths with ".." steps up to the
                        // common ancestor, so join columns get distinct keys and read from the
                        // parent item.
                        using (primaryListNode.ComputeAndSetJoinContext(joinListNode))
                        {
                            PopulateList(joinListNode.ItemsNode, values);
                        }
                    }
                    // One row per primary item; joined values are merged into that same row,
                    // giving a one-to-many flattening.
                    items.Add(values);
                }
            }
            return items;
        }
    }
}
