using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// The context in which <see cref="MiniatureVisualization"/> actions takes place.
    /// </summary>
    [ApiVersion("4.0.0")]
    public sealed class MiniatureVisualizationActionContext : PlotActionContext
    {
        /// <summary>
        /// Path values of the clicked item as passed in by PerformAction; the list is held by
        /// reference, not copied.
        /// </summary>
        private readonly IList<object> hierarchyPathValues;
        private readonly object value;
        private readonly MiniatureVisualization visualization;

        internal MiniatureVisualizationActionContext(MiniatureVisualization visualization,
            IList<object> hierarchyPathValues, object value)
        {
            this.visualization = visualization;
            this.hierarchyPathValues = hierarchyPathValues;
            this.value = value;
        }

        /// <summary>
        /// Gets the hierarchy values of the item that was performed on.
        /// </summary>
        public IList<object> HierarchyPathValues
        {
            [ApiVersion("4.0.0")]
            get => hierarchyPathValues;
        }

        /// <summary>
        /// Gets the value of the item that was performed on.
        /// </summary>
        public object Value
        {
            [ApiVersion("4.0.0")]
            get => value;
        }

        /// <summary>
        /// Gets the visualization of which an item was performed on.
        /// </summary>
        public MiniatureVisualization Visualization
        {
            [ApiVersion("4.0.0")]
            get => visualization;
        }

        /// <summary>
        /// The action log names the miniature's type as the origin of the action.
        /// </summary>
        internal override string ActionLogOrigin => Visualization.TypeId.DisplayName;
    }
}
