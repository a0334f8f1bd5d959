using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.ColorBy;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Coloring {
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

    /// <summary>
    /// This class is not indended for use outside this assembly, this API can change without notice.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class TabularControlHelper {
        /// <summary>
        /// Get the id of the next or previous coloring after the currently selected one.
        /// </summary>
        internal static Coloring GetSelectionReplacement(TreeNode currentNode, TreeNodeCollection nodes) {
            // With zero or one node there is no neighbour to select, so null is returned rather
            // than falling through to an index of -1.
            if (nodes.Count <= 1) {
                return null;
            }
            var index = nodes.IndexOf(currentNode);
            var indexAfter = index + 1;
            // Prefer the node after the current one; only when the current node is last does the
            // previous one take its place. For example, removing index 2 of 3 selects index 1.
            if (indexAfter <= nodes.Count - 1) {
                // The result is null when the neighbour's Tag is not a Coloring, so callers must
                // handle null even when nodes exist.
                return nodes[indexAfter].Tag as Coloring;
            } else {
                return nodes[index - 1].Tag as Coloring;
            }
        }

        /// <summary>
        /// Saves the ids for all groupings
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        internal static IList<Guid> SaveGroupings(TreeNodeCollection nodes) {
            // Only nodes whose Tag is a Coloring contribute an id; other nodes are skipped, so the
            // list can be shorter than the node count.
            List<Guid> oldGroupings = new List<Guid>();
            foreach (TreeNode node in nodes) {
                Coloring soloGrouping = node.Tag as Coloring;
                if (soloGrouping != null) {
                    oldGroupings.Add(soloGrouping.Id);
                }
            }
            return oldGroupings;
        }

        /// <summary>
        /// Find our any new nodes by comparing the new node collection to the old one.
        /// (Used after adding a grouping to the visual)
        /// </summary>
        /// <param name="oldGroupings"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        internal static Coloring GetFirstNewGrouping(IList<Guid> oldGroupings, TreeNodeCollection nodes) {
            // Nodes are checked in collection order, so if several colorings were added, only the
            // first one in tree order is returned.
            foreach (TreeNode node in nodes) {
                Coloring soloGrouping = node.Tag as Coloring;
                if (soloGrouping != null) {
                    // List.Contains is a linear scan, so the check is quadratic in the node count.
                    if (!oldGroupings.Contains(soloGrouping.Id)) {
                        return soloGrouping;
                    }
                }
            }
            return null;
        }
    }
}
