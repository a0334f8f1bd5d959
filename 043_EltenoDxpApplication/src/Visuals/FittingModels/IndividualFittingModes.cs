using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Options for creating individual curves.
    /// </summary>
    [Flags]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public enum IndividualFittingModes
    {
        /// <summary>
        /// Create the same curve for all.
        /// </summary>
        [ApiVersion("2.1.0")]
        None = 0,

        /// <summary>
        /// Use different curves for different colors.
        /// </summary>
        [ApiVersion("2.1.0")]
        Color = 1,

        /// <summary>
        /// Use different curves for different trellis panels.
        /// </summary>
        [ApiVersion("2.1.0")]
        Trellis = 2,

        /// <summary>
        /// Use different curves for different shapes.
        /// </summary>
        [ApiVersion("2.1.0")]
        Shape = 4,

        /// <summary>
        /// Use different curves for different lines.
        /// </summary>
        [ApiVersion("2.1.0")]
        Line = 8
    }
}
