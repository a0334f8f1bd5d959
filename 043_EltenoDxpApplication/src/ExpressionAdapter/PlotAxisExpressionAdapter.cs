/*
 * Adapts one plot Axis to IExpressionAdapter, so expression-editing code can read and change the
 * axis expression without working on the axis directly. Most members forward to the wrapped axis,
 * its Configuration, or services found through its context. Capability flags combine the axis
 * mode, the axis configuration and the visualization's aggregation setting. Writes either assign
 * the plot expression directly or go through PlotHeuristics. ModificationTrigger combines triggers
 * on the table reference, data functions, selected axis properties, the plot data model build and
 * categorical coloring, so observers refresh when any of them changes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Framework.DocumentModel;
using Trigger = Elteno.Dxp.Framework.DocumentModel.Trigger;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    internal class PlotAxisExpressionAdapter : IExpressionAdapter
    {
        /// <summary>
        /// Maps a referenced table to a trigger on its column collection. It is kept in one static
        /// field and passed to CreateMutablePropertyTrigger each time ModificationTrigger is built.
        /// </summary>
        static readonly ReferenceTriggerDeclarer<DataTable> OnChangeTableReferenceTrigger = OnChangeTableReferenceTriggerPrivate;

        private readonly Axis axis;

        /// <summary>
        /// The cast means an IDataAxis that is not an Axis throws InvalidCastException here rather
        /// than failing later.
        /// </summary>
        public PlotAxisExpressionAdapter(IDataAxis axis)
        {
            this.axis = (Axis)axis;
        }

        public PlotAxisExpressionAdapter(Axis axis)
        {
            this.axis = axis;
        }

        public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table)
        {
            return new AxisExpressionParsed[] { };
        }

        public void Validate(PlotExpressionParsed expression)
        {
        }

        public bool SupportsAlias => true;

        /// <summary>
        /// The null-conditional makes this false, not a NullReferenceException, when no axis is
        /// held; the same holds for AllowContinuous.
        /// </summary>
        public bool AllowCategorical => ((IDataAxis)axis)?.Categorical != null;

        public bool AllowContinuous => ((IDataAxis)axis)?.Continuous != null;

        /// <summary>
        /// A categorical axis always accepts several expressions; for any other mode the axis
        /// configuration decides.
        /// </summary>
        public bool AllowMultiple => axis.AxisMode == AxisMode.Categorical || this.axis.Configuration.SupportsMultipleExpressions;

        public bool AllowsPreProcessorSyntax => true;

        public Axis Axis => axis;

        public IDataPropertyRegistry DataPropertyRegistry => NodeContext.GetService<IDataPropertyRegistry>();

        public DataTable DataTable => axis.DataTable;

        public string ErrorMessage => axis.ErrorMessage;

        public string Expression
        {
            get => axis.Expression;
            set => axis.Expression = value;
        }

        /// <summary>
        /// Probes only expression index 0. It is true only when GetColorCategory finds categorical
        /// coloring by column names that applies to this axis.
        /// </summary>
        public bool HasColor => GetColorCategory(0) != null;

        public virtual PlotExpressionParsed InternalExpressions => axis.PlotExpression;

        public bool IsAggregationEnabled => this.axis.Context.GetAncestor<Visualization>().IsAggregationEnabled();

        public bool IsInner => axis.IsInner;

        public bool IsParameterized => (object)axis != null && axis.IsParameterized;

        public string EmptyText => Elteno.Dxp.Application.Properties.Resources.AxisSelectorMenuNone;

        public LicensedMethodRegistry LicensedMethodRegistry => NodeContext.GetService<LicensedMethodRegistry>();

        public virtual Elteno.Dxp.Framework.DocumentModel.Trigger ModificationTrigger
        {
            get
            {
                (DocumentNode, PropertyName) referenceProperty = this.axis.GetDataTableReferenceProperty();
                DocumentNode referenceNode = referenceProperty.Item1;
                PropertyName referencePropertyName = referenceProperty.Item2;
                // Fires on the data table reference property of the axis, and through
                // OnChangeTableReferenceTrigger also on changes to the columns of the referenced
                // table.
                Elteno.Dxp.Framework.DocumentModel.Trigger tableReferenceTrigger = Elteno.Dxp.Framework.DocumentModel.Trigger.CreateMutablePropertyTrigger<DataTable>(referenceNode, referencePropertyName, OnChangeTableReferenceTrigger);
                // Fires when the items of the data manager's data function collection change.
                Elteno.Dxp.Framework.DocumentModel.Trigger dataFunctionsTrigger = Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger((DocumentNode)this.GetService<Elteno.Dxp.Data.DataManager>().DataFunctions, new PropertyName[1] { Elteno.Dxp.Data.DataFunctions.DataFunctionCollection.PropertyNames.Items });
                // Only these four axis properties take part, so changes to other axis properties
                // do not fire this part of the trigger.
                Elteno.Dxp.Framework.DocumentModel.Trigger axisTrigger = Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger((DocumentNode)this.axis, new PropertyName[4]
                {
          Axis.PropertyNames.IsParameterized,
          Axis.PropertyNames.PlotExpression,
          Axis.PropertyNames.AxisMode,
          Axis.PropertyNames.Binding
                });
                // The PlotDataModel build trigger is null when the context has no such service; it
                // is passed to the composite as is.
                return Trigger.CreateCompositeTrigger(tableReferenceTrigger, dataFunctionsTrigger, axisTrigger, this.axis.Context.GetService<PlotDataModel>()?.BuildTrigger, this.CategoricalColoringTrigger);
            }
        }


        public DocumentNode Node => axis;

        /// <summary>
        /// Editing is blocked while the axis has a binding or is parameterized.
        /// </summary>
        public bool ProhibitEditing => (object)axis.Binding != null || axis.IsParameterized;

        public IEnumerable<DataTable> SecondaryDataTables
        {
            get
            {
                // When SupportsAggregation reports false no related tables are offered; otherwise
                // the result is the tables related to this axis's table through the column
                // relations.
                if (!this.SupportsAggregation())
                {
                    return new List<DataTable>();
                }
                return this.GetService<DataManager>().ColumnRelations.GetRelatedTables(this.DataTable);
            }
        }

        /// <summary>
        /// Re-evaluates SecondaryDataTables on every read, including its aggregation check.
        /// </summary>
        public bool SupportsMultipleTables => this.SecondaryDataTables.Any<DataTable>();

        public bool ShowAddButton
        {
            get
            {
                // Example: a continuous axis holding one expression, whose configuration lacks
                // multiple-expression support, gives false. A categorical axis, or an empty
                // continuous one, gives true.
                if (axis.AxisMode != AxisMode.Categorical && !axis.PlotExpression.IsEmpty)
                {
                    return axis.Configuration.SupportsMultipleExpressions;
                }
                return true;
            }
        }

        public bool SupportsBinary => axis.Configuration.SupportsComplex;

        public bool SupportsPostAggregation
        {
            get
            {
                // The axis allows post-aggregation when it is empty, holds exactly one expression,
                // or is continuous. For example, a categorical axis with two expressions gives
                // false here and so false overall.
                bool axisAllowsPostAggregation = axis.PlotExpression.IsEmpty || axis.PlotExpression.AxisExpressions.Count == 1 || axis.AxisMode == AxisMode.Continuous;
                return AllowContinuous && axis.Configuration.SupportsAggregation && IsAggregationEnabled && axisAllowsPostAggregation;
            }
        }

        public bool SupportsRemove => true;

        public QualifiedTypeCheckContext TypeCheckContext => this.Axis.CreateTypeCheckContext();

        public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked => this.axis.PlotExpressionTypeChecked;

        public Visualization Visualization => axis.Context.GetAncestor<Visualization>();

        /// <summary>
        /// Uses the appearance trigger of the first ColorAxis, or NeverTrigger when there is none.
        /// Under a visualization it adds a subtree trigger on ColorAxis Expression changes, so
        /// editing the color-by expression also fires.
        /// </summary>
        private Elteno.Dxp.Framework.DocumentModel.Trigger CategoricalColoringTrigger
        {
            get
            {
                Elteno.Dxp.Framework.DocumentModel.Trigger coloringTrigger;
                ColorAxis colorAxis = this.GetColorAxis();
                if (colorAxis != null)
                {
                    coloringTrigger = colorAxis.Coloring.AppearanceTrigger;
                }
                else
                {
                    coloringTrigger = Elteno.Dxp.Framework.DocumentModel.Trigger.NeverTrigger;
                }
                Elteno.Dxp.Application.Visuals.Visualization ancestor = this.Axis.Context.GetAncestor<Elteno.Dxp.Application.Visuals.Visualization>();
                if (ancestor != null)
                {
                    return Trigger.CreateCompositeTrigger(Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(ancestor, typeof(ColorAxis), new PropertyName[1] { Axis.PropertyNames.Expression }), coloringTrigger);
                }
                // Without a visualization ancestor no subtree can be watched, so only the coloring
                // part is returned.
                return coloringTrigger;
            }
        }

        public string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName)
        {
            return this.GetDefaultDisplayName(expressionIndex, excludeAlias, useShortName);
        }

        /// <summary>
        /// Simple types are always accepted; other types only when the axis configuration supports
        /// complex data.
        /// </summary>
        public bool SupportsDataType(DataType dataType)
        {
            if (!dataType.IsSimple)
            {
                return this.SupportsBinary;
            }
            return true;
        }

        public string GetAxisName() => axis.Name;

        /// <summary>
        /// Returns Color.Empty when no categorical column-name color applies to this expression
        /// index.
        /// </summary>
        public virtual Color GetColor(int index)
        {
            Color color;
            if (!this.TryGetColorForExpression(index, out color))
                return Color.Empty;
            return color;
        }

        public T GetService<T>() where T : class => axis.Context.GetService<T>();

        /// <summary>
        /// Builds a new plot expression without the entry at index and assigns it back to the axis
        /// as a whole.
        /// </summary>
        public virtual void RemoveExpression(int index) => axis.PlotExpression = axis.PlotExpression.RemoveAt(index);

        public virtual void SetAggregationMethod(int index, string aggregationMethodName)
            => Visuals.PlotHeuristics.ChangeAxisAggregationMethod(axis, index, aggregationMethodName);

        public virtual void SetExpressionsWithHeuristics(
          PlotExpressionParsed expressions,
          int firstIndex,
          int lastIndex)
        {
            Visuals.PlotHeuristics.ChangeAxisExpressions(axis, expressions, firstIndex, lastIndex);
        }

        /// <summary>
        /// Bypasses heuristics by printing the expressions with the invariant context and assigning
        /// the resulting text to the axis.
        /// </summary>
        public virtual void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
            => axis.Expression = expressions.PrettyPrint(PrettyPrintContext.Invariant);

        public virtual void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index)
        {
            // Replaces or appends the expression at index, without its preprocessor part, then
            // hands the full result to the heuristics with -1 for both range indices.
            Visuals.PlotHeuristics.ChangeAxisExpressions(axis, axis.PlotExpression.ReplaceOrAdd(index, expression.AsPlotExpressionWithoutPreprocessor()), -1, -1);
        }

        public virtual void SetExpressionWithoutHeuristics(
          AxisExpressionParsed expression,
          int index)
        {
            axis.PlotExpression = axis.PlotExpression.ReplaceOrAdd(index, expression.AsPlotExpressionWithoutPreprocessor());
        }

        private static Elteno.Dxp.Framework.DocumentModel.Trigger OnChangeTableReferenceTriggerPrivate(
          DataTable dataTable)
        {
            // Watches only the Items property of the table's column collection, so adding or
            // removing columns fires it.
            return Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(dataTable.Columns, new PropertyName[1]
            {
        Elteno.Dxp.Data.DataColumnCollection.PropertyNames.Items
            });
        }

        /// <summary>
        /// Returns the first ColorAxis among the visualization's axes, or null when there is no
        /// visualization or no color axis. Inside the loop the variable named axis hides the field.
        /// </summary>
        private ColorAxis GetColorAxis()
        {
            Elteno.Dxp.Application.Visuals.Visualization ancestor = this.axis.Context.GetAncestor<Elteno.Dxp.Application.Visuals.Visualization>();
            if (ancestor != null)
            {
                foreach (IDataAxis axis in ancestor.GetAxes())
                {
                    if (axis is ColorAxis colorAxis)
                    {
                        return colorAxis;
                    }
                }
            }
            return null;
        }

        private string GetColorCategory(int index)
        {
            ColorAxis colorAxis = this.GetColorAxis();
            // All six conditions must hold: a categorical color axis with a single expression that
            // includes the column-names level, a categorical color rule, and several expressions
            // on this axis.
            if (colorAxis != null && 
                colorAxis.AxisMode == AxisMode.Categorical && 
                colorAxis.PlotExpression.IsSingle && 
                colorAxis.PlotExpression.ContainsColumnNamesLevel() && 
                colorAxis.Coloring.GetCategoricalColorRule() != null && 
                this.Axis.PlotExpression.IsMultiple)
            {
                // The category for this expression comes from the plot data model's unpivot
                // category for this axis and index.
                return this.Axis.Context.GetService<PlotDataModel>().GetUnpivotCategory(this.Axis, index);
            }
            return null;
        }

        private bool TryGetColorForExpression(int index, out Color color)
        {
            color = Color.Empty;
            string colorCategory = this.GetColorCategory(index);
            if (colorCategory != null)
            {
                // The category string is wrapped in a one-element CategoryKey to look up its color
                // in the color axis coloring.
                color = this.GetColorAxis().Coloring.GetColorForCategory(new CategoryKey(new object[1]
                {
          colorCategory
                }));
                return true;
            }
            return false;
        }

        private INodeContext NodeContext
        {
            // Prefers the visualization's context for services and falls back to the axis context
            // when the axis has no visualization ancestor.
            get
            {
                Visualization visualization = this.Visualization;
                if (visualization != null)
                    return visualization.Context;
                return this.Axis.Context;
            }
        }
    }
}
