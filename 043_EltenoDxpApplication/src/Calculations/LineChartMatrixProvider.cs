/*
 * Ties a line chart to a NumericCrossMatrixProvider built from a clone of that chart, and stores a
 * text annotation that describes the chart's axes. The constructor checks the chart and its data
 * view, records the chart reference, builds the annotation, and then creates the matrix provider
 * from the cloner's output and the document service. Serialization writes three properties, and
 * the deserialization constructor reads them back under the same property names.
 * CalculateAverageMasterFromMarked reads the marked rows from the live referenced chart and hands
 * the averaging to the matrix provider, while Clear drops the reference and clears the provider.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Calculations
{
    /// <summary>
    /// A provider of spectrum matrix data for a given line chart.
    /// </summary>
    [PersistenceVersion(10, 10)]
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal sealed class LineChartMatrixProvider : DocumentNode
    {
        /// <summary>
        /// Annotation text, set only when the node is built or deserialized, so it describes the
        /// chart as it was at that moment.
        /// </summary>
        private readonly UndoableProperty<string> description;
        /// <summary>
        /// Clear sets this to null, so LineChartReference and CalculateAverageMasterFromMarked must
        /// cope with a missing chart.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<LineChart> lineChart;

        /// <summary>
        /// Built from the cloned chart, not from the chart held in the reference above.
        /// </summary>
        private readonly UndoableProperty<NumericCrossMatrixProvider> matrixProvider;

        #region Constructors

        /// <summary>
        /// A null chart is rejected by the argument check, and a chart without a data view throws
        /// InvalidOperation. The cloner is called once, and the Visual it returns becomes the
        /// source of the matrix provider.
        /// </summary>
        public LineChartMatrixProvider(LineChart lineChart, Func<LineChart, Visual> cloner)
        {
            Robustness.ValidateArgumentNotNull(nameof(lineChart), lineChart);

            // This check runs before any property is created, so a chart without a view never
            // produces a partly built node.
            if (lineChart.PlotDataModel.View == null)
            {
                throw ExceptionHelper.InvalidOperation("The data view for the plot should not be null.");
            }

            CreateProperty(PrivatePropertyNames.LineChartReference, out this.lineChart, lineChart);
            // The annotation is computed once here, so later changes to the chart's axes do not
            // show up in Description.
            CreateProperty(PrivatePropertyNames.Annotation, out description, GetAnnotationForLineChart(lineChart));

            // The Document is looked up through the chart's context service, so the chart must
            // belong to a context that offers one.
            var crossMatrixProvider = new NumericCrossMatrixProvider(cloner(lineChart), lineChart.Context.GetService<Document>());
            CreateProperty(PrivatePropertyNames.CrossReader, out matrixProvider, crossMatrixProvider);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Each property is read by its name, so the order of reads here need not match the order
        /// of writes in GetObjectData.
        /// </summary>
        private LineChartMatrixProvider(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.CrossReader, out matrixProvider);
            DeserializeProperty(info, context, PrivatePropertyNames.LineChartReference, out lineChart);
            DeserializeProperty(info, context, PrivatePropertyNames.Annotation, out description);
        }

        #endregion

        #region Public properties

        public string Description
        {
            get { return description.Value; }
        }

        public LineChart LineChartReference
        {
            get { return lineChart.Value; }
        }

        /// <summary>
        /// Gets the matrix provider.
        /// </summary>
        public NumericCrossMatrixProvider MatrixProvider
        {
            get { return matrixProvider.Value; }
        }
        #endregion

        /// <summary>
        /// Returns null when the chart reference has been cleared, and an empty list when no rows
        /// are marked. Otherwise it passes the marked rows of the live chart to the matrix
        /// provider, which was built from a clone.
        /// </summary>
        public List<double> CalculateAverageMasterFromMarked()
        {
            var lineChartReference = LineChartReference;

            if (lineChartReference == null)
            {
                return null;
            }

            var markedRows = lineChartReference.PlotDataModel.GetMarkedRows_DoNotUseForNewCode();

            if (markedRows == null || markedRows.IsEmpty)
            {
                return new List<double>();
            }
            
            return MatrixProvider.CalculateAverageMasterFromMarked(markedRows);
        }

        /// <summary>
        /// After this call LineChartReference is null, so CalculateAverageMasterFromMarked returns
        /// null. The provider object itself stays in place and is only cleared.
        /// </summary>
        public void Clear()
        {
            lineChart.Value = null;
            MatrixProvider.Clear();
        }

        /// <summary>
        /// Writes the same three properties that the deserialization constructor reads. A new
        /// property has to be added on both sides.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, matrixProvider);
            SerializeProperty(info, context, lineChart);
            SerializeProperty(info, context, description);
        }

        #region Annotation
        /// <summary>
        /// Builds the text in three blocks separated by blank lines: a header, the Y axis
        /// expressions with their scale, the X axis expressions with their mode, and finally the
        /// break-on-empty flag. For example, a categorical X axis gets a mode line but no scale
        /// line.
        /// </summary>
        private static string GetAnnotationForLineChart(LineChart lineChart)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(Resources.AnnotationLineChartMatrixHeader);
            builder.AppendLine();

            StringBuilder parsedExpressions = new StringBuilder();
            // Each axis expression is pretty-printed on its own line. The lines are collected into
            // one builder and passed as a single format argument.
            foreach (AxisExpressionParsed axisExpression in lineChart.YAxis.PlotExpression.AxisExpressions)
            {
                parsedExpressions.AppendLine(axisExpression.PrettyPrint());
            }

            // The resource strings are format patterns, filled using the current culture.
            builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixYAxis, Resources.AnnotationLineChartMatrixExpressions, parsedExpressions);
            builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixScale, GetScale(lineChart.YAxis));

            builder.AppendLine();
            builder.AppendLine();

            // A fresh builder is needed here so the X axis block does not repeat the Y axis
            // expressions.
            parsedExpressions = new StringBuilder();
            foreach (AxisExpressionParsed axisExpression in lineChart.XAxis.PlotExpression.AxisExpressions)
            {
                parsedExpressions.AppendLine(axisExpression.PrettyPrint());
            }

            builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixXAxis, Resources.AnnotationLineChartMatrixExpressions, parsedExpressions);

            // Only a continuous X axis reports a scale. Any other axis mode is described as
            // categorical.
            if (lineChart.XAxis.AxisMode.Equals(AxisMode.Continuous))
            {
                builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixAxisMode, Resources.AnnotationLineChartMatrixContinuous);
                builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixScale, GetScale(lineChart.XAxis));
            }
            else
            {
                builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixAxisMode, Resources.AnnotationLineChartMatrixCategorical);
            }

            builder.AppendLine();
            builder.AppendLine();

            // The chart's BreakOnEmpty value is inserted into the resource pattern, followed by a
            // final line break.
            builder.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, Resources.AnnotationLineChartMatrixBreakOnEmpty, lineChart.BreakOnEmpty);
            builder.AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Only a Log10 transform produces the log-scaled text. Every other transform type is
        /// reported as unscaled.
        /// </summary>
        private static string GetScale(ScaleAxis axis)
        {
            if (axis.TransformType != AxisTransformType.Log10)
            {
                return Resources.AnnnotationLineChartMatrixScale_NoScale;
            }
            else
            {
                return Resources.AnnnotationLineChartMatrixScale_Log10Scaled;
            }
        }

        #endregion

        #region New propertynames
        /// <summary>
        /// Property names for <see cref="LineChartMatrixProvider"/>.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// This constructor is protected to ensure that PropertyNames can be subclassed.
            /// But it is not public since there should be no reason to instantiate this class.
            /// </summary>
            protected PropertyNames() { }
        }

        /// <summary>
        /// These names are the keys under which the properties are created, serialized and
        /// deserialized. The line chart reference is stored under the name "LineChart".
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            /// <summary>
            /// The annotation text.
            /// </summary>
            public static readonly PropertyName Annotation = CreatePropertyName("Annotation");

            /// <summary>
            /// The cross matrix reader.
            /// </summary>
            public static readonly PropertyName CrossReader = CreatePropertyName("CrossReader");

            /// <summary>
            /// Flags if individual scaling should be applied on the means in the cross product.
            /// </summary>
            public static readonly PropertyName IndividualScaling = CreatePropertyName("IndividualScaling");

            /// <summary>
            /// Flags if the means in the cross product should be interpolated to a desired independent axis.
            /// </summary>
            public static readonly PropertyName Interpolate = CreatePropertyName("Interpolate");

            /// <summary>
            /// The current line chart reference.
            /// </summary>
            public static readonly PropertyName LineChartReference = CreatePropertyName("LineChart");

            /// <summary>
            /// The current independent axis continuous setting.
            /// </summary>
            public static readonly PropertyName XAxisContinuous = CreatePropertyName("XAxisContinuous");

            /// <summary>
            /// The current independent axis transform setting.
            /// </summary>
            public static readonly PropertyName XAxisTransform = CreatePropertyName("XAxisTransform");

            /// <summary>
            /// The current dependent axis transform setting.
            /// </summary>
            public static readonly PropertyName YAxisTransform = CreatePropertyName("YAxisTransform");
        }
        #endregion
    }
}
