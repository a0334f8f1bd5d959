using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// Internal interface that an object has implement in order to host <see cref="IMiniatureVisualizationLayoutElement"/> objects.
    /// If the host itself needs to be a <see cref="IMiniatureVisualizationLayoutElement"/>, a separate
    /// object must be used as an intermediary.
    /// </summary>
    internal interface IMiniatureVisualizationHost
    {
        /// <summary>
        /// The Row Axis expression
        /// </summary>
        string RowAxisExpression { get; }

        /// <summary>
        /// If color by marking column should be applied, false otherwise.
        /// </summary>
        bool UseSeparateColorForMarkedItems { get; }

        /// <summary>
        /// A reference to the DataTable
        /// </summary>
        DataTable DataTableReference { get; }

        /// <summary>
        /// A reference to the marking
        /// </summary>
        DataMarkingSelection MarkingReference { get; }

        /// <summary>
        /// The data used to build the visualization
        /// </summary>
        VisualizationData VisualizationData { get; }

        /// <summary>
        /// True when the row axis expression is evaluated on filtered rows rather than on all rows.
        /// </summary>
        bool HasRowAxisEvaluatedAfterFiltering { get; }

        /// <summary>
        /// Triggers returned below let hosted elements react separately to property, data table and
        /// marking changes.
        /// </summary>
        string GetId();
        Trigger GetPropertiesTrigger();
        Trigger GetDataTableReferenceTrigger();
        Trigger GetMarkingReferenceTrigger();
    }
}
