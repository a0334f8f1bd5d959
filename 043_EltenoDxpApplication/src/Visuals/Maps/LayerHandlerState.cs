namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Defines whether a LayerHandler is expanded in the UI.
    /// </summary>
    [Serializable]
    [PersistenceVersion(36, 0)]
    [ApiVersion("10.3.0")]
    public enum LayerHandlerState
    {
        /// <summary>
        /// Collapses a LayerHandler
        /// </summary>
        [ApiVersion("10.3.0")]
        Collapsed,

        /// <summary>
        /// Expands a LayerHandler
        /// </summary>
        [ApiVersion("10.3.0")]
        Expanded
    }
}
