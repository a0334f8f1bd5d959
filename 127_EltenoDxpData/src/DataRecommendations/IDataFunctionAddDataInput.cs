using System.Collections.Generic;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;

namespace Elteno.Dxp.Data.DataRecommendations
{
    /// <summary>
    /// Input for recommending how to add data function results.
    /// </summary>
    internal interface IDataFunctionAddDataInput
    {
        /// <summary>
        /// The data function implementation whose output is added.
        /// </summary>
        DataFunctionImpl Implementation { get; }

        /// <summary>
        /// The output specification
        /// </summary>
        OutputParameter OutputParameter { get; }

        /// <summary>
        /// Run automatically before each reset or only manually?
        /// </summary>
        bool UpdateAutomatically { get; }
        /// <summary>
        /// Drops the given output parameters from this input so they are not added.
        /// </summary>
        void RemoveExcludedParameters(IEnumerable<OutputParameter> excludedParameters);
    }
}
