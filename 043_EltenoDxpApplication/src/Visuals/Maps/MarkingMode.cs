namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Defines marking modes for the map visualization.
    /// </summary>
    [Serializable]
    [PersistenceVersion(25, 0)]
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [ApiVersion("7.6.0")]
    public enum MarkingMode
    {
        /// <summary>
        /// Mark by rectangle.
        /// </summary>
        [ApiVersion("7.6.0")]
        Rectangle,

        /// <summary>
        /// Mark by lasso.
        /// </summary>
        [ApiVersion("7.6.0")]
        Lasso,

        /// <summary>
        /// Mark by circle.
        /// </summary>
        [ApiVersion("7.6.0")]
        Circle
    }
}
