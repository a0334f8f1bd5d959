/*
 * Exposes a visualization's where-clause expression to expression editing through
 * IExpressionAdapter, as a single continuous Boolean expression with no aggregation, colors,
 * aliases, adding or removing. The text is read and written only through the Expression property,
 * which maps to Visualization.Data.WhereClauseExpression. The index-based set, remove and
 * aggregation methods do nothing.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    internal sealed class WhereClauseExpressionAdapter : IExpressionAdapter
    {
        public WhereClauseExpressionAdapter(DocumentNode node)
        {
            Node = node;
        }
        #region Properties

        public bool AllowCategorical => false;

        public bool AllowContinuous => true;

        public bool AllowsPreProcessorSyntax => true;

        public bool HasColor => false;

        public IDataPropertyRegistry DataPropertyRegistry => Node.Context.GetService<IDataPropertyRegistry>();

        public DataTable DataTable => Visualization.Data.DataTableReference;

        public string ErrorMessage => null;

        public string Expression
        {
            // A missing where clause reads as an empty string, so callers never get null from this
            // getter.
            get => Visualization.Data.WhereClauseExpression ?? string.Empty;
            set => Visualization.Data.WhereClauseExpression = value;
        }

        /// <summary>
        /// This is parsed again from the current text on every read, so it always reflects the
        /// latest Expression.
        /// </summary>
        public PlotExpressionParsed InternalExpressions =>
            PlotExpressionParsed.Create(Expression, Node);

        public bool IsAggregationEnabled => false;

        public bool IsParameterized => false;

        public string EmptyText => string.Empty;

        public LicensedMethodRegistry LicensedMethodRegistry => Node.Context.GetService<LicensedMethodRegistry>();

        /// <summary>
        /// Fires when WhereClauseExpression changes on the visualization data, whether it is set
        /// through this adapter or elsewhere.
        /// </summary>
        public Trigger ModificationTrigger => Trigger.CreatePropertyTrigger(Visualization.Data,
            VisualizationData.PropertyNames.WhereClauseExpression);

        public DocumentNode Node { get; }

        public bool ProhibitEditing => false;

        /// <summary>
        /// Callers get null here, not an empty sequence; GetExtraExpressionsForTable does the same.
        /// </summary>
        public IEnumerable<DataTable> SecondaryDataTables => null;

        public bool SupportsMultipleTables => false;

        public bool SupportsBinary => false;

        public bool ShowAddButton => false;

        public bool AllowMultiple => false;

        public bool SupportsPostAggregation => false;

        public bool SupportsRemove => false;

        public bool SupportsAlias => false;

        public QualifiedTypeCheckContext TypeCheckContext => Visualization.DataConfiguration.TypeCheckContext;

        public ExpressionOrException<PlotExpressionTypeChecked,
                ExpressionException>
            TypeChecked { get; }

        /// <summary>
        /// Node must be a Visualization. The as cast gives null for any other node, and the members
        /// that read Visualization then throw NullReferenceException.
        /// </summary>
        public Visualization Visualization => Node as Visualization;

        public bool IsInner => false;
        #endregion

        public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table)
        {
            return null;
        }

        /// <summary>
        /// Accepts any expression; no check is made here.
        /// </summary>
        public void Validate(PlotExpressionParsed expression)
        {
        }

        public string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName = false)
        {
            return string.Empty;
        }

        public bool SupportsDataType(DataType dataType)
        {
            // Returns true for Boolean and false for every other data type.
            return DataType.Boolean == dataType;
        }

        public string GetAxisName()
        {
            return null;
        }

        public Color GetColor(int index)
        {
            return default;
        }


        public T GetService<T>() where T : class
        {
            // Services are resolved from the node's context, the same way DataPropertyRegistry and
            // LicensedMethodRegistry are.
            return Node.Context.GetService<T>();
        }

        public void RemoveExpression(int index)
        {
        }

        public void SetAggregationMethod(int index, string aggregationMethodName)
        {
        }

        public void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index)
        {
        }

        public void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index)
        {
        }

        public void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex, int lastIndex)
        {
        }

        public void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
        {
        }
    }
}
