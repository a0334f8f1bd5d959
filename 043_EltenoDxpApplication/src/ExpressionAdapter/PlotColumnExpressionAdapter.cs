/*
 * Adapts an ExpressionColumn to IExpressionAdapter as one continuous expression slot: categorical
 * mode, multiple expressions, the add button and color are off, and index-taking setters check
 * their index against the range 0 to 0. The data table comes from an IHasDataTableReference
 * service in the column's context. A visualization ancestor is optional, and several members fall
 * back when there is none. Writes go either straight to the column or through
 * PlotHeuristics.ChangeColumnExpression. ModificationTrigger watches the column's expression
 * properties and, when present, the plot data model build.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Trigger = Elteno.Dxp.Framework.DocumentModel.Trigger;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    internal sealed class PlotColumnExpressionAdapter : IExpressionAdapter
    {
        private readonly ExpressionColumn expressionColumn;
        /// <summary>
        /// Defaults to false in the constructor; it decides both SupportsBinary and whether
        /// non-simple data types pass SupportsDataType.
        /// </summary>
        private readonly bool supportsBinary;
        private readonly bool supportsRemove;

        public PlotColumnExpressionAdapter(ExpressionColumn expressionColumn, bool supportsRemove, bool supportsBinary = false)
        {
            this.expressionColumn = expressionColumn;
            this.supportsRemove = supportsRemove;
            this.supportsBinary = supportsBinary;
        }

        public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table)
        {
            return new AxisExpressionParsed[] { };
        }

        public void Validate(PlotExpressionParsed expression)
        {
        }

        public bool SupportsAlias => true;

        public bool AllowCategorical => false;

        public bool AllowContinuous => true;

        public bool AllowsPreProcessorSyntax => true;

        public bool HasColor => false;

        public IDataPropertyRegistry DataPropertyRegistry => NodeContext.GetService<IDataPropertyRegistry>();

        public DataTable DataTable => expressionColumn.Context.GetService<IHasDataTableReference>().DataTableReference;

        public string ErrorMessage => expressionColumn.ErrorMessage;

        public string Expression
        {
            get => this.expressionColumn.Expression;
            set => this.expressionColumn.Expression = value;
        }

        public PlotExpressionParsed InternalExpressions => this.expressionColumn.PlotExpressionParsed;

        public bool IsAggregationEnabled
        {
            get
            {
                // The null-conditional yields null when the column has no visualization ancestor.
                bool? nullable = this.expressionColumn.Context.GetAncestor<Visualization>()?.IsAggregationEnabled();
                // With no visualization, aggregation counts as enabled, so SupportsPostAggregation
                // is then true.
                if (!nullable.HasValue)
                    return true;
                return nullable.GetValueOrDefault();
            }
        }

        public bool IsInner => expressionColumn.IsInner;

        public bool IsParameterized
        {
            get
            {
                // Also treated as parameterized when the parsed expression carries any comment
                // layout entries, even if the column flag is false.
                if (!expressionColumn.IsParameterized)
                    return ((ParsedExpression)InternalExpressions).Comments.Any<Elteno.Dxp.Data.Expressions.Parser.ASTLayoutInformation>();
                return true;
            }
        }

        public string EmptyText => Elteno.Dxp.Application.Properties.Resources.AxisSelectorMenuNone;

        public LicensedMethodRegistry LicensedMethodRegistry => this.NodeContext.GetService<LicensedMethodRegistry>();

        public Trigger ModificationTrigger
        {
            get
            {
                Trigger trigger1 = expressionColumn.Context.GetService<PlotDataModel>()?.BuildTrigger;
                // Fires on changes to either Expression or ExpressionText of the column.
                Trigger trigger2 = Trigger.CreatePropertyTrigger(expressionColumn, ExpressionColumn.PropertyNames.Expression, ExpressionColumn.PropertyNames.ExpressionText);
                // Without a PlotDataModel service only the column trigger is returned, since there
                // is no build trigger to combine with it.
                if (trigger1 == null)
                {
                    return trigger2;
                }

                return Trigger.CreateCompositeTrigger(trigger2, trigger1);
            }
        }

        public DocumentNode Node => expressionColumn;

        public bool ProhibitEditing => false;

        public IEnumerable<DataTable> SecondaryDataTables
        {
            get
            {
                // With no visualization ancestor no related tables are offered, which also makes
                // SupportsMultipleTables false.
                if (Visualization == null)
                {
                    return System.Array.Empty<DataTable>();
                }

                return this.GetService<DataManager>().ColumnRelations.GetRelatedTables(this.DataTable);
            }
        }

        public bool SupportsMultipleTables => this.SecondaryDataTables.Any<DataTable>();

        public bool SupportsBinary => this.supportsBinary;

        public string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName)
        {
            return this.GetDefaultDisplayName(expressionIndex, excludeAlias, useShortName);
        }

        public bool SupportsDataType(DataType dataType)
        {
            return dataType.IsSimple || this.supportsBinary;
        }

        public bool ShowAddButton => false;

        public bool AllowMultiple => false;

        public bool SupportsPostAggregation => this.IsAggregationEnabled;

        public bool SupportsRemove => this.supportsRemove;

        /// <summary>
        /// Uses the visualization's data configuration context when present; otherwise builds a
        /// context on this column's table with no data property registry.
        /// </summary>
        public QualifiedTypeCheckContext TypeCheckContext => this.Visualization?.DataConfiguration?.TypeCheckContext ?? new QualifiedTypeCheckContext(this.DataTable, (IDataPropertyRegistry)null);

        public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked => this.expressionColumn.PlotExpressionTypeChecked;

        public Visualization Visualization => expressionColumn.Context.GetAncestor<Visualization>();

        public string GetAxisName()
        {
            return string.Empty;
        }

        public Color GetColor(int index)
        {
            return Color.Empty;
        }

        public T GetService<T>() where T : class
        {
            return this.expressionColumn.Context.GetService<T>();
        }

        public void RemoveExpression(int index)
        {
            // Checks index against the range 0 to 0, the only slot this adapter has, before
            // clearing.
            Robustness.ValidateArgumentRange(nameof(index), 0.0, 0.0, (double)index);
            // Removing the single expression clears the column's expression text.
            this.expressionColumn.Expression = string.Empty;
        }

        public void SetAggregationMethod(int index, string aggregationMethodName)
        {
            // Builds a single-column continuous expression that applies the named method to the
            // first qualified column name of the current internal expression, then applies it
            // through the heuristics.
            var expression = PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethodName, this.expressionColumn.InternalExpression.FirstColumnNameQualified, null).AxisExpressions[0];
            Visuals.PlotHeuristics.ChangeColumnExpression(this.expressionColumn, expression);
        }

        public void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index)
        {
            // Checks index against the range 0 to 0 before the heuristics change the column.
            Robustness.ValidateArgumentRange(nameof(index), 0.0, 0.0, (double)index);
            Visuals.PlotHeuristics.ChangeColumnExpression(this.expressionColumn, expression);
        }

        public void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index)
        {
            Robustness.ValidateArgumentRange(nameof(index), 0.0, 0.0, (double)index);
            // Assigns the internal expression directly, without heuristics.
            this.expressionColumn.InternalExpression = expression;
        }

        public void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex, int lastIndex)
        {
            // An empty set clears the column. Otherwise only the first axis expression is applied,
            // at slot 0; given two expressions, the second is dropped.
            if (expressions.IsEmpty)
            {
                this.expressionColumn.Expression = string.Empty;
            }
            else
            {
                SetExpressionWithHeuristics(expressions.AxisExpressions[0], 0);
            }
        }

        public void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
        {
            // Unlike the heuristics path, this assigns the whole parsed expression unchanged,
            // whatever number of axis expressions it holds.
            this.expressionColumn.PlotExpressionParsed = expressions;
        }

        /// <summary>
        /// Prefers the visualization's context and falls back to the column's own context.
        /// </summary>
        private INodeContext NodeContext => this.Visualization?.Context ?? this.expressionColumn.Context;
    }
}
