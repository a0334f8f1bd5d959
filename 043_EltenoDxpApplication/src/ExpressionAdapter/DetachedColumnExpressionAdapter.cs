/*
 * Adapts one free-standing expression string, owned by a document node, to the expression-adapter
 * contract. The string is held locally, and three values derived from it are computed lazily and
 * cached: the parsed form, the type-checked form and the parameterized flag. Assigning Expression
 * clears the stored error and invalidates all three caches before raising OnExpressionChanged.
 * Parsing, type checking and preprocessing all run against the node's context. ErrorMessage reads
 * the caches in a fixed order, so the first problem found is the one reported. The setter methods
 * accept only index 0 and always write through Expression, which keeps the caches consistent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    internal class DetachedColumnExpressionAdapter : IExpressionAdapter
    {
        /// <summary>
        /// Supplies the context used for parsing, type checking, preprocessing and every service
        /// lookup in this class.
        /// </summary>
        private readonly DocumentNode node;
        private string expression;
        /// <summary>
        /// Assigned through the ErrorMessage setter and cleared on every Expression assignment, so
        /// it only ever describes the current string.
        /// </summary>
        private string storedError;

        /// <summary>
        /// Cached result of the preprocessor; isParameterizedIsValid says whether it still matches
        /// the current expression.
        /// </summary>
        private bool isParameterized;
        private bool isParameterizedIsValid;

        /// <summary>
        /// Each IsValid flag marks whether its paired field reflects the current expression; the
        /// Expression setter resets all of them.
        /// </summary>
        private bool plotExpressionParsedIsValid;
        private PlotExpressionParsed plotExpressionParsed;
        private bool typeCheckedIsValid;
        private ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> typeChecked;

        public DetachedColumnExpressionAdapter(string expression, DocumentNode node)
        {
            this.expression = expression;
            this.node = node;
        }

        public event EventHandler OnExpressionChanged;


        public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table)
        {
            return Array.Empty<AxisExpressionParsed>();
        }

        public void Validate(PlotExpressionParsed expression) { }


        public Trigger ModificationTrigger
        {
            // This trigger never fires, so listeners learn of changes only through
            // OnExpressionChanged, which the Expression setter raises.
            get { return Trigger.NeverTrigger; }
        }

        public bool SupportsAlias => true;
        public bool ShowAddButton => false;


        public bool AllowMultiple => false;

        public bool SupportsRemove => false;

        public bool SupportsBinary => true;


        public string Expression
        {
            get => expression;
            set
            {
                expression = value;
                // The caches are invalidated before the event is raised, so handlers that read
                // InternalExpressions, TypeChecked or IsParameterized recompute them against the
                // new string.
                storedError = null;
                plotExpressionParsedIsValid = false;
                typeCheckedIsValid = false;
                isParameterizedIsValid = false;
                OnExpressionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public PlotExpressionParsed InternalExpressions
        {
            get
            {
                // The string is parsed at most once per assigned value. A null result is cached
                // too, and ErrorMessage treats null as a parse failure.
                if (!plotExpressionParsedIsValid)
                {
                    plotExpressionParsed = PlotExpressionParsed.Create(expression, node);
                    plotExpressionParsedIsValid = true;
                }
                return plotExpressionParsed;
            }
        }

        public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked
        {
            get
            {
                if (!typeCheckedIsValid)
                {
                    // This reads InternalExpressions, so a stale parse cache is refilled before
                    // the type check runs.
                    typeChecked = Axis.TypeCheckPlotExpression(InternalExpressions, node);
                    typeCheckedIsValid = true;
                }
                return typeChecked;
            }
        }

        public Visualization Visualization => node.Context.GetAncestor<Visualization>();
        public bool IsInner => true;
        public DataTable DataTable => node.Context.GetService<VisualizationData>().DataTableReference;
        public DocumentNode Node => node;

        public string ErrorMessage 
        { 
            get 
            { 
                // The checks go in order: parse failure (CannotParseError if set), then type-check
                // error, then too many expressions, then the stored error.
                if (InternalExpressions == null)
                {
                    return CannotParseError ?? Resources.ConfigurationError_InvalidExpression;
                }
                else if (TypeChecked.Expression == null)
                {
                    return TypeChecked.ErrorDisplayMessage;
                }
                else if (!ShowAddButton && TypeChecked.Expression.AxisExpressions.Count > 1)
                {
                    return Resources.DetachedColumnExpressionAdapterMultipleExpressions;
                }
                // A stored error is reported only when parsing, type checking and the expression
                // count all pass.
                if (storedError != null)
                {
                    return storedError;
                }
                return null;
            }
            // This setter only records storedError; the getter still reports parse and type-check
            // errors ahead of it.
            set => storedError = value; }

        public string CannotParseError { get; set; }

        public bool IsAggregationEnabled => node.Context.GetAncestor<Visualization>().IsAggregationEnabled();

        public bool AllowCategorical => false;
        public bool AllowContinuous => true;
        public bool ProhibitEditing => false;
        public bool AllowsPreProcessorSyntax => true;
        public bool HasColor => false;
        public bool SupportsPostAggregation => IsAggregationEnabled;

        public bool IsParameterized
        {
            get 
            {
                if (!isParameterizedIsValid)
                {
                    // The using block disposes the preprocessor. Only the entity-usage result is
                    // cached; the comment check below runs on every read.
                    using (var preprocessor = new Preprocessor(expression, PreprocessorContext.From(node)))
                    {
                        preprocessor.Preprocess();
                        isParameterized = preprocessor.IsPreprocessorEntitiesUsed();
                        isParameterizedIsValid = true;
                    }
                }
                // True when preprocessor entities are used or when the parsed expression carries
                // comments.
                return isParameterized || (InternalExpressions != null && InternalExpressions.Comments.Any());
            }
        }

        public string EmptyText => Resources.AxisSelectorMenuNone;

        public QualifiedTypeCheckContext TypeCheckContext => Visualization.DataConfiguration.TypeCheckContext;

        public IDataPropertyRegistry DataPropertyRegistry => Visualization.Context.GetService<IDataPropertyRegistry>();

        public LicensedMethodRegistry LicensedMethodRegistry => Visualization.Context.GetService<LicensedMethodRegistry>();

        public IEnumerable<DataTable> SecondaryDataTables => this.GetService<DataManager>().ColumnRelations.GetRelatedTables(DataTable);

        public bool SupportsMultipleTables => SecondaryDataTables.Any();

        //==============================
        // Expressions
        //==============================

        public void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index)
        {
            // The range 0..0 allows only index 0, because this adapter holds exactly one
            // expression.
            Robustness.ValidateArgumentRange(nameof(index), 0, 0, index);
            // Plot heuristics turn the parsed axis expression into the string that is stored for
            // this node.
            Visuals.PlotHeuristics.GetColumnExpression(node, expression, out var expressionString);
            this.Expression = expressionString;
        }

        public void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index)
        {
            Robustness.ValidateArgumentRange(nameof(index), 0, 0, index);
            this.Expression = expression.PrettyPrint();
        }

        public void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex, int lastIndex)
        {
            // An empty input clears the expression; otherwise only the first axis expression is
            // used, and firstIndex and lastIndex are ignored.
            if (expressions.IsEmpty)
            {
                Expression = string.Empty;
            }
            else
            {
                SetExpressionWithHeuristics(expressions.AxisExpressions[0], 0);
            }
        }

        public void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
        {
            this.Expression = expressions.PrettyPrint();
        }

        public void RemoveExpression(int index)
        {
            Robustness.ValidateArgumentRange(nameof(index), 0, 0, index);
            this.Expression = string.Empty;
        }

        public T GetService<T>() where T : class
        {
            return node.Context.GetService<T>();
        }

        public void SetAggregationMethod(int index, string aggregationMethodName)
        {
            // The aggregation is wrapped around the first qualified column name of the current
            // expression. The index argument is not used.
            var newExpression = PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethodName, InternalExpressions.ColumnNamesQualified.First());
            Visuals.PlotHeuristics.GetColumnExpression(node, newExpression.AxisExpressions[0], out var expressionString);
            this.Expression = expressionString;
        }

        public string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName)
        {
            return ExpressionAdapterExtensions.GetDefaultDisplayName(this, expressionIndex, excludeAlias, useShortName);
        }

        public bool SupportsDataType(DataType dataType)
        {
            return true;
        }

        public string GetAxisName()
        {
            return string.Empty;
        }

        public Color GetColor(int index)
        {
            return Color.Empty;
        }
    }
}
