using Elteno.Dxp.Application.Visuals.Components;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Common interface for both Scatter Plot and Plot 2D. Provides access to common properties and methods for layering visualizations.
    /// </summary>
    internal interface ILayeredVisualization
    {
        /// <summary>
        /// Gets a reference to the table that is shown in the visualization.
        /// </summary>
        DataTable ActiveDataTableReference { get; }
        /// <summary>
        /// Gets a reference to the marking that is shown in the visualization.
        /// </summary>
        DataMarkingSelection ActiveMarkingReference { get; }
        /// <summary>
        /// Highlights a pickresult
        /// </summary>
        /// <param name="markable"><see cref="PickResult"/> object to highlight</param>
        void HighlightObject(PickResult markable);
        /// <summary>
        /// Mark the specified <see cref="Components.Plot2dMarkInfo"/>, the selection will be performed
        /// as the operation as specified.
        /// </summary>
        /// <param name="markable">The <see cref="Components.Plot2dMarkInfo"/> object to mark</param>
        /// <param name="markMode">The operation to perform</param>
        void MarkObject(Plot2dMarkInfo markable, DataSelectionOperation markMode);
        /// <summary>
        /// Perform marking based on the <see cref="PickResult"/> and the operation specified.
        /// </summary>
        /// <param name="markable">The object to mark</param>
        /// <param name="operation">The selection operation to perform</param>
        void MarkObject(PickResult markable, DataSelectionOperation operation);
        /// <summary>
        /// Gets the <see cref="Visualization"/>
        /// </summary>
        Visualization GetInteractiveVisualization();
        /// <summary>
        /// Get a <see cref="Visualization"/> for showing properties in the web properties page.
        /// </summary>
        Visualization GetSingleVisualizationForWebPropertyPage();
        /// <summary>
        /// Get the <see cref="TrellisVisualization"/>
        /// </summary>
        TrellisVisualization GetTrellisVisualization();
        /// <summary>
        /// Creates a trigger that triggers when the trellis visualization changes
        /// </summary>
        /// <param name="declarer">Trigger action</param>
        /// <returns>A trigger</returns>
        Trigger CreateTrellisVisualizationChangedTrigger(ReferenceTriggerDeclarer<TrellisVisualization> declarer);
        /// <summary>
        /// Gets the <see cref="Visualization"/>s
        /// </summary>
        /// <returns><see cref="Visualization"/>s</returns>
        IEnumerable<Visualization> GetVisualizations();
    }
}
