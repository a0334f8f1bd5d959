/*
 * Contract that loads data into a given DataHierarchyNode under a CancellationToken and exposes
 * the CurrentData node.
 */
using System.Threading;
using Elteno.Dxp.Data.Access.Modeling.Olap;

namespace Elteno.Dxp.Data.Access
{
    internal interface IHierarchyLoader
    {
        DataHierarchyNode CurrentData { get; }

        void LoadData(DataHierarchyNode node, CancellationToken cancellation);
    }
}
