using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Parameter names for predicting new values for a model.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class InsertPredictedInputParameterNames
    {
        /// <summary>
        /// Gets the name of the "modelObj" input data function parameter
        /// </summary>
        public static string LinearModelObject
        {
            // These strings must equal the parameter names declared by the prediction data
            // function.
            get { return "modelObj"; }
        }

        /// <summary>
        /// Gets the name of the "newdata" input data function parameter.
        /// </summary>
        public static string MatchedDataTable
        {
            get { return "newdata"; }
        }

        /// <summary>
        /// Gets the name of the "origPredNames" input data function parameter.
        /// </summary>
        public static string OriginalPredictorColumnNames
        {
            get { return "origPredNames"; }
        }

        /// <summary>
        /// Gets the name of the "newPredNames" input data function parameter.
        /// </summary>
        public static string MatchedPredictorColumnNames
        {
            get { return "newPredNames"; }
        }

        /// <summary>
        /// Gets the name of the "nameRowIndex" input data function parameter.
        /// </summary>
        public static string NameRowIndex
        {
            get { return "nameRowIndex"; }
        }
    }
}
