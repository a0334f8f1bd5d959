using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataOperations
{
    /// <summary>
    /// Defines the data loading behaviors for an analysis opened in a Web Player
    /// </summary>
    [Serializable]
    [PersistenceVersion(31, 0)]
    [PersistenceCompatibilityTypeAdded(31, 0)]
    [Elteno.Dxp.Internal.ApiVersion("7.10.0")]
    public enum DataLoadingBehavior
    {
        /// <summary>
        /// An analysis is loaded as if is always opens data connections and executes data functions to fetch new data.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("7.10.0")]
        AlwaysNewData,

        /// <summary>
        /// An analysis is loaded using fresh data, but the Web Player may default to stored information
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("7.10.0")]
        NewDataWhenPossible,

        /// <summary>
        /// An analysis is loaded using stored data. This only matters when the analysis is loaded in a Web Player and always works as if is always opens data connections and executes data functions to fetch new data unless updated otherwise.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("7.10.0")]
        StoredData,

        /// <summary>
        /// Added in the same version as the other values, without a summary; per its name it is
        /// used where the loading behavior does not apply.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("7.10.0")]
        NotApplicable
    }
}
