/*
 * Fits a Holt-Winters exponential-smoothing forecast to a chart's x/y points and shows it as three
 * reference curves: fitted, forecast and confidence. Fit first checks the visual and the
 * parameters. TryReadData then sorts and cleans the points into equispaced arrays, and
 * CreateHoltWintersDataFunctionInvocation builds an R script that the data-function executor
 * service runs, with ValuesReader feeding it the y values. CreateFittedResult,
 * CreateForecastResult and CreateAlphaBetaGammaResult turn the script outputs into
 * well-known-binary line blobs, axis bounds and parameter strings. GetActiveRanges and
 * HoltWintersCurveEvalutor later read these back by result key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// A model that implements Holt-Winter's forecast using the R statistic script. <seealso cref="Description"/>
    /// </summary>
    [Serializable]
    [ApiVersion("6.0.0")]
    [PersistenceVersion(13, 0)]
    public sealed class ForecastHoltWintersFittingModel : FittingModel
    {
        /// <summary>
        /// Shared by all instances. It is used only for debug messages when a script run fails or
        /// when a time hierarchy level has no known frequency.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ForecastHoltWintersFittingModel));

        /// <summary>
        /// Holt Winters fitting models runtime property names.
        /// </summary>
        [ApiVersion("6.0.0")]
        public new abstract class PropertyNames : FittingModel.PropertyNames
        {
            /// <summary>
            /// The name of the command's <see cref="Frequency"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName Frequency = CreatePropertyName("Frequency");
            /// <summary>
            /// The name of the command's <see cref="TimePointsAhead"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName TimePointsAhead = CreatePropertyName("TimePointsAhead");
            /// <summary>
            /// The name of the command's <see cref="ConfidenceLevel"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName ConfidenceLevel = CreatePropertyName("ConfidenceLevel");
            /// <summary>
            /// The name of the command's <see cref="Level"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName Level = CreatePropertyName("Level");
            /// <summary>
            /// The name of the command's <see cref="UseTrend"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName UseTrend = CreatePropertyName("UseTrend");
            /// <summary>
            /// The name of the command's <see cref="Trend"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName Trend = CreatePropertyName("Trend");
            /// <summary>
            /// The name of the command's <see cref="UseSeasonal"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName UseSeasonal = CreatePropertyName("UseSeasonal");
            /// <summary>
            /// The name of the command's <see cref="Seasonal"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName Seasonal = CreatePropertyName("Seasonal");
            /// <summary>
            /// The name of the command's <see cref="SeasonalModelType"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName SeasonalModelType = CreatePropertyName("SeasonalModelType");
            /// <summary>
            /// The name of the command's <see cref="AutomaticFrequency"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName AutomaticFrequency = CreatePropertyName("AutomaticFrequency");
            /// <summary>
            /// The name of the command's <see cref="AllowEmptyValueReplacement"/> property.
            /// </summary>
            [ApiVersion("6.0.0")] public static readonly PropertyName AllowEmptyValueReplacement = CreatePropertyName("AllowEmptyValueReplacement");
        }

        /// <summary>
        /// Names under which the two preprocessor nodes are created, serialized and deserialized.
        /// They are kept out of the public PropertyNames, so callers see only Frequency and
        /// TimePointsAhead, which reach listeners through the event relays set up in
        /// InitializeRuntimeProperties.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName TimePointsAheadPreprocessor = DocumentNode.PropertyNames.CreatePropertyName("TimePointsAheadPreprocessor");
            public static readonly PropertyName FrequencyPreprocessor = DocumentNode.PropertyNames.CreatePropertyName("FrequencyPreprocessor");
        }

        /// <summary>
        /// Keys of the result values that Fit writes and ConfigureModelCore registers. Several
        /// methods spell the same keys as string literals, so a key changed here must be changed
        /// everywhere. Otherwise GetActiveRanges and the curve evaluators look up values that are
        /// never written.
        /// </summary>
        private static class ResultNames
        {
            public const string FittedCurveName = "Fitted";
            public const string FittedLine = "Fitted Line Binary Data";
            public const string ForecastLine = "Forecast Line Binary Data";
            public const string ConfidenceLines = "Confidence Line Binary Data";
            public const string XMinBoundFit = "X Lower Bound Fit";
            public const string XMaxBoundFit = "X Upper Bound Fit";
            public const string YMinBoundFit = "Y Lower Bound Fit";
            public const string YMaxBoundFit = "Y Upper Bound Fit";
            public const string XMinBoundPredicted = "X Lower Bound Predicted";
            public const string XMaxBoundPredicted = "X Upper Bound Predicted";
            public const string YMinBoundForecast = "Y Lower Bound Forecast";
            public const string YMaxBoundForecast = "Y Upper Bound Forecast";
            public const string YMinBoundConfidence = "Y Lower Bound Confidence";
            public const string YMaxBoundConfidence = "Y Upper Bound Confidence";
            public const string LevelParameterName = "alpha";
            public const string TrendParameterName = "beta";
            public const string SeasonalParameterName = "gamma";

            /// <summary>
            /// These four variable names come from localized resources, so a stored document may
            /// hold different names. ResolveCompatibility tests for the ahead name to detect this
            /// and rebuilds the trailing variables.
            /// </summary>
            public static readonly string SeasonalModelTypeName = Properties.Resources.HoltWintersFittingModel_ResultName_Seasonal;
            public static readonly string FrequencyParameterName = Properties.Resources.HoltWintersFittingModel_ResultName_Frequency;
            public static readonly string ConfidenceParameterName = Properties.Resources.HoltWintersFittingModel_ResultName_Confidence;
            public static readonly string AheadParameterName = Properties.Resources.HoltWintersFittingModel_ResultName_Ahead;
        }

        // Arbitrary limit to prevent memory exhaustion.
        internal const int MaxTimePointsAhead = 10000000;

        /// <summary>
        /// For the smoothing parameters, null means the script optimizes the value (it is sent as
        /// NULL), and a number is written into the script as alpha, beta or gamma. The use flags
        /// win over their parameters: when UseTrend or UseSeasonal is false, FALSE is sent whatever
        /// the parameter holds.
        /// </summary>
        private readonly UndoableProperty<double?> level;
        private readonly UndoableProperty<bool> useTrend;
        private readonly UndoableProperty<double?> trend;
        private readonly UndoableProperty<bool> useSeasonal;
        private readonly UndoableProperty<double?> seasonal;
        private readonly UndoableProperty<HoltWintersSeasonalModelType> seasonalModelType;
        private readonly UndoableProperty<double> confidenceLevel;
        private readonly UndoableProperty<bool> automaticFrequency;
        /// <summary>
        /// These are expression nodes rather than plain ints, so the user may enter an expression.
        /// GetPreprocessedFrequency and GetTimePointsAhead parse the node's preprocessed text each
        /// time the value is needed, and return null when it is not a valid integer in range.
        /// </summary>
        private readonly PreprocessorNode frequency;
        private readonly PreprocessorNode timePointsAhead;
        private readonly UndoableProperty<bool> allowEmptyValueReplacement;

        /// <summary>
        /// Curves are created in the order fitted, forecast, confidence, and FittedCurve,
        /// ForecastCurve and ConfidenceCurve read them back as Curves[0], [1] and [2], so this
        /// order must not change. Each curve's details are cut down to a single curve-name item at
        /// index 0, which UpdateCurveDetails relies on when it rewrites the items after it.
        /// </summary>
        internal ForecastHoltWintersFittingModel()
        {
            var fittedCurve = CreateCurve("Fitted", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_FittedCurveName, "fitted");
            fittedCurve.Details.Clear();
            fittedCurve.Details.Add(new CurveNameReferenceItemDetail());
            fittedCurve.AffectAxisRanges = true;
            var forecastCurve = CreateCurve("Forecast", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ForecastCurveName, "forecast");
            forecastCurve.Details.Clear();
            forecastCurve.Details.Add(new CurveNameReferenceItemDetail());
            forecastCurve.AffectAxisRanges = true;
            forecastCurve.LineStyle = LineStyle.Dot;
            var confidenceCurve = CreateCurve("Confidence", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ConfidenceCurveName, "confidence");
            confidenceCurve.Details.Clear();
            confidenceCurve.Details.Add(new CurveNameReferenceItemDetail());
            confidenceCurve.AffectAxisRanges = true;
            confidenceCurve.LineStyle = LineStyle.Dash;
            confidenceCurve.Color = System.Drawing.Color.Red;
            // Hidden by default. Prediction intervals are still computed while only the forecast
            // curve shows, because the script builder asks for them when either curve is visible.
            confidenceCurve.Visible = false;
            // Both preprocessor nodes start with the expression 4. A new model therefore forecasts
            // four time points and, once automatic frequency is turned off, uses a frequency of 4.
            CreateReadOnlyProperty(PrivatePropertyNames.TimePointsAheadPreprocessor, new PreprocessorNode("4"), out timePointsAhead);
            CreateProperty(PropertyNames.SeasonalModelType, out seasonalModelType, HoltWintersSeasonalModelType.Additive);
            CreateProperty(PropertyNames.ConfidenceLevel, out confidenceLevel, 0.95d);
            CreateProperty(PropertyNames.UseSeasonal, out useSeasonal, false);
            CreateProperty(PropertyNames.UseTrend, out useTrend, true);
            CreateProperty(PropertyNames.AutomaticFrequency, out automaticFrequency, true);
            CreateReadOnlyProperty(PrivatePropertyNames.FrequencyPreprocessor, new PreprocessorNode("4"), out frequency);
            CreateProperty(PropertyNames.Level, out level, null);
            CreateProperty(PropertyNames.Trend, out trend, null);
            CreateProperty(PropertyNames.Seasonal, out seasonal, null);
            CreateProperty(PropertyNames.AllowEmptyValueReplacement, out allowEmptyValueReplacement, true);

            IndividualFittingModes = IndividualFittingModes.Trellis | IndividualFittingModes.Shape | IndividualFittingModes.Line;
            // Must run in both constructors, because GetObjectData writes no event relays and the
            // deserialized object would otherwise have none.
            InitializeRuntimeProperties();
        }

        /// <summary>
        /// Restores the fields that GetObjectData wrote, then rebuilds the event relays just as the
        /// public constructor does.
        /// </summary>
        private ForecastHoltWintersFittingModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.AutomaticFrequency, out automaticFrequency);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FrequencyPreprocessor, out frequency);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TimePointsAheadPreprocessor, out timePointsAhead);
            DeserializeProperty(info, context, PropertyNames.Level, out level);
            DeserializeProperty(info, context, PropertyNames.UseTrend, out useTrend);
            DeserializeProperty(info, context, PropertyNames.Trend, out trend);
            DeserializeProperty(info, context, PropertyNames.UseSeasonal, out useSeasonal);
            DeserializeProperty(info, context, PropertyNames.Seasonal, out seasonal);
            DeserializeProperty(info, context, PropertyNames.SeasonalModelType, out seasonalModelType);
            DeserializeProperty(info, context, PropertyNames.ConfidenceLevel, out confidenceLevel);
            DeserializeProperty(info, context, PropertyNames.AllowEmptyValueReplacement, out allowEmptyValueReplacement);
            InitializeRuntimeProperties();
        }

        /// <summary>
        /// Gets the fitted reference curve.
        /// </summary>
        /// <value>
        /// The fitted reference curve.
        /// </value>
        [ApiVersion("6.0.0")]
        public ReferenceCurve FittedCurve
        {
            get { return Curves[0]; }
        }

        /// <summary>
        /// Gets the forecast reference curve.
        /// </summary>
        /// <value>
        /// The prediction reference curve.
        /// </value>
        [ApiVersion("6.0.0")]
        public ReferenceCurve ForecastCurve
        {
            get { return Curves[1]; }
        }

        /// <summary>
        /// Gets the confidence reference curve.
        /// </summary>
        [ApiVersion("6.0.0")]
        public ReferenceCurve ConfidenceCurve
        {
            get { return Curves[2]; }
        }

        /// <summary>
        /// Gets or sets the smoothing parameter for the level component.
        /// If this value is null, then an optimized value will be calculated.
        /// </summary>
        /// <value>
        /// A number in (0, 1], or null.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not in (0, 1].</exception>
        [ApiVersion("6.0.0")]
        public double? Level
        {
            get { return level.Value; }
            set
            {
                // NaN needs its own test because every comparison with NaN is false, so NaN would
                // pass both bound checks. Zero is rejected and 1 is accepted, which gives the
                // half-open range (0, 1].
                if (value.HasValue && (value.Value <= 0d || value.Value > 1d || double.IsNaN(value.Value)))
                    throw new ArgumentOutOfRangeException("value", Localization.FormatInvariant("Value of argument is {0}, which is out of the allowed range ({1} - {2}].", value, 0d, 1d)); // 0 and 1 should not be localized.
                level.Value = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if to use the grow or depreciation of values over time.
        /// </summary>
        /// <value>
        /// <c>true</c> to enable the use of trend; otherwise <c>false</c>.
        /// </value>
        [ApiVersion("6.0.0")]
        public bool UseTrend
        {
            get { return useTrend.Value; }
            set { useTrend.Value = value; }
        }

        /// <summary>
        /// Gets or sets the smoothing parameter for the trend component.
        /// If this value is null, then an optimized value will be calculated.
        /// </summary>
        /// <value>
        /// Null, or a number in (0, 1].
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not in (0, 1] or null.</exception>
        [ApiVersion("6.0.0")]
        public double? Trend
        {
            get { return trend.Value; }
            set
            {
                // Null skips validation and leaves beta to the script's optimizer. A number is
                // checked against 0 and 1 by Robustness.ValidateArgumentRange, so whether 0 itself
                // passes depends on that helper, not on this setter.
                if (value.HasValue)
                    Robustness.ValidateArgumentRange("value", 0d, 1d, value.Value);
                trend.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets if to use a seasonal adjust of the values.
        /// </summary>
        /// <value>
        /// <c>true</c> to activate seasonal adjust; otherwise <c>false</c>.
        /// </value>
        [ApiVersion("6.0.0")]
        public bool UseSeasonal
        {
            get { return useSeasonal.Value; }
            set { useSeasonal.Value = value; }
        }

        /// <summary>
        /// Gets or sets the smoothing parameter for the seasonal component.
        /// If this value is null, then an optimized value will be calculated.
        /// </summary>
        /// <value>
        /// Null, or a number in (0, 1].
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not in (0, 1] or null.</exception>
        [ApiVersion("6.0.0")]
        public double? Seasonal
        {
            get { return seasonal.Value; }
            set
            {
                // Same rule as Trend: null means gamma is optimized, and a number is range-checked
                // against 0 and 1 before it is stored.
                if (value.HasValue)
                    Robustness.ValidateArgumentRange("value", 0d, 1d, value.Value);
                seasonal.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of seasonal model to use in the fit. <seealso cref="HoltWintersSeasonalModelType"/>
        /// </summary>
        /// <value>
        /// A <see cref="HoltWintersSeasonalModelType"/>.
        /// </value>
        [ApiVersion("6.0.0")]
        public HoltWintersSeasonalModelType SeasonalModelType
        {
            get { return seasonalModelType.Value; }
            set
            {
                // Values outside the declared enum members are rejected. This matters because
                // GetSeasonalModelTypeString maps anything other than Additive to the
                // multiplicative model.
                Robustness.ValidateEnum("value", typeof(HoltWintersSeasonalModelType), value);
                seasonalModelType.Value = value;    
            }
        }

        /// <summary>
        /// Gets or sets if the frequency should be decided automatically by the data's x-axis first time hierarchy.
        /// </summary>
        /// <value>
        /// <c>true</c> if the frequency should be automatically calculated; otherwise <c>false</c> which will use the <see cref="Frequency"/>.
        /// </value>
        [ApiVersion("6.0.0")]
        public bool AutomaticFrequency
        {
            get { return automaticFrequency.Value; }
            set { automaticFrequency.Value = value; }
        }

        /// <summary>
        /// Gets or sets the expression used for the frequency.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        [ApiVersion("6.0.0")]
        public string FrequencyExpression
        {
            // Returns the text as entered. The parsed number comes from the node's preprocessed
            // expression, through Frequency or GetPreprocessedFrequency.
            get { return frequency.InputExpression; }
            set { frequency.SetExpression(value); }
        }

        /// <summary>
        /// Gets or sets the frequency parameter value.
        /// Will return -1 if the value is not set.
        /// </summary>
        /// <value>
        /// There are some predefined values that have special behaviors:
        /// 1	data are coming from a (regular) yearly series
        /// 4	data are quarterly
        /// 12	data are monthly
        /// 52	data are weekly
        /// Anything above 1 will result in a fitting model that is a period-based trend model.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not above 0.</exception>
        [ApiVersion("6.0.0")]
        public int Frequency
        {
            get
            {
                // -1 stands both for text that doesn't parse and for values of zero or below,
                // since GetPreprocessedFrequency returns null in both cases.
                var preprocessedExpression = GetPreprocessedFrequency();
                return preprocessedExpression == null ? -1 : preprocessedExpression.Value;
            }
            set
            {
                Robustness.ValidateArgumentRange("value", 1, int.MaxValue, value);
                // Stored as invariant-culture text, so a value set here goes through the same
                // parse path as an expression typed by a user. For example, 12 becomes the
                // expression 12.
                frequency.SetExpression(value.ToString(Localization.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets or sets the expression used for the number of time-points ahead.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        [ApiVersion("6.0.0")]
        public string TimePointsAheadExpression
        {
            get { return timePointsAhead.InputExpression; }
            set { timePointsAhead.SetExpression(value); }
        }

        /// <summary>
        /// Gets or sets the number of time-points to forecast.
        /// Defaults to 4.
        /// A value of 0 will yield a null forecast curve.
        /// Will return -1 if the value is not valid.
        /// </summary>
        /// <value>
        /// A number from 0 up to 10000000.
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">If the value is below 0 or above the maximum allowed.</exception>
        [ApiVersion("6.0.0")]
        public int TimePointsAhead
        {
            get
            {
                // -1 covers text that doesn't parse and values outside 0 to MaxTimePointsAhead.
                // Zero itself is valid and comes back as 0.
                var preprocessedTimePointsAhead = GetTimePointsAhead();
                return preprocessedTimePointsAhead == null ? -1 : preprocessedTimePointsAhead.Value;
            }
            set
            {
                Robustness.ValidateArgumentRange("value", 0, MaxTimePointsAhead, value);
                // Stored as invariant text in the node, so GetTimePointsAhead parses it the same
                // way as a user expression.
                timePointsAhead.SetExpression(value.ToString(Localization.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets or sets the confidence level to apply to the confidence
        /// interval of the forecast. Default is 0.95 meaning a 95% confidence.
        /// </summary>
        /// <value>
        /// A number normally in [0.90, 0.95, 0.99, 0.995]. Allowed values is [0, 1).
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not within the allowed range.</exception>
        [ApiVersion("6.0.0")]
        public double ConfidenceLevel
        {
            get { return confidenceLevel.Value; }
            set
            {
                // NaN is tested separately because comparisons with NaN are false. Because 1 is
                // excluded, the range is [0, 1). The value is passed to the script unchanged as
                // its level argument.
                if (value < 0d || value >= 1d || double.IsNaN(value))
                    throw new ArgumentOutOfRangeException("value", Localization.FormatInvariant("Value of argument is {0}, which is out of the allowed range [{1} - {2}).", value, 0d, 1d)); // 0 and 1 should not be localized.
                confidenceLevel.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets if to allow the fitting model to replace empty y axis values by non-empty values. 
        /// If the fitting model encounters an empty y value in the midst of non-empty y values, it will replace it by the average 
        /// of the non-empty y values before and after the empty space. Empty y values at the beginning or end of the x axis will 
        /// always be removed without replacement. If this property is false and such empty y values are present, the fitting model 
        /// will throw an error. If this property is true, an empty y value in the midst of non-empty y values will be replaced with
        /// the average of the neighboring points, even if that empty value should have been the first or the last point remaining
        /// after the removal of empty x and y values.
        /// </summary>
        /// <value>
        /// <c>true</c> to allow empty value replacement; otherwise <c>false</c>.
        /// </value>
        [ApiVersion("6.0.0")]
        public bool AllowEmptyValueReplacement
        {
            get { return allowEmptyValueReplacement.Value; }
            set { allowEmptyValueReplacement.Value = value; }
        }

        /// <summary>
        /// Static so it can be checked without an instance. Two conditions are checked in order.
        /// First, the DALDATRO script executor must be registered and enabled for this visual.
        /// Second, the visual must be a bar chart, line chart, scatter plot or combination chart.
        /// The first failing check sets its localized reason, and on success the reason is null.
        /// </summary>
        internal static bool SupportsVisual(VisualContent visualContent, out string reasonForNotSupporting)
        {
            IFunctionExecutor functionExecutor;
            var dataFunctionExecutorRegistry = visualContent.Context.GetService<FunctionExecutorRegistry>();
            if (!dataFunctionExecutorRegistry.TryGetFunctionProvider(DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, out functionExecutor) || !functionExecutor.IsEnabled(visualContent))
            {
                reasonForNotSupporting = Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_DALDATROUnavailable;
                return false;
            }
            if (visualContent.TypeId != VisualTypeIdentifiers.BarChart && visualContent.TypeId != VisualTypeIdentifiers.LineChart && visualContent.TypeId != VisualTypeIdentifiers.ScatterPlot && visualContent.TypeId != VisualTypeIdentifiers.CombinationChart)
            {
                reasonForNotSupporting = Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_UnsupportedVisual;
                return false;
            }
            reasonForNotSupporting = null;
            return true;
        }

        /// <summary>
        /// Finds the axis configuration whose name matches xAxisName ordinally and turns its lowest
        /// time hierarchy level into a frequency. The result is null when vis is null, no axis
        /// matches, or the level is missing or unknown. The loop doesn't stop at a match, so if
        /// several configurations share the name, the last one wins.
        /// </summary>
        internal static int? GetAutomaticFrequency(Visualization vis, string xAxisName)
        {
            int? automaticFrequency = null;
            if (vis != null)
            {
                foreach (PlotDataAxisConfiguration plotDataAxisConfiguration in vis.PartialDataConfiguration.AxisConfigurations)
                {
                    if (plotDataAxisConfiguration.Name.EqualsOrdinal(xAxisName))
                    {
                        automaticFrequency = GetFrequencyFromLevel(plotDataAxisConfiguration.TryGetLowestTimeHierarchyLevel());
                    }
                }
            }
            return automaticFrequency;
        }

        internal int? GetAutomaticFrequency()
        {
            // Uses the visualization that is an ancestor of this model, together with the current
            // x axis name.
            return GetAutomaticFrequency(Context.GetAncestor<Visualization>(), XAxis.Name);
        }

        /// <summary>
        /// Parses the preprocessed expression in invariant culture, allowing surrounding whitespace
        /// and a decimal point. With AllowDecimalPoint, int parsing accepts a fractional part only
        /// when all its digits are zero: "12.0" gives 12, while "12.5" fails. Zero and negative
        /// values give null, so the result is always a positive integer or null.
        /// </summary>
        internal int? GetPreprocessedFrequency()
        {
            int preprocessedFrequencyValue;
            if (!int.TryParse(frequency.PreProcessedExpression, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint, Localization.InvariantCulture, out preprocessedFrequencyValue) || preprocessedFrequencyValue <= 0)
            {
                return null;
            }
            return preprocessedFrequencyValue;
        }

        /// <summary>
        /// Uses the same parsing rules as GetPreprocessedFrequency, but 0 is accepted and values
        /// above MaxTimePointsAhead are rejected. For example, " 8 " gives 8, while "-1" and
        /// "10000001" give null.
        /// </summary>
        internal int? GetTimePointsAhead()
        {
            int preprocessedTimePointsAhead;
            if (!int.TryParse(timePointsAhead.PreProcessedExpression, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint, Localization.InvariantCulture, out preprocessedTimePointsAhead) || preprocessedTimePointsAhead < 0 || preprocessedTimePointsAhead > MaxTimePointsAhead)
            {
                return null;
            }
            return preprocessedTimePointsAhead;
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // After the base resolution runs, a collection that lacks a variable under the current
            // ahead name is rebuilt by UpdateResultVariableNames.
            if (!ResultVariables.Contains(ResultNames.AheadParameterName))
            {
                UpdateResultVariableNames();
            }
        }

        internal override ICurveEvaluator CreateCurveEvaluator(ReferenceCurve curve, int feature, Plot2dPanel panel)
        {
            string lineResultKey;
            // Picks the blob key from the curve name. Any curve that is neither Fitted nor
            // Forecast reads the confidence blob.
            if (curve.Name.EqualsOrdinal("Fitted"))
                lineResultKey = "Fitted Line Binary Data";
            else if (curve.Name.EqualsOrdinal("Forecast"))
                lineResultKey = "Forecast Line Binary Data";
            else
                lineResultKey = "Confidence Line Binary Data";
            var yDeviceMapper = GetFeatureYMapper(feature, panel);
            // With no y mapper for this feature and panel, no evaluator is returned.
            return yDeviceMapper == null ? null : new HoltWintersCurveEvalutor(lineResultKey, panel.XDeviceMapper, yDeviceMapper);
        }

        internal override void GetActiveRanges(ReferenceCurve curve, DocumentNode target, IList<Range> ranges, int feature, bool forcePositive)
        {
            // The base ranges come first, and this method then adds at most one range covering the
            // chosen curve across all internal results.
            base.GetActiveRanges(curve, target, ranges, feature, forcePositive);
            var isFittedCurve = curve.Name.EqualsOrdinal("Fitted");
            var isForecastCurve = curve.Name.EqualsOrdinal("Forecast");
            string xMinResultKey;
            string xMaxResultKey;
            bool checkFeature = false;

            // For the x axis, the forecast and confidence curves share the predicted bounds
            // because both sit on the same future x positions. In the y branch, the variables
            // named xMinResultKey and xMaxResultKey hold y keys.
            if (target == XAxis)
            {
                xMinResultKey = isFittedCurve ? "X Lower Bound Fit" : "X Lower Bound Predicted";
                xMaxResultKey = isFittedCurve ? "X Upper Bound Fit" : "X Upper Bound Predicted";
            }
            else if (target == YAxis)
            {
                // Only y ranges depend on the feature. When the y axis has a feature map, results
                // whose category maps to another y feature are skipped.
                checkFeature = true;
                xMinResultKey = isFittedCurve ? "Y Lower Bound Fit" : isForecastCurve ? "Y Lower Bound Forecast" : "Y Lower Bound Confidence";
                xMaxResultKey = isFittedCurve ? "Y Upper Bound Fit" : isForecastCurve ? "Y Upper Bound Forecast" : "Y Upper Bound Confidence";
            }
            else
            {
                // Other axes get nothing beyond the base ranges.
                return;
            }

            // Starting at the extremes lets the first valid pair set both ends. A result with
            // either bound null is skipped, for example the forecast bounds left empty when no
            // prediction was made.
            var min = double.MaxValue;
            var max = double.MinValue;
            foreach (var internalResult in InternalResults)
            {
                var doCheckFeatures = this.YAxis.FeatureMap != null && checkFeature;
                if (doCheckFeatures && this.GetFeatureYMapperIndex(internalResult.Category) != feature)
                    continue;

                foreach (var result in internalResult.Result.Results)
                {
                    var xlow= (double?)result.GetResult(xMinResultKey).Value;
                    var xhigh = (double?)result.GetResult(xMaxResultKey).Value;
                    if (xlow.HasValue && xhigh.HasValue)
                    {
                        min = Math.Min(min, xlow.Value);
                        max = Math.Max(max, xhigh.Value);
                    }
                }
            }

            // If min is still MaxValue, no result had both bounds, and no range is added rather
            // than an inverted one.
            if (min != double.MaxValue)
            {
                ranges.Add(new Range(min, max));
            }
        }

        internal override bool SupportsVisualConfigurationInternalCore(VisualContent visualContent, out string reasonForNotSupporting)
        {
            // Adds to the base checks and to SupportsVisual. On a categorical x axis the model
            // also needs an automatic frequency, meaning the axis uses a time hierarchy at a level
            // GetFrequencyFromLevel knows. A continuous x axis passes without it.
            if (!base.SupportsVisualConfigurationInternalCore(visualContent, out reasonForNotSupporting))
            {
                return false;
            }
            if (!SupportsVisual(visualContent, out reasonForNotSupporting))
            {
                return false;
            }
            if (XAxis.AxisMode == AxisMode.Categorical)
            {
                var automaticFrequency = GetAutomaticFrequency();
                if (!automaticFrequency.HasValue)
                {
                    reasonForNotSupporting = Properties.Resources.HoltWintersFittingModel_RequiresTimeOrContinuous;
                    return false;
                }
            }
            reasonForNotSupporting = String.Empty;
            return true;
        }

        [DoNotUseOutsideAssembly]
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            // The x axis extension in ConfigurePlotData depends on time points ahead and on the
            // Visible and AffectAxisRanges settings of the forecast and confidence curves. A
            // change to any of these must therefore rebuild the plot data.
            base.ConfigurePlotDataTriggers(triggers);
            triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.TimePointsAhead));
            triggers.Add(Trigger.CreatePropertyTrigger(ForecastCurve, ReferenceCurve.PropertyNames.Visible, ReferenceCurve.PropertyNames.AffectAxisRanges));
            triggers.Add(Trigger.CreatePropertyTrigger(ConfidenceCurve, ReferenceCurve.PropertyNames.Visible, ReferenceCurve.PropertyNames.AffectAxisRanges));
        }

        [DoNotUseOutsideAssembly]
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);
            if (Enabled)
            {
                // Extends the x axis only when the model is enabled, the ahead count parses, and a
                // forecast or confidence curve is both visible and affecting axis ranges. The
                // extension is a pair of the x axis name and the ahead count. An ahead count that
                // doesn't parse leaves the axis unextended.
                var timePointAnheadValue = GetTimePointsAhead();
                var needExtendForecast = ForecastCurve.Visible && ForecastCurve.AffectAxisRanges;
                var needExtendConfidence = ConfidenceCurve.Visible && ConfidenceCurve.AffectAxisRanges;

                if (timePointAnheadValue != null && (needExtendForecast || needExtendConfidence))
                {
                    conf.ExtendTimeHierarchyForAxisName = new ImmutablePair<string, int>(XAxis.Name, timePointAnheadValue.Value);
                }
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes every persisted field. The two preprocessor nodes go under the private
            // property names that the deserialization constructor reads back.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, confidenceLevel);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TimePointsAheadPreprocessor, timePointsAhead);
            SerializeProperty(info, context, seasonalModelType);
            SerializeProperty(info, context, useSeasonal);
            SerializeProperty(info, context, useTrend);
            SerializeProperty(info, context, automaticFrequency);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FrequencyPreprocessor, frequency);
            SerializeProperty(info, context, level);
            SerializeProperty(info, context, trend);
            SerializeProperty(info, context, seasonal);
            SerializeProperty(info, context, allowEmptyValueReplacement);
        }

        protected override void Fit(FittingModelData data, FittingModelOutput output)
        {
            string message;
            // Checked again on every fit, so that an unsupported configuration becomes an output
            // error instead of a failed script run.
            if (!SupportsVisualConfigurationInternalCore(Context.GetAncestor<VisualContent>(), out message))
            {
                output.AddError(message);
                return;
            }
            // Without seasonality the frequency is fixed at 1, and neither the automatic nor the
            // entered frequency is consulted. With seasonality, AutomaticFrequency decides between
            // the x axis time hierarchy and the preprocessed expression.
            int? automaticFrequency = 1;

            if (UseSeasonal)
            {
                automaticFrequency = AutomaticFrequency ? this.GetAutomaticFrequency() : GetPreprocessedFrequency();
                if (!automaticFrequency.HasValue)
                {
                    // The error matches the source of the missing value: a missing time hierarchy
                    // in automatic mode, or the offending preprocessed text in manual mode.
                    var automaticFrequencyMessage = AutomaticFrequency
                        ? Properties.Resources.HoltWintersFittingModel_AutomaticFrequencyNeedsTimeHierarchy
                        : Localization.FormatInvariant(Properties.Resources.HoltWintersFittingModel_FrequencyNotPositive, frequency.PreProcessedExpression);
                    output.AddError(automaticFrequencyMessage);
                    return;
                }
                
            }
            // Parsed here even for a model with no forecast, because the ahead count is a required
            // script argument. A value of 0 is valid.
            var timePointsAheadValue = GetTimePointsAhead();
            if (timePointsAheadValue == null)
            {
                output.AddError(Localization.Format(Properties.Resources.HoltWintersFittingModel_TimepointsAheadPositive, MaxTimePointsAhead, timePointsAhead.PreProcessedExpression));
                return;
            }
            
            int count;
            double[] xs, ys;
            ColumnOrigin yOrigin;

            // TryReadData does all input validation. On success, xs and ys come back sorted,
            // trimmed and gap-filled, each with length count.
            if (!TryReadData(data, AllowEmptyValueReplacement, out count, out xs, out ys, out yOrigin, out message))
            {
                output.AddError(message);
                return;
            }

            // The invocation is disposed at the end of the using block, after every output has
            // been turned into result values.
            using (var holtWintersDataFunctionInvocation = CreateHoltWintersDataFunctionInvocation(ys, automaticFrequency.Value, timePointsAheadValue.Value, yOrigin))
            {
                var functionExecutorService = Context.GetService<DataFunctionExecutorService>();
                try
                {
                    // Execution yields prompt requests. Prompts can't be answered here, so the
                    // first request ends the fit with an authentication error.
                    foreach (PromptRequest request in functionExecutorService.ExecuteFunction(holtWintersDataFunctionInvocation))
                    {
                        // Prompt will not be handled when using this API, the request will just be ignored.
                        output.AddError(Properties.Resources.HoltWintersFittingModel_Fit_TSSSAuthenticationError);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The actual exception is wrapped in a few layers of exceptions, we unwrap it here.
                    var unwrappedException = DataFunctionImpl.UnwrapDataFunctionExecutorException(ex);

                    // Cancellation is rethrown unwrapped, so callers see a
                    // ProgressCanceledException directly rather than the executor's wrapper.
                    if (unwrappedException is ProgressCanceledException)
                        throw unwrappedException;

                    Logger.Debug("HoltWinters data function invocation failed", unwrappedException);

                    // Only an unwrapped InvalidOperationException becomes a script error message.
                    // Anything else is logged and rethrown with throw, which keeps the original
                    // wrapped exception.
                    var invalidOperationException = unwrappedException as InvalidOperationException;
                    if (invalidOperationException != null)
                    {
                        output.AddError(Properties.Resources.HoltWintersFittingModel_ScriptException);
                        return;
                    }
                    
                    throw;
                }

                holtWintersDataFunctionInvocation.MarkAllOutputsForDispose();

                // lastPoint ends up as the last fitted point, or stays null when the fit returned
                // no values. It is then placed at the front of the forecast line so that the two
                // curves join.
                Pair<double, double> lastPoint = null;
                ResultValue fittedResultLine, fittedResultXMin, fittedResultXMax, fittedResultYMin, fittedResultYMax;
                CreateFittedResult(holtWintersDataFunctionInvocation, xs, count, ref lastPoint, out fittedResultLine, out fittedResultXMin, out fittedResultXMax, out fittedResultYMin, out fittedResultYMax);

                ResultValue forecastResult, forecastXMin, forecastXMax, forecastYMin, forecastYMax, confidenceResult, confidenceYMin, confidenceYMax;

                CreateForecastResult(holtWintersDataFunctionInvocation, lastPoint, timePointsAheadValue, xs, out forecastResult, out confidenceResult, out forecastXMin, out forecastXMax, out forecastYMin, out forecastYMax, out confidenceYMin, out confidenceYMax);

                ResultValue alphaValue, betaValue, gammaValue;
                CreateAlphaBetaGammaResult(holtWintersDataFunctionInvocation, out alphaValue, out betaValue, out gammaValue);

                // The seasonal type reports the input-disabled text when UseSeasonal is false. The
                // frequency value is the one actually sent to the script, so it reads 1 without
                // seasonality.
                var seasonalModelValue = new ResultValue(ResultNames.SeasonalModelTypeName, new DistinctDataValue(UseSeasonal ? GetSeasonalModelTypeString(SeasonalModelType) : Properties.Resources.HoltWintersFittingModel_InputDisabled));
                var frequencyValue = new ResultValue(ResultNames.FrequencyParameterName, new DistinctDataValue(automaticFrequency.Value));
                var confidenceLevelValue = new ResultValue(ResultNames.ConfidenceParameterName, new DistinctDataValue(ConfidenceLevel));
                var ahead = new ResultValue(ResultNames.AheadParameterName, new DistinctDataValue(timePointsAheadValue.Value));
                // Twenty values, one for each variable registered in ConfigureModelCore.
                output.SetResult(fittedResultLine, forecastResult, confidenceResult, fittedResultXMin, fittedResultXMax, fittedResultYMin, fittedResultYMax, forecastXMin, forecastXMax, forecastYMin, forecastYMax, confidenceYMin, confidenceYMax, alphaValue, betaValue, gammaValue,  seasonalModelValue, frequencyValue, confidenceLevelValue, ahead);
            }
        }

        protected override Trigger GetResultTriggerCore()
        {
            // A refit is triggered by any of the public properties, by either preprocessed
            // expression, by forecast or confidence visibility, or by the visualization's data
            // configuration. Visibility decides whether intervals are computed, and the data
            // configuration can change the automatic frequency.
            var properties = Trigger.CreatePropertyTrigger(this, PropertyNames.Level, PropertyNames.UseTrend, PropertyNames.Trend, PropertyNames.UseSeasonal, PropertyNames.Seasonal, PropertyNames.SeasonalModelType, PropertyNames.AutomaticFrequency, PropertyNames.Frequency, PropertyNames.TimePointsAhead, PropertyNames.ConfidenceLevel, PropertyNames.AllowEmptyValueReplacement);
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(frequency, PreprocessorNode.PropertyNames.PreProcessedExpression),
                Trigger.CreatePropertyTrigger(timePointsAhead, PreprocessorNode.PropertyNames.PreProcessedExpression),
                Trigger.CreatePropertyTrigger(ForecastCurve, ReferenceCurve.PropertyNames.Visible),
                Trigger.CreatePropertyTrigger(ConfidenceCurve, ReferenceCurve.PropertyNames.Visible),
                Trigger.CreatePropertyTrigger(Context.GetAncestor<Visualization>(), Visualization.PropertyNames.DataConfiguration),
                properties);
        }

        protected override void ConfigureModelCore(FittingModelConfigurator configurator)
        {
            // Registers twenty variables, and their order matters: UpdateResultVariableNames
            // removes the seven entries from position 13 on, which in this order are alpha through
            // ahead. The binary variables hold the line blobs, and the real bound variables are
            // read by GetActiveRanges.
            configurator.RegisterResultVariable("Fitted Line Binary Data", DataType.Binary, "Holt-Winters fit", "Fitted Line");
            configurator.RegisterResultVariable("Forecast Line Binary Data", DataType.Binary, "Holt-Winters fit", "Forecast Line");
            configurator.RegisterResultVariable("Confidence Line Binary Data", DataType.Binary, "Holt-Winters fit", "Confidence Lines");
            configurator.RegisterResultVariable("X Lower Bound Fit", DataType.Real, "Holt-Winters fit", "X-Axis lower bound.");
            configurator.RegisterResultVariable("X Upper Bound Fit", DataType.Real, "Holt-Winters fit", "X-Axis upper bound.");
            configurator.RegisterResultVariable("Y Lower Bound Fit", DataType.Real, "Holt-Winters fit", "Y-Axis lower bound.");
            configurator.RegisterResultVariable("Y Upper Bound Fit", DataType.Real, "Holt-Winters fit", "Y-Axis upper bound.");
            configurator.RegisterResultVariable("X Lower Bound Predicted", DataType.Real, "Holt-Winters fit", "X-Axis lower bound for predicted data.");
            configurator.RegisterResultVariable("X Upper Bound Predicted", DataType.Real, "Holt-Winters fit", "X-Axis upper bound for predicted data.");
            configurator.RegisterResultVariable("Y Lower Bound Forecast", DataType.Real, "Holt-Winters fit", "Y-Axis lower bound for forecast.");
            configurator.RegisterResultVariable("Y Upper Bound Forecast", DataType.Real, "Holt-Winters fit", "Y-Axis upper bound for forecast.");
            configurator.RegisterResultVariable("Y Lower Bound Confidence", DataType.Real, "Holt-Winters fit", "Y-Axis lower bound for confidence.");
            configurator.RegisterResultVariable("Y Upper Bound Confidence", DataType.Real, "Holt-Winters fit", "Y-Axis upper bound for confidence.");
            configurator.RegisterResultVariable("alpha", DataType.String, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVariable_Level);
            configurator.RegisterResultVariable("beta", DataType.String, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVairable_Trend);
            configurator.RegisterResultVariable("gamma", DataType.String, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVairable_Seasonal);
            configurator.RegisterResultVariable(ResultNames.SeasonalModelTypeName, DataType.String, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVariable_SeasonalType);
            configurator.RegisterResultVariable(ResultNames.FrequencyParameterName, DataType.Integer, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVariable_Frequency);
            configurator.RegisterResultVariable(ResultNames.ConfidenceParameterName, DataType.Real, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVariable_Confidence);
            configurator.RegisterResultVariable(ResultNames.AheadParameterName, DataType.Integer, "Holt-Winters fit", Properties.Resources.HoltWintersFittingModel_ResultVariable_Ahead);

            // Details are added after each curve's curve-name item. The fitted curve gets five
            // parameter details, the forecast six and the confidence three, matching the lists
            // UpdateCurveDetails receives.
            var fittedCurve = FittedCurve;
            configurator.AddDetail(fittedCurve, "alpha", null);
            configurator.AddDetail(fittedCurve, "beta", null);
            configurator.AddDetail(fittedCurve, "gamma", null);
            configurator.AddDetail(fittedCurve, ResultNames.SeasonalModelTypeName, null);
            configurator.AddDetail(fittedCurve, ResultNames.FrequencyParameterName, null);
        
            var forecastCurve = ForecastCurve;
            configurator.AddDetail(forecastCurve, "alpha", null);
            configurator.AddDetail(forecastCurve, "beta", null);
            configurator.AddDetail(forecastCurve, "gamma", null);
            configurator.AddDetail(forecastCurve, ResultNames.SeasonalModelTypeName, null);
            configurator.AddDetail(forecastCurve, ResultNames.FrequencyParameterName, null);
            configurator.AddDetail(forecastCurve, ResultNames.AheadParameterName, null);

            var confidenceCurve = ConfidenceCurve;
            configurator.AddDetail(confidenceCurve, "beta", null);
            configurator.AddDetail(confidenceCurve, ResultNames.ConfidenceParameterName, null);
            configurator.AddDetail(confidenceCurve, ResultNames.AheadParameterName, null);
        }

        /// <summary>
        /// Reads the data sorted by x, removes empty y values at the start and end, checks that the
        /// x values are equispaced and unique, and replaces single empty y values in the middle
        /// by the average of their neighbors when allowed.
        /// </summary>
        /// <returns>Whether successful or not.</returns>
        private static bool TryReadData(FittingModelData data, bool allowEmptyValueReplacement, out int count, out double[] xs, out double[] ys, out ColumnOrigin yOrigin, out string errorMessage)
        {
            List<double> xlist = new List<double>();
            List<double> ylist = new List<double>();

            DataValueCursor<double> xCursor = data.CreateXCursor();
            DataValueCursor<double> yCursor = data.CreateYCursor();
            yOrigin = data.GetYOrigin();

            // Any invalid x value fails the whole read. y values are kept as read, and NaN entries
            // are treated as empty values below.
            foreach (var row in data.GetRows(xCursor, yCursor))
            {
                if (!xCursor.IsCurrentValueValid)
                {
                    xs = null;
                    ys = null;
                    count = 0;
                    errorMessage = Properties.Resources.HoltWintersFittingModel_XAxisEmptyValues;
                    yOrigin = null;
                    return false;
                }

                xlist.Add(xCursor.CurrentValue);
                ylist.Add(yCursor.CurrentValue);
            }

            xs = xlist.ToArray();
            ys = ylist.ToArray();

            // Sorts xs and reorders ys along with it, so each x/y pair stays together.
            Array.Sort(xs, ys);

            // Counts leading NaN y values. If every y is NaN, both counts equal the length and
            // count goes negative, which the size check below rejects.
            var countOfEmptyValuesAtStart = 0;
            for (var i = 0; i < xs.Length; i++)
            {
                if (!double.IsNaN(ys[i]))
                    break;
                countOfEmptyValuesAtStart++;
            }
            
            var countOfEmptyEndValues = 0;
            for (var i = xs.Length - 1; i >= 0; i--)
            {
                if (!double.IsNaN(ys[i]))
                    break;
                countOfEmptyEndValues++;
            }

            // remove empty values at start and end
            count = xs.Length - countOfEmptyValuesAtStart - countOfEmptyEndValues;
            // Fewer than four points after trimming is an error. For example, six rows with one
            // empty value at each end leave count 4, which passes.
            if (count < 4)
            {
                errorMessage = Properties.Resources.HoltWintersFittingModel_TooFewPoints;
                return false;
            }

            // Moves the kept block to the front, then truncates. Example: xs [1,2,3,4,5,6] with ys
            // [NaN,10,NaN,14,16,NaN] gives a start count of 1, an end count of 1 and count 4,
            // leaving xs [2,3,4,5] and ys [10,NaN,14,16].
            Array.Copy(xs, countOfEmptyValuesAtStart, xs, 0, count);
            Array.Copy(ys, countOfEmptyValuesAtStart, ys, 0, count);
            Array.Resize(ref xs, count);
            Array.Resize(ref ys, count);

            var startX = xs[0];
            // The expected step comes from the first and last x, here (5 - 2) / 3 = 1. Each x must
            // lie within a thousandth of a step of startX + step * i, so within 0.001 when the
            // step is 1.
            var totalStep = (xs[xs.Length - 1] - startX) / (count - 1.0);

            double previous = double.NaN;
            var epsilon = totalStep * 0.001;

            // check the spacing of the x values and collect empty y values in the middle
            var indicesWithEmptyValuesInTheMiddle = new List<int>();
            for (var i = 0; i < xs.Length; i++)
            {
                // After sorting, duplicates sit next to each other, so comparing with the previous
                // x finds them. previous starts as NaN, which equals nothing.
                if (previous == xs[i])
                {
                    errorMessage = Properties.Resources.HoltWintersFittingModel_MultipleValuesPerCategory;
                    return false;
                }

                var expectedValue = startX + totalStep * i;
                if (xs[i] < expectedValue - epsilon || xs[i] > expectedValue + epsilon)
                {
                    errorMessage = Properties.Resources.HoltWintersFittingModel_NonEquispacedData;
                    return false;
                }

                // The trimmed ends are never NaN, so an empty y here always has neighbors at i - 1
                // and i + 1. Two empty values in a row fail, because the average needs real values
                // on both sides.
                if (double.IsNaN(ys[i]))
                {
                    if (!allowEmptyValueReplacement)
                    {
                        errorMessage = Properties.Resources.HoltWintersFittingModel_EmptyValueInData;
                        return false;
                    }
                    if (indicesWithEmptyValuesInTheMiddle.Count > 0 && indicesWithEmptyValuesInTheMiddle[indicesWithEmptyValuesInTheMiddle.Count - 1] == (i - 1))
                    {
                        errorMessage = Properties.Resources.HoltWintersFittingModel_MultipleEmptyValuesInSuccession;
                        return false;
                    }
                    indicesWithEmptyValuesInTheMiddle.Add(i);
                }
                previous = xs[i];
            }

            foreach (var index in indicesWithEmptyValuesInTheMiddle)
            {
                var previousYValue = ys[index - 1];
                var nextYValue = ys[index + 1];

                // Midpoint of the two neighbors. In the example, ys[1] becomes 10 - (10 - 14) / 2
                // = 12.
                ys[index] = previousYValue - ((previousYValue - nextYValue) / 2);
            }

            errorMessage = null;
            return true; 
        }

        private static void CreateForecastResult(DataFunctionInvocation holtWintersDataFunctionInvocation, Pair<double, double> lastPoint, int? timepointsValue, double[] xs, out ResultValue forecastResult, out ResultValue confidenceResult, out ResultValue predictedXMin, out ResultValue predictedXMax, out ResultValue forecastYMin, out ResultValue forecastYMax, out ResultValue confidenceYMin, out ResultValue confidenceYMax)
        {
            var forecastValues = new List<double>();
            var confidenceLowerValues = new List<double>();
            var confidenceHigherValues = new List<double>();
            
            var predictedOutput = holtWintersDataFunctionInvocation.GetOutput("Predicted");
            // The script sets Predicted to NULL when no interval is wanted or the ahead count is
            // 0. Whenever the output lacks three columns, all eight forecast and confidence values
            // are empty results, which GetActiveRanges skips.
            if (predictedOutput.Columns.Count != 3)
            {
                forecastResult = new ResultValue("Forecast Line Binary Data", new DistinctDataValue(null));
                confidenceResult = new ResultValue("Confidence Line Binary Data", new DistinctDataValue(null));
                predictedXMin = new ResultValue("X Lower Bound Predicted", new DistinctDataValue(null));
                predictedXMax = new ResultValue("X Upper Bound Predicted", new DistinctDataValue(null));
                forecastYMin = new ResultValue("Y Lower Bound Forecast", new DistinctDataValue(null));
                forecastYMax = new ResultValue("Y Upper Bound Forecast", new DistinctDataValue(null));
                confidenceYMin = new ResultValue("Y Lower Bound Confidence", new DistinctDataValue(null));
                confidenceYMax = new ResultValue("Y Upper Bound Confidence", new DistinctDataValue(null));
                return;
            }

            var predictedForecastCursor = (DataValueCursor<double>) predictedOutput.Columns[0].Cursor;
            var predictedConfidenceLowerCursor = (DataValueCursor<double>)predictedOutput.Columns[1].Cursor;
            var predictedConfidenceHigherCursor = (DataValueCursor<double>)predictedOutput.Columns[2].Cursor;

            // Reads every predicted row. Column 0 is the forecast, and columns 1 and 2 are the two
            // interval bounds.
            while (predictedOutput.MoveNext())
            {
                forecastValues.Add(predictedForecastCursor.CurrentValue);
                confidenceLowerValues.Add(predictedConfidenceHigherCursor.CurrentValue);
                confidenceHigherValues.Add(predictedConfidenceLowerCursor.CurrentValue);
            }

            var forecastPoints = new List<Pair<double, double>>();
            var confidenceHigherPoints = new List<Pair<double, double>>();
            var confidenceLowerPoints = new List<Pair<double, double>>();

            var forecastMinX = double.MaxValue;
            var forecastMaxX = double.MinValue;
            var forecastMinY = double.MaxValue;
            var forecastMaxY = double.MinValue;
            var confidenceMinY = double.MaxValue;
            var confidenceMaxY = double.MinValue;

            // Starting the forecast line at the last fitted point makes it continue from the
            // fitted line instead of leaving a gap.
            if (lastPoint != null)
                forecastPoints.Add(lastPoint);

            var startX = xs[0];
            var endX = xs[xs.Length - 1];

            // The step is recomputed from the trimmed xs, which matches the equispacing
            // TryReadData enforced. For xs [2,3,4,5] and an ahead count of 3, the step is 1 and
            // the forecast x values are 6, 7 and 8.
            var step = (endX - startX) / (xs.Length - 1.0);

            // Each point is placed one more step past the last observed x. The x and y bounds
            // cover only these forecast points, not lastPoint.
            for (var i = 0; i < timepointsValue; i++)
            {
                var x = endX + (step * (i + 1));
                var forecastY = forecastValues[i];
                var confidenceLow = confidenceLowerValues[i];
                var confidenceHigher = confidenceHigherValues[i];

                forecastMinX = Math.Min(forecastMinX, x);
                forecastMaxX = Math.Max(forecastMaxX, x);
                forecastMinY = Math.Min(forecastMinY, forecastY);
                forecastMaxY = Math.Max(forecastMaxY, forecastY);
                confidenceMinY = Math.Min(confidenceMinY, confidenceLow);
                confidenceMaxY = Math.Max(confidenceMaxY, confidenceHigher);

                forecastPoints.Add(new Pair<double, double>(x, forecastY));
                confidenceHigherPoints.Add(new Pair<double, double>(x, confidenceLow));
                confidenceLowerPoints.Add(new Pair<double, double>(x, confidenceHigher));
            }

            forecastResult = CreateResult("Forecast Line Binary Data", forecastMinX, forecastMaxX, forecastMinY, forecastMaxY, forecastPoints);
            // The confidence blob holds two lines, one per interval bound. They share the forecast
            // x range and the combined minimum and maximum of the bounds.
            confidenceResult = CreateResult("Confidence Line Binary Data", forecastMinX, forecastMaxX, confidenceMinY, confidenceMaxY, confidenceHigherPoints, confidenceLowerPoints);

            predictedXMin = new ResultValue("X Lower Bound Predicted", forecastMinX);
            predictedXMax = new ResultValue("X Upper Bound Predicted", forecastMaxX);
            forecastYMin = new ResultValue("Y Lower Bound Forecast", forecastMinY);
            forecastYMax = new ResultValue("Y Upper Bound Forecast", forecastMaxY);
            confidenceYMin = new ResultValue("Y Lower Bound Confidence", confidenceMinY);
            confidenceYMax = new ResultValue("Y Upper Bound Confidence", confidenceMaxY);
        }

        private static void CreateFittedResult(DataFunctionInvocation holtWintersDataFunctionInvocation, double[] xs, int count, ref Pair<double, double> lastPoint, out ResultValue fittedResultLine, out ResultValue fittedResultXMin, out ResultValue fittedResultXMax, out ResultValue fittedResultYMin, out ResultValue fittedResultYMax)
        {
            var fittedLineValues = new List<double>();
            var columns = holtWintersDataFunctionInvocation.GetOutput("TimeSeriesFitted");

            // Collects each column value row by row. TimeSeriesFitted is declared as a single
            // column output, so the values arrive in time order.
            while (columns.MoveNext())
            {
                //One fit single line per column
                foreach (var column in columns.Columns)
                {
                    fittedLineValues.Add((double) column.Cursor.CurrentDataValue.ValidValue);
                }
            }

            var fittedPoints = new List<Pair<double, double>>();

            var fittedXMin = double.MaxValue;
            var fittedXMax = double.MinValue;
            var fittedYMin = double.MaxValue;
            var fittedYMax = double.MinValue;

            // The fit may return fewer values than inputs, and these are aligned with the end of
            // xs. Example: count 8 with six fitted values gives an offset of 2, so xs[2] to xs[7]
            // pair with fitted values 0 to 5, and lastPoint ends at xs[7].
            for (var i = 0; i < xs.Length; i++)
            {
                if (i < (count - fittedLineValues.Count))
                    continue;
                var x = xs[i];
                var y = fittedLineValues[i - (count - fittedLineValues.Count)];
                fittedXMin = Math.Min(fittedXMin, x);
                fittedXMax = Math.Max(fittedXMax, x);
                fittedYMin = Math.Min(fittedYMin, y);
                fittedYMax = Math.Max(fittedYMax, y);
                lastPoint = new Pair<double, double>(x, y);
                fittedPoints.Add(lastPoint);
            }

            fittedResultLine = CreateResult("Fitted Line Binary Data", fittedXMin, fittedXMax, fittedYMin, fittedYMax, fittedPoints);

            fittedResultXMin = new ResultValue("X Lower Bound Fit", fittedXMin);
            fittedResultXMax = new ResultValue("X Upper Bound Fit", fittedXMax);
            fittedResultYMin = new ResultValue("Y Lower Bound Fit", fittedYMin);
            fittedResultYMax = new ResultValue("Y Upper Bound Fit", fittedYMax);
        }

        private static ResultValue CreateResult(string resultType, double xlow, double xhigh, double ylow, double yhigh, params List<Pair<double, double>>[] xys)
        {
            // Each point list becomes one LineGeometry. All of them go, with the bounding box,
            // into one multi-line string encoded as well-known binary and returned as a blob under
            // resultType. Note that BoundingBox takes xlow, ylow, xhigh, yhigh, a different order
            // from this method's parameters.
            var bounds = new BoundingBox(xlow, ylow, xhigh, yhigh);
            var areas = new List<LineGeometry>(xys.Length);
            foreach (var points in xys)
            {
                areas.Add(new LineGeometry(points.ToArray()));
            }
            var polyLineWkb = new WKBMultiLineString(new PolyLineGeometry(areas, bounds));
            var blob = polyLineWkb.GetBinaryLargeObject();
            return new ResultValue(resultType, new DistinctDataValue(blob));
        }

        private static int? GetFrequencyFromLevel(TimeHierarchyLevel? timeHierarchyLevel)
        {
            // Maps the axis's lowest time level to the number of observations per seasonal cycle.
            // Unknown levels are logged and give null, which Fit reports as a missing time
            // hierarchy and which a categorical axis treats as unsupported.
            if (timeHierarchyLevel == null)
                return null;
            
            switch (timeHierarchyLevel.Value)
            {
                case TimeHierarchyLevel.Year:
                case TimeHierarchyLevel.IsoYear:
                    // data are coming from a (regular) yearly series
                    return 1;
                case TimeHierarchyLevel.Quarter:
                    // data are quarterly
                    return 4;
                case TimeHierarchyLevel.Month:
                    // data are monthly
                    return 12;
                case TimeHierarchyLevel.Week:
                case TimeHierarchyLevel.IsoWeek:
                case TimeHierarchyLevel.YearAndWeek:
                    // weekly
                    // It could be argued that the number of weeks per year might be slightly quirky but it is still the best practice.
                    return 52; 
                case TimeHierarchyLevel.DayOfMonth:
                case TimeHierarchyLevel.DayOfWeek:
                case TimeHierarchyLevel.DayOfYear:
                    // 7 days per week
                    return 7;
                case TimeHierarchyLevel.Hour:
                    // 24 hours per day
                    return 24;
                case TimeHierarchyLevel.Minute:
                case TimeHierarchyLevel.Second:
                    // 60 minutes per hour, 60 seconds per minute
                    return 60;
                case TimeHierarchyLevel.Millisecond:
                    // 1000 milliseconds per second
                    return 1000;
            }
            Logger.Debug("HoltWinters encountered new TimeHierarchyLevel. Frequency for level is unknown.");//We don't throw an exception because we would rather let the visualization to continue without the fitting model, rather than crashing
            return null;
        }

        private static string GetSeasonalModelTypeString(HoltWintersSeasonalModelType type)
        {
            // The same text is used for the script's seasonal argument and for the seasonal result
            // variable.
            return type == HoltWintersSeasonalModelType.Additive ? "additive" : "multiplicative";
        }

        private static Trigger FrequencyTrigger(DocumentNode documentNode)
        {
            // Fires when the frequency node's preprocessed expression changes. The cast requires
            // the relay's node to be this model.
            return Trigger.CreatePropertyTrigger(((ForecastHoltWintersFittingModel)documentNode).frequency, PreprocessorNode.PropertyNames.PreProcessedExpression);
        }

        private static Trigger TimePointAheadTrigger(DocumentNode documentNode)
        {
            // Same as FrequencyTrigger, but for the time points ahead node.
            return Trigger.CreatePropertyTrigger(((ForecastHoltWintersFittingModel)documentNode).timePointsAhead, PreprocessorNode.PropertyNames.PreProcessedExpression);
        }

        #region Runtime Properties
        private void InitializeRuntimeProperties()
        {
            // Relays changes of the two preprocessed expressions as changes of TimePointsAhead and
            // Frequency, so property triggers on those public names, such as the one in
            // ConfigurePlotDataTriggers, react to expression edits.
            CreateEventRelay(PropertyNames.TimePointsAhead, TimePointAheadTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.Frequency, FrequencyTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }
        #endregion

        #region Result Variables
        private void UpdateResultVariableNames()
        {

            // Removes the entry at position 13 seven times. Each removal shifts the next entry
            // into that slot, so positions 13 to 19 are removed, which in ConfigureModelCore's
            // registration order are alpha through ahead. They are then re-added under the current
            // names and types, and each curve's details are rebound to them.
            for (var i = 0; i < 7; i++)
            {
                ResultVariables.InternalRemoveAt(13);
            }

            ResultVariables.AddNew("alpha", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVariable_Level, DataType.String);
            ResultVariables.AddNew("beta", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVairable_Trend, DataType.String);
            ResultVariables.AddNew("gamma", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVairable_Seasonal, DataType.String);
            ResultVariables.AddNew(ResultNames.SeasonalModelTypeName, Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVariable_SeasonalType, DataType.String);
            ResultVariables.AddNew(ResultNames.FrequencyParameterName, Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVariable_Frequency, DataType.Integer);
            ResultVariables.AddNew(ResultNames.ConfidenceParameterName, Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVariable_Confidence, DataType.Real);
            ResultVariables.AddNew(ResultNames.AheadParameterName, Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_ResultVariable_Ahead, DataType.Integer);

            UpdateCurveDetails(FittedCurve.Details, new[] { "alpha", "beta", "gamma", ResultNames.SeasonalModelTypeName, ResultNames.FrequencyParameterName });
            UpdateCurveDetails(ForecastCurve.Details, new[] { "alpha", "beta", "gamma", ResultNames.SeasonalModelTypeName, ResultNames.FrequencyParameterName, ResultNames.AheadParameterName });
            UpdateCurveDetails(ConfidenceCurve.Details, new[] { "beta", ResultNames.ConfidenceParameterName, ResultNames.AheadParameterName });

            // With manual updating on, the stored manual results are reset once the variables have
            // been replaced.
            if (ManualUpdate)
            {
                ResetManualResults();
            }
        }

        /// <summary>
        /// Each pass takes the item at index 1, re-creates it for the named variable while keeping
        /// its label, tooltip and formatter settings, removes it and appends the copy. With [name,
        /// a, b, c] and three names, this goes to [name, b, c, a'], then [name, c, a', b'], then
        /// [name, a', b', c']. The collection must hold exactly one item per name after the
        /// curve-name item.
        /// </summary>
        private void UpdateCurveDetails(ReferenceDetailItemCollection referenceDetailItemCollection, string[] names)
        {
            foreach (var name in names)
            {
                var oldItemDetail = referenceDetailItemCollection[1];

                var newItemDetail = new ResultVariableReferenceItemDetail(ResultVariables[name])
                {
                    ShowInLabel = oldItemDetail.ShowInLabel,
                    ShowInTooltip = oldItemDetail.ShowInTooltip,
                    Formatter = oldItemDetail.Formatter
                };
                referenceDetailItemCollection.InternalRemoveAt(1);
                referenceDetailItemCollection.Add(newItemDetail);
            }
        }
        #endregion
        
        #region Data function invocations

        private DataFunctionInvocation CreateHoltWintersDataFunctionInvocation(double[] ys, int frequencyParam, int timePointsAheadParam, ColumnOrigin ysOrigin)
        {
            // Null parameters become NULL so that the script optimizes them. Invariant formatting
            // keeps the decimal point a period, so 0.3 is written as 0.3 even under a culture that
            // uses a comma.
            var levelInput = Level != null ? Level.Value.ToString(NumberFormatInfo.InvariantInfo) : "NULL";
            // When a component is turned off, FALSE is sent whatever Trend or Seasonal holds.
            // Otherwise the script gets NULL or the number.
            var trendInput = UseTrend ?  Trend != null ? Trend.Value.ToString(NumberFormatInfo.InvariantInfo) : "NULL" : "FALSE";
            var seasonalInput = UseSeasonal ?  Seasonal != null ? Seasonal.Value.ToString(NumberFormatInfo.InvariantInfo) : "NULL" : "FALSE";
            var confidenceLevelParam = ConfidenceLevel.ToString(NumberFormatInfo.InvariantInfo);
            // Intervals are computed when either curve that uses them is visible. Hiding both
            // curves leaves Predicted NULL.
            var calculateConfidence = ForecastCurve.Visible || ConfidenceCurve.Visible;
            var hwPredictionInterval = calculateConfidence ? "TRUE" : "FALSE";

            var backingScript = new StringBuilder();
            backingScript.AppendLine("library(EltenoStats, quietly=TRUE);");
            // Example: defaults with no seasonality give alpha = NULL, beta = NULL, gamma = FALSE,
            // seasonal = "additive", frequency = 1, n.ahead = 4, prediction.interval = TRUE, level
            // = 0.95.
            backingScript.AppendFormat(Localization.InvariantCulture, "hw <- HoltWintersForecast(TimeSeriesValues, alpha = {0}, beta = {1}, gamma = {2}, seasonal = \"{3}\", frequency = {4}, n.ahead = {5}, prediction.interval = {6}, level = {7});", levelInput, trendInput, seasonalInput, GetSeasonalModelTypeString(SeasonalModelType), frequencyParam, timePointsAheadParam, hwPredictionInterval, confidenceLevelParam);
            // The fitted values come from the first column of fitHW, and the smoothing parameters
            // from the second column of hwSmoothParam. CreateAlphaBetaGammaResult reads those
            // parameters by row as alpha, beta and gamma.
            backingScript.AppendLine("TimeSeriesFitted = hw$fitHW[,1];");
            backingScript.AppendLine("SmoothParam = hw$hwSmoothParam[,2];");
            // Predicted takes columns 2 to 4 of predictHW, the three columns CreateForecastResult
            // needs. With no interval or no ahead points it is NULL.
            if (calculateConfidence && timePointsAheadParam > 0)
            {
                backingScript.AppendLine("Predicted = hw$predictHW[,2:4];");
            }
            else
            {
                backingScript.AppendLine("Predicted = NULL");
            }

            var properties = new Dictionary<string, string>
            {
                ["script"] = backingScript.ToString(),
                ["forcelocalengine"] = "true",
            };
            var timeSeriesValuesInput = new InputParameter("TimeSeriesValues", "TimeSeriesValues", ParameterType.Column, "TimeSeriesValuesInfo", false, new Dictionary<string, string>(), DataType.AvailableDataTypes);
            var timeSeriesFittedOutput = new OutputParameter("TimeSeriesFitted", "TimeSeriesFitted", ParameterType.Column, "TimeSeriesFittedInfo", new Dictionary<string, string>());
            var predictedOutput = new OutputParameter("Predicted", "Predicted", ParameterType.Table, "PredictedInfo", new Dictionary<string, string>());
            var smoothParamValuesOutput = new OutputParameter("SmoothParam", "SmoothParam", ParameterType.Column, "SmoothParamValues", new Dictionary<string, string>());

            var inputDataReaders = new Dictionary<string, DataRowReader>();
            // The y values reach the script directly through ValuesReader, in the sorted and
            // gap-filled order TryReadData produced.
            var columnReader = new ValuesReader("TimeSeriesValues", ys, ysOrigin);
            inputDataReaders.Add("TimeSeriesValues", columnReader);

            var invocation = new DataFunctionInvocation(
                new DataFunctionDefinition(
                    "HoltWintersDefinition",
                    DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor,
                    new[] { timeSeriesValuesInput },
                    new[] { timeSeriesFittedOutput, predictedOutput, smoothParamValuesOutput },
                    "HoltWintersDefinitionDescription",
                    "HoltWintersDefinitionDisplayName",
                    properties,
                    false,
                    Guid.Empty,
                    null,
                    null,
                    null,
                    null,
                    true),
                inputDataReaders,
                new ImportContext(this),
                false);
            
            return invocation;
        }

        private void CreateAlphaBetaGammaResult(DataFunctionInvocation holtWintersDataFunctionInvocation, out ResultValue levelValue, out ResultValue trendValue, out ResultValue seasonalValue)
        {
            var smoothingParamsValues = new List<double>();
            var output = holtWintersDataFunctionInvocation.GetOutput("SmoothParam");
            // Each row is rounded to four decimals, so 0.123456 becomes 0.1235. For beta and
            // gamma, a value of -1 is shown as the disabled text.
            var cursorSmoothingParams = (DataValueCursor<double>)output.Columns[0].Cursor;
            while (output.MoveNext())
            {
                var smoothParam = (double)cursorSmoothingParams.CurrentDataValue.ValidValue;
                smoothingParamsValues.Add(System.Math.Round(smoothParam, 4));
            }

            var levelValueString = new StringBuilder();
            // Alpha has no disabled case. When Level is null, the automatic label is appended
            // after the number.
            levelValueString.Append(smoothingParamsValues[0].ToString());
            if (Level == null)
                levelValueString.AppendFormat(" ({0})", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_InputAutomatic);

            var trendValueString = new StringBuilder();
            var trend = smoothingParamsValues[1];

            // The disabled text is shown either when the user turned the trend off or when the
            // script returned -1. Otherwise the number is shown, with the automatic label if Trend
            // is null.
            if (!UseTrend || trend == -1.0)
            {
                trendValueString.Append(Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_InputDisabled);
            }
            else
            {
                trendValueString.Append(trend.ToString());
                if (Trend == null)
                    trendValueString.AppendFormat(" ({0})", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_InputAutomatic);
            }

            var seasonalValueString = new StringBuilder();
            var seasonal = smoothingParamsValues[2];

            // Same rule as beta, using UseSeasonal and Seasonal.
            if (!UseSeasonal || seasonal == -1.0)
            {
                seasonalValueString.Append(Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_InputDisabled);
            }
            else
            {
                seasonalValueString.Append(seasonal.ToString());
                if (Seasonal == null)
                    seasonalValueString.AppendFormat(" ({0})", Elteno.Dxp.Application.Properties.Resources.HoltWintersFittingModel_InputAutomatic);
                
            }

            levelValue = new ResultValue("alpha", new DistinctDataValue(levelValueString.ToString()));
            trendValue = new ResultValue("beta", new DistinctDataValue(trendValueString.ToString()));
            seasonalValue = new ResultValue("gamma", new DistinctDataValue(seasonalValueString.ToString()));
        }
        #endregion // Data function invocations

        #region Classes

        /// <summary>
        /// A reader class that only has a single column that should be used in HoltWinters analysis
        /// It has to be excluded from the data flow (no null removal etc)
        /// </summary>
        private class ValuesReader : DataRowReader
        {
            /// <summary>
            /// values refers to the caller's array without copying it, and rowIndex is -1 before
            /// the first row.
            /// </summary>
            private readonly double[] values;
            private readonly DataRowReaderColumnCollection columnsImpl;
            private int rowIndex;

            public ValuesReader(string name, double[] ys, ColumnOrigin ysOrigin)
            {
                values = ys;
                // A single Real column with a mutable cursor. MoveNextCore writes each value into
                // it, so the one cursor always shows the current row.
                var column = new DataRowReaderColumn(name, DataType.Real, new DataColumnProperties(), DataValueCursor.CreateMutableCursor(DataType.Real), ysOrigin);
                columnsImpl = new DataRowReaderColumnCollection(new[] { column }, null);
                rowIndex = -1;
            }

            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
            {
                return columnsImpl;
            }

            protected override ResultProperties GetResultPropertiesCore()
            {
                return new ResultProperties();
            }

            /// <summary>
            /// Advances and copies values[rowIndex] into the cursor, returning false once past the
            /// end. Three values give true three times, then false.
            /// </summary>
            protected override bool MoveNextCore()
            {
                rowIndex++;
                if (rowIndex >= values.Length )
                    return false;
                ((MutableValueCursor<double>)columnsImpl[0].Cursor).MutableDataValue.ValidValue = values[rowIndex];
                return true;
            }

            protected override void ResetCore()
            {
                // Goes back to before the first row so the values can be read again.
                rowIndex = -1;
            }
        }

		/// <summary>
		/// Holds the blob key and mappers that CreateCurveEvaluator chose. When the curve is drawn,
		/// it turns the stored multi-line blob into device-space point lists.
		/// </summary>
		private class HoltWintersCurveEvalutor : ICurveEvaluator
		{
			private readonly string resultKey;
			private readonly DeviceMapper xDeviceMapper;
			private readonly DeviceMapper yValuesMapper;

			public HoltWintersCurveEvalutor(string resultKey, DeviceMapper xDeviceMapper, DeviceMapper yValuesMapper)
			{
				this.resultKey = resultKey;
				this.xDeviceMapper = xDeviceMapper;
				this.yValuesMapper = yValuesMapper;
			}

		    public IList<IList<PointF>> Evaluate(ResultValueCollection resultValues, Plot2dViewContext context, Plot2dPanel panel)
		    {
                // Reads the blob under resultKey from the result values and maps it to device
                // segments with the x and y mappers.
                return ColumnValuesLineEvaluator.FromBlobToDeviceSegments(resultValues, resultKey, xDeviceMapper, null, yValuesMapper, null);
		    }
		}
        #endregion
    }
}
