using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Internal output column names for result of building a linear model.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PredictiveModelingOutputModelSummaryColumnNames
    {
        /// <summary>
        /// Gets the name of the "labels" output column of the "fitSummaryTable" output data function parameter
        /// </summary>
        public static string Labels
        {
            // Column names inside fitSummaryTable; they must match the data function output.
            get { return "labels"; }
        }

        /// <summary>
        /// Gets the name of the "values" output column of the "fitSummaryTable" output data function parameter
        /// </summary>
        public static string Values
        {
            get { return "values"; }
        }
    }
}
