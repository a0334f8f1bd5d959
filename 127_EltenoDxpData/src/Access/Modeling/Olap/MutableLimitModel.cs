/*
 * The editable counterpart of LimitModel, whose Nodes dictionary can be changed freely. The copy
 * constructor clones every tree branch node by node, so the copy can be edited without touching
 * the source. AsImmutable wraps the current dictionary in a new LimitModel.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;



namespace Elteno.Dxp.Data.Access.Modeling.Olap
{
    internal class MutableLimitModel
    {
        public MutableLimitModel()
        {
            this.Nodes = new Dictionary<string, DataHierarchyNode>();
        }

        public MutableLimitModel(MutableLimitModel exp)
        {
            // A null source gives an empty model.
            var clone = new Dictionary<string, DataHierarchyNode>();

            if (exp != null)
            {
                foreach (KeyValuePair<string, DataHierarchyNode> node in exp.Nodes)
                {
                    DataHierarchyNode originalRoot;
                    // CloneBranch copies the tree, using CreateShallowDataCopy for each node.
                    DataHierarchyNode root = HierarchyNodeTraverser.CloneBranch(node.Value, out originalRoot, n => n.CreateShallowDataCopy());
                    clone[node.Key] = root;
                }
            }

            this.Nodes = clone;
        }

        public IDictionary<string, DataHierarchyNode> Nodes { get; private set; }

        /// <summary>
        /// Converts the <see cref="MutableLimitModel"/> to a <see cref="LimitModel"/>.
        /// </summary>
        /// <returns>The immutable representation of the <see cref="MutableLimitModel"/>.</returns>
        public LimitModel AsImmutable()
        {
            return new LimitModel(this.Nodes);
        }
    }
}
