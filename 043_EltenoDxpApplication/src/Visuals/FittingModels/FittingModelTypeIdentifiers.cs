using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Provides a list of well-known <see cref="FittingModel"/> type identifiers.
    /// </summary>
    [ApiVersion("2.1.0")]
    public abstract class FittingModelTypeIdentifiers : TypeIdentifiers
    {
        /// <summary>
        /// The private constructor blocks instances and subclasses outside this class, leaving only
        /// the static identifiers.
        /// </summary>
        private FittingModelTypeIdentifiers()
        {
        }

        /// <summary>
        /// Represents a Reference Line fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier ReferenceLineFittingModel = CreateEltenoTypeIdentifier("Elteno.ReferenceLineFittingModel", Properties.Resources.ReferenceLineTitle);

        /// <summary>
        /// Represents a Reference Line From Table fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier ReferenceLineFromTableFittingModel = CreateEltenoTypeIdentifier("Elteno.ReferenceLineFromTableFittingModel", Properties.Resources.ReferenceLineFromTableTitle);

        /// <summary>
        /// Represents a Reference Curve fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier ReferenceCurveFittingModel = CreateEltenoTypeIdentifier("Elteno.ReferenceCurveFittingModel", Properties.Resources.ReferenceCurveFittingModelTitle);

        /// <summary>
        /// Represents a Reference Curve From Table fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier ReferenceCurveFromTableFittingModel = CreateEltenoTypeIdentifier("Elteno.ReferenceCurveFromTableFittingModel", Properties.Resources.ReferenceCurveFromTableFittingModelTitle);

        /// <summary>
        /// Represents a Straight Line fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier StraightLineFittingModel = CreateEltenoTypeIdentifier("Elteno.StraightLineFittingModel", Properties.Resources.StraightLineFitModelTitle);

        /// <summary>
        /// Represents a Polynomial fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier PolynomialFittingModel = CreateEltenoTypeIdentifier("Elteno.PolynomialFittingModel", Properties.Resources.PolynomialFittingModelTitle);

        /// <summary>
        /// Represents a Logistic fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier LogisticRegressionFittingModel = CreateEltenoTypeIdentifier("Elteno.LogisticRegressionFittingModel", Properties.Resources.LogisticRegressionFittingModelTitle);

        /// <summary>
        /// Represents a Power fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier PowerFittingModel = CreateEltenoTypeIdentifier("Elteno.PowerFittingModel", Properties.Resources.PowerFittingModelTitle);

        /// <summary>
        /// Represents a Logarithmic fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier LogarithmicFittingModel = CreateEltenoTypeIdentifier("Elteno.LogarithmicFittingModel", Properties.Resources.LogarithmicFittingModelTitle);

        /// <summary>
        /// Represents a Exponential fitting model.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static readonly TypeIdentifier ExponentialFittingModel = CreateEltenoTypeIdentifier("Elteno.ExponentialFittingModel", Properties.Resources.ExponentialFittingModelTitle);

        /// <summary>
        /// Internal identifier for the placeholder model. Its title is a fixed string, not a
        /// localized resource.
        /// </summary>
        internal static readonly TypeIdentifier FittingModelStandIn = CreateEltenoTypeIdentifier("Elteno.FittingModelStandIn", "FittingModel Stand-in");

        /// <summary>
        /// Represents a Column Values Line fitting model.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly TypeIdentifier ColumnValuesLine = CreateEltenoTypeIdentifier("Elteno.ColumnValuesLine", Properties.Resources.ColumnValuesLineTitle);

        /// <summary>
        /// Represents a Gaussian fitting model.
        /// </summary>
        [ApiVersion("3.1.0")]
        public static readonly TypeIdentifier GaussianFittingModel = CreateEltenoTypeIdentifier("Elteno.GaussianFittingModel", Properties.Resources.GaussianFittingModelTitle);

        /// <summary>
        /// Represents a Holt-Winters fitting model.
        /// </summary>
        [ApiVersion("6.0.0")]
        public static readonly TypeIdentifier ForecastHoltWintersFittingModel = CreateEltenoTypeIdentifier("Elteno.ForecastHoltWintersFittingModel", Properties.Resources.HoltWintersFittingModelTitle);
    }
}
