using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Predictives
{
    /// <summary>
    /// Default modeling methods depend on the selected modeling type.
    /// </summary>
    [Serializable]
    [PersistenceVersion(11, 0)]
    internal enum ModelingMethod
    {
        /// <summary>
        /// Linear regression
        /// </summary>
        [LocalizableDescription("PredictiveModelingMethod_LinearRegression")]
        LinearRegression,

        /// <summary>
        /// Regression tree
        /// </summary>
        [LocalizableDescription("PredictiveModelingMethod_RegressionTree")]
        RegressionTree,

        /// <summary>
        /// Logistic regression.
        /// </summary>
        [LocalizableDescription("PredictiveModelingMethod_LogisticRegression")]
        LogisticRegression,

        /// <summary>
        /// Classification tree
        /// </summary>
        [LocalizableDescription("PredictiveModelingMethod_ClassificationTree")]
        ClassificationTree
    }
}
