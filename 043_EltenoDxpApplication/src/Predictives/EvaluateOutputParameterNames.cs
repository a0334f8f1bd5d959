using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Output parameter names for prediction of a linear model object.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EvaluateOutputParameterNames
    {
        /// <summary>
        /// Gets the name of the "evalSummaryTable" output data function parameter
        /// </summary>
        public static string EvaluationSummary
        {
            // These strings must equal the output names declared by the evaluating data function.
            get { return "evalSummaryTable"; }
        }

        /// <summary>
        /// Gets the name of the "evalConfusionMatrix" output data function parameter
        /// </summary>
        public static string ConfusionMatrix
        {
            get { return "evalConfusionMatrix"; }
        }

        /// <summary>
        /// Gets the name of the "evalHtmlConfusionMatrix" output data function parameter
        /// </summary>
        public static string ConfusionMatrixHtml
        {
            // HTML form of the same confusion matrix.
            get { return "evalHtmlConfusionMatrix"; }
        }

        /// <summary>
        /// Gets the name of the "evalPlotDesc" output data function parameter
        /// </summary>
        public static string PlotDescription
        {
            // Plot descriptions and data feed the diagnostic plots that are offered after
            // evaluation.
            get { return "evalPlotDesc"; }
        }

        /// <summary>
        /// Gets the name of the "evalPlotData" output data function parameter
        /// </summary>
        public static string PlotData
        {
            get { return "evalPlotData"; }
        }
    }
}
