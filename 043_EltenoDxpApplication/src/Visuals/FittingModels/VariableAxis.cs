using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// The variable axis when fitting a curve.
    /// </summary>
    [Serializable]
    [ApiVersion("2.1.0")]
    [PersistenceVersion(3, 0)]
    public enum VariableAxis
    {
        /// <summary>
        /// No axis is the variable axis. This means "constant";
        /// the dependent variable is constant no matter the independent variable.
        /// </summary>
        [ApiVersion("2.1.0")]
        None = 0,

        /// <summary>
        /// The X-axis is the variable axis.
        /// </summary>
        [ApiVersion("2.1.0")]
        X = 1,

        /// <summary>
        /// The Y-axis is the variable axis.
        /// </summary>
        [ApiVersion("2.1.0")]
        Y = 2
    }
}
