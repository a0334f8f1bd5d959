namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Defines interaction modes for the map visualization.
    /// </summary>
    [Serializable]
    [PersistenceVersion(14, 0)]
    [ApiVersion("6.5.0")]
    public enum InteractionMode
    {
        /// <summary>
        /// The default mode of interaction.
        /// </summary>
        [ApiVersion("6.5.0")]
        Default = 0,

        /// <summary>
        /// The panning interaction mode.
        /// </summary>
        [ApiVersion("6.5.0")]
        Panning = 1
    }
}
