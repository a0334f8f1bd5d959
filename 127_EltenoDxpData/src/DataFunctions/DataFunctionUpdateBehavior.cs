using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Defines the update behavior for data functions
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
    public enum DataFunctionUpdateBehavior
    {
        /// <summary>
        /// The database will be automatically updated when the input to the function
        /// is updated
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
        Automatic,
        /// <summary>
        /// The database will first be updated when the user asks to update. Or when
        /// the server reopens the analysis
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
        Manual
    }
}
