/*
 * Sets gaps on a target node from a CategoryMapper and gives a trigger for that target's gaps.
 */
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
    internal interface IPlotHierarchyGapProvider
    {
        void SetGaps(DocumentNode target, CategoryMapper rowMapper);
        Trigger GetGapsTrigger(DocumentNode target);
    }
}
