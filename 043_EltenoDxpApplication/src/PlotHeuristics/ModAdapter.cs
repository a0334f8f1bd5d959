namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System.Linq;
    using Elteno.Dxp.Application.Mods;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Adapter for the IModAdapter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ModAdapter : VisualizationAdapter, IModAdapter<Visualization>
    {
        private readonly ModVisualization visual;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModAdapter"/> class. 
        /// </summary>
        /// <param name="visual">The mod visualization.</param>
        public ModAdapter(ModVisualization visual)
            : base(visual)
        {
            this.visual = visual;
        }

        /// <summary>
        /// Gets one of the available <see cref="IDataAxis"/> from the visual.
        /// </summary>
        /// <param name="axisName">Name of the axis.</param>
        /// <returns>The axis or <c>null</c> if not found.</returns>
        public IAxisAdapter GetAxis(string axisName)
        {
            // Axes are matched by exact name. An axis that is found but is not an Axis gives null,
            // the same as no axis found.
            var axis = this.visual.GetAxes().FirstOrDefault(a => a.Name == axisName) as Axis;
            if (axis != null)
            {
                return new AxisAdapter(axis);
            }

            return null;
        }

        /// <summary>
        /// Gets the color axis. Returns <c>null</c> if the visual does not have a color axis.
        /// </summary>
        public IColorAxisAdapter ColorAxis
        {
            get
            {
                // A new adapter is created on every read, so two reads never return the same
                // instance.
                return this.visual.ColorAxis == null ? null : new ColorAxisAdapter(this.visual.ColorAxis);
            }
        }
    }
}
