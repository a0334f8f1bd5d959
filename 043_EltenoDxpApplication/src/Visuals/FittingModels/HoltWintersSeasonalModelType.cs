using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// The type of the Holt-Winters seasonal model.
    /// </summary>
    [Serializable]
    [PersistenceVersion(13, 0)]
    [ApiVersion("6.0.0")]
    public enum HoltWintersSeasonalModelType
    {
        /// <summary>
        /// The seasonal model is additive.
        /// </summary>
        [ApiVersion("6.0.0")]
        Additive,

        /// <summary>
        /// The seasonal model is multiplicative.
        /// </summary>
        [ApiVersion("6.0.0")]
        Multiplicative,
    }
}
