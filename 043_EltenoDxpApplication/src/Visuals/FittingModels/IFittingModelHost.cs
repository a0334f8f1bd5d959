using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{

    /// <summary>
    /// Interfaces implemented by a model host.
    /// </summary>
    internal interface IFittingModelHost
    {
        /// <summary>
        /// Gets the fitting model collection in the host.
        /// </summary>
        FittingModelCollection FittingModels { get; }

        /// <summary>
        /// Gets the X-axis the fitting models gets drawn against.
        /// </summary>
        ScaleAxis XAxis { get; }

        /// <summary>
        /// Gets the Y-axis the fitting models gets drawn against.
        /// </summary>
        ScaleAxis YAxis { get; }

        /// <summary>
        /// Gets the color axis.
        /// </summary>
        ColorAxis ColorAxis { get; }

        /// <summary>
        /// Gets the shape axis.
        /// </summary>
        ShapeAxis ShapeAxis { get; }

        /// <summary>
        /// Gets the trellis.
        /// </summary>
        Trellis Trellis { get; }

        /// <summary>
        /// Gets the list of line features. This means, for line chart, all the lines
        /// in the chart. And for scatter chart, all lines displayed.
        /// </summary>
        IEnumerable<string> LineFeatures { get; }

        /// <summary>
        /// Gets a value indicating whether the display is transposed or not.
        /// </summary>
        bool IsTransposed { get; }
    }
}
