/*
 * Holds a chosen recommendation path and whether further drilling is possible; CreateDrillDown
 * starts a fresh level-0 DrillDown walking that path within the given recommendation window.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    internal class DrillDownInfo
    {
        private readonly bool canDrill;
        private readonly int[] drillDownPath;

        internal DrillDownInfo(bool canDrill, int[] drillDownPath)
        {
            this.canDrill = canDrill;
            this.drillDownPath = drillDownPath;
        }

        internal int[] DrillDownPath
        {
            get { return drillDownPath; }
        }

        internal bool CanDrill
        {
            get { return canDrill; }
        }

        internal DrillDown CreateDrillDown(int startIndex, int noOfPlots)
        {
            return DrillDown.Create(drillDownPath, startIndex, noOfPlots);
        }
    }
}
