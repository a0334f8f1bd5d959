using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Internal output column names for result of evaluating a fit linear model.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EvaluateOutputEvaluationSummaryColumnNames
    {
        /// <summary>
        /// Gets the name of the "labels" output column of the "evalSummaryTable" output data function parameter
        /// </summary>
        public static string Labels
        {
            // Column names inside the evalSummaryTable output; they must match what the data
            // function returns.
            get { return "labels"; }
        }

        /// <summary>
        /// Gets the name of the "values" output column of the "evalSummaryTable" output data function parameter
        /// </summary>
        public static string Values
        {
            get { return "values"; }
        }
    }
}
