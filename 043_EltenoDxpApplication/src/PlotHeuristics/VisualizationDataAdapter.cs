/*
 * Wraps a VisualizationData so callers can read and replace its data table reference through
 * IVisualizationDataAdapter. Both get and set pass straight through to the wrapped object; the
 * adapter holds no state of its own.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class VisualizationDataAdapter : IVisualizationDataAdapter
    {
        private readonly VisualizationData data;

        public VisualizationDataAdapter(VisualizationData data)
        {
            this.data = data;
        }

        #region IVisualizationDataAdapter Members        
        /// <inheritdoc/>
        public DataTable DataTableReference
        {
            get
            {
                return this.data.DataTableReference;
            }
            set
            {
                this.data.DataTableReference = value;
            }
        }
        #endregion
    }
}
