/*
 * Holds an axis name and a number of levels to include for a subtotal. Both are stored as given,
 * with no check for null or negative values.
 */
namespace Elteno.Dxp.Data.Visuals
{
    internal class PlotDataSubTotalDefinition
    {
        private readonly string axisName;
        private readonly int levelsToInclude;

        public PlotDataSubTotalDefinition(string axisName, int levelsToInclude)
        {
            this.axisName = axisName;
            this.levelsToInclude = levelsToInclude;
        }

        public string AxisName
        {
            get { return this.axisName; }
        }

        public int LevelsToInclude
        {
            get { return this.levelsToInclude; }
        }
    }
}
