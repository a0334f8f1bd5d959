/*
 * Nested helper types of BoxPlot that adapt axes and describe box areas. AggregatedYAxisWrapper
 * and AnnotatingAggregationMethodAxis forward node-context queries and invariant checks to the
 * axis they wrap. AnnotatingAggregationMethodAxis presents a ScaleAxis whose expression has every
 * alias replaced by an aggregation method name, and it type-checks that rewritten expression in
 * the wrapped axis's context. AreaRange turns two box measures into a numeric range, which it can
 * test values against or render as a selection expression. Operator tells AreaRange whether each
 * boundary value counts as inside.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using static Elteno.Dxp.Application.Visuals.LineChart;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
namespace Elteno.Dxp.Application.Visuals
{
	public sealed partial class BoxPlot : TrellisVisualization, IFittingModelHost, IColorRuleVisualization, IColorAxis, IXyAxes
	{
		/// <summary>
		/// Inclusive makes AreaRange use &gt;= or &lt;= at that boundary; Exclusive makes it use
		/// &gt; or &lt;.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute()]
		internal enum Operator
		{
			Exclusive,
			Inclusive
		}
		internal partial class AggregatedYAxisWrapper : IDataAxis, INodeContext
		{
			/// <summary>
			/// Delegates to the wrapped axis's Context, so ancestry checks answer as if asked of
			/// the wrapped axis.
			/// </summary>
			public bool IsDescendantOf(DocumentNode node)
			{
				return this.wrapped.Context.IsDescendantOf(node);
			}
			void IDataAxis.EnsureInvariants()
			{
				this.wrapped.EnsureInvariants();
			}
		}
		/// <summary>
		/// Read-only view of a ScaleAxis. Name and DisplayName both return the aggregation method.
		/// Setters throw NotSupportedException, and most other members delegate to the wrapped
		/// axis.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute()]
		internal class AnnotatingAggregationMethodAxis : IDataAxis, INodeContext
		{
			private readonly string aggregationMethod;
			private readonly string nameOfAnnotatedAxis;
			private readonly ScaleAxis wrappedAxis;
			public AnnotatingAggregationMethodAxis(string nameOfAnnotatedAxis, ScaleAxis wrappedAxis, string aggregationMethod):base()
			{
				this.nameOfAnnotatedAxis = nameOfAnnotatedAxis;
				this.wrappedAxis = wrappedAxis;
				this.aggregationMethod = aggregationMethod;
			}
			public string AnnotatesAxis
			{
				get
				{
					return this.nameOfAnnotatedAxis;
				}
			}
			public string AggregationMethod
			{
				get
				{
					return this.aggregationMethod;
				}
			}
			public Dictionary<string, AxisExpressionParsed> AnnotationExpressions
			{
				get
				{
					// A new dictionary is built on every get. It maps each unpivot category name
					// to a parsed expression.
					var annotationExpressions = new Dictionary<string, AxisExpressionParsed>();
					var i = 0;
					foreach (var axisExpressionParsed in this.PlotExpressionParsed.AxisExpressions)
					{
						// Pairs the i-th parsed expression with the i-th expression of the wrapped
						// PlotExpression. It passes the keys already added so the name builder can
						// see which names are taken.
						var unpivotedCategoryName = PlotDataConfigurationBuilder.CreateUnpivotCategoryName(this.wrappedAxis.PlotExpression.AxisExpressions[i], annotationExpressions.Keys);
						annotationExpressions.Add(unpivotedCategoryName, axisExpressionParsed);
						i++;
					}
					return annotationExpressions;
				}
			}
			public AxisMode AxisMode
			{
				get
				{
					return this.Wrapped.AxisMode;
				}
			}
			public ICategoricalAxis Categorical
			{
				get
				{
					return this.Wrapped.Categorical;
				}
			}
			public IDataColumn Column
			{
				get
				{
					return this.Wrapped.Column;
				}
			}
			public AxisConfiguration Configuration
			{
				get
				{
					// Always numeric-only with multiple axes and the second flag set to true. The
					// transformation, split and multiple-scaling flags are copied from the wrapped
					// axis.
					var wrappedConfig = this.Wrapped.Configuration;
					return AxisConfiguration.NumericOnlyMultipleAxis(wrappedConfig.SupportsTransformations, true, wrappedConfig.SupportsSplit, wrappedConfig.SupportsMultipleScalings);
				}
			}
			public string ConfigurationError
			{
				get
				{
					return this.Wrapped.ConfigurationError;
				}
			}
			public IContinuousAxis Continuous
			{
				get
				{
					return this.Wrapped.Continuous;
				}
			}
			public string DisplayName
			{
				get
				{
					return this.Name;
				}
			}
			public string ErrorMessage
			{
				get
				{
					return this.Wrapped.ErrorMessage;
				}
			}
			public bool ForceIncludeAsMeasure
			{
				get
				{
					return this.Wrapped.ForceIncludeAsMeasure;
				}
			}
			public string ForcedMeasureName
			{
				get
				{
					return this.Wrapped.ForcedMeasureName;
				}
			}
			public PlotExpressionParsed PlotExpressionParsed
			{
				get
				{
					// The lambda ignores its argument, so every alias becomes the aggregation
					// method name. The expression is recomputed on each access.
					var aggregatedExpression = this.wrappedAxis.PlotExpression.ReplaceAliases(_ => this.aggregationMethod);
					return aggregatedExpression;
				}
				set
				{
					throw new NotSupportedException();
				}
			}
			public ExpressionOrException<PlotExpressionTypeChecked, Elteno.Dxp.Data.Exceptions.ExpressionException> PlotExpressionTypeChecked
			{
				get
				{
					// A parse failure is returned as its ParseException instead of being thrown.
					var aggregatedExpression = this.PlotExpressionParsed;
					if (!aggregatedExpression.IsValid)
						return new ExpressionOrException<PlotExpressionTypeChecked, Elteno.Dxp.Data.Exceptions.ExpressionException>(aggregatedExpression.ParseException);

					// Names are qualified with the data table name only when a table reference
					// exists; otherwise the expression is type-checked unqualified.
					var wrappedDataTable = this.wrappedAxis.Context.GetService<VisualizationData>().DataTableReference;

					if (wrappedDataTable != null)
					{
						aggregatedExpression = aggregatedExpression.QualifyNames(wrappedDataTable.Name);
					}
					string property;
					// Type checking uses the wrapped axis's context and the property it reports.
					var context = this.wrappedAxis.CreateTypeCheckContext(out property);
					try
					{
						return new ExpressionOrException<PlotExpressionTypeChecked, Elteno.Dxp.Data.Exceptions.ExpressionException>(aggregatedExpression.CreateTypecheckedExpression(context, property));
					}
					catch (Elteno.Dxp.Data.Exceptions.ExpressionTypeException e)
					{
						return new ExpressionOrException<PlotExpressionTypeChecked, Elteno.Dxp.Data.Exceptions.ExpressionException>(e);
					}
				}
			}
			public bool IsInner
			{
				get
				{
					return false;
				}
			}
			public string Name
			{
				get
				{
					return this.aggregationMethod;
				}
			}
			public Elteno.Dxp.Data.Visuals.INumericRowMapper RowMapper
			{
				get
				{
					return this.Wrapped.RowMapper;
				}
			}
			public AxisEvaluationMode EvaluationMode
			{
				// Fixed at AllData; assigning a mode throws.
				get { return AxisEvaluationMode.AllData; }
				set { throw new NotSupportedException(); }
			}

			/// <summary>
			/// Gives the delegating members the ScaleAxis through the IDataAxis interface.
			/// </summary>
			private IDataAxis Wrapped
			{
				get
				{
					return this.wrappedAxis;
				}
			}
			/// <summary>
			/// Ancestor and service lookups are answered by the wrapped axis's context, so this
			/// wrapper finds the same document nodes and services it does.
			/// </summary>
			public T GetAncestor<T>() where T : DocumentNode
			{
				return this.wrappedAxis.Context.GetAncestor<T>();
			}
			public T GetService<T>() where T : class
			{
				return this.wrappedAxis.Context.GetService<T>();
			}
			public bool IsDescendantOf(DocumentNode node)
			{
				return this.wrappedAxis.Context.IsDescendantOf(node);
			}
			void IDataAxis.EnsureInvariants()
			{
				this.wrappedAxis.EnsureInvariants();
			}
		}
		/// <summary>
		/// Pairs a BoxAreaDefinition with the numeric range between its lower and upper measures.
		/// The range is fixed at construction.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute()]
		internal sealed class AreaRange
		{
			private readonly BoxAreaDefinition definition;
			private readonly Elteno.Dxp.Data.Range dataRange;
			public BoxAreaDefinition Definition
			{
				get
				{
					return this.definition;
				}
			}
			public Elteno.Dxp.Data.Range DataRange
			{
				get
				{
					return this.dataRange;
				}
			}
			public AreaRange(BoxMeasures boxMeasures, BoxAreaDefinition definition):base()
			{
				this.definition = definition;
				// Both bounds are looked up from the BoxMeasures passed in. They are used as given
				// and not reordered.
				var lowerMeasureValue = boxMeasures.GetMeasureValue(definition.LowerMeasure);
				var upperMeasureValue = boxMeasures.GetMeasureValue(definition.UpperMeasure);
				this.dataRange = new Elteno.Dxp.Data.Range(lowerMeasureValue, upperMeasureValue);
			}
			/// <summary>
			/// Builds a two-sided filter over baseExpression. With a base of [X], an inclusive
			/// lower bound and an exclusive upper bound, the result is (([X]) &gt;= L) AND (([X])
			/// &lt; H). L and H are the bounds formatted as Real constants.
			/// </summary>
			public string GetSelectionExpression(string baseExpression)
			{
				String formattedRangeLow = DataType.Real.Accept<String>(new FormatConstantVisitor(this.dataRange.Low));
				String formattedRangeHigh = DataType.Real.Accept<String>(new FormatConstantVisitor(this.dataRange.High));
				return Localization.FormatInvariant("(({0}) {1} {2}) AND (({0}) {3} {4})",
					baseExpression,
					this.definition.LowerOperator == Operator.Inclusive
						? ">="
						: ">",
					formattedRangeLow,
					this.definition.UpperOperator == Operator.Inclusive
						? "<="
						: "<",
					formattedRangeHigh
					);
			}
			/// <summary>
			/// A value is inside only if it passes both thresholds. For example, with range 1 to 5,
			/// an inclusive lower bound and an exclusive upper bound, 1 and 3 are contained but 5
			/// is not.
			/// </summary>
			public bool Contains(double value)
			{
				return this.IsContainedLowerThreshold(value) && this.IsContainedUpperThreshold(value);
			}
			private bool IsContainedUpperThreshold(double value)
			{
				// The strict comparison holds whatever the operator. The Inclusive case only adds
				// the value equal to High.
				return (this.Definition.UpperOperator == Operator.Inclusive && this.DataRange.High >= value) || (this.DataRange.High > value);
			}
			private bool IsContainedLowerThreshold(double value)
			{
				// The same rule applies at the low end: Inclusive adds only the value equal to
				// Low.
				return (this.Definition.LowerOperator == Operator.Inclusive && this.DataRange.Low <= value) || (this.DataRange.Low < value);
			}
		}
		/// <summary>
		/// Property names created from fixed strings for this visualization's document node
		/// properties.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Color = DocumentNode.PropertyNames.CreatePropertyName("Color");
			public static readonly PropertyName ComparisonCirclesArea = DocumentNode.PropertyNames.CreatePropertyName("ComparisonCirclesArea");
			public static readonly PropertyName Details = DocumentNode.PropertyNames.CreatePropertyName("Details");
			public static readonly PropertyName FittingModels = DocumentNode.PropertyNames.CreatePropertyName("FittingModels");
			public static readonly PropertyName LegendReferencePoints = DocumentNode.PropertyNames.CreatePropertyName("LegendReferencePoints");
			public static readonly PropertyName ReferenceLines = DocumentNode.PropertyNames.CreatePropertyName("ReferenceLines");
			public static readonly PropertyName ReferencePoints = DocumentNode.PropertyNames.CreatePropertyName("ReferencePoints");
			public static readonly PropertyName TableArea = DocumentNode.PropertyNames.CreatePropertyName("TableArea");
			public static readonly PropertyName X = DocumentNode.PropertyNames.CreatePropertyName("X");
			public static readonly PropertyName Y = DocumentNode.PropertyNames.CreatePropertyName("Y");
		}
	}
}
