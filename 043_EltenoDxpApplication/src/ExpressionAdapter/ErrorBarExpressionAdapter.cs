/*
 * Exposes one side of an error-bar setting, upper or lower, as an expression adapter for the
 * wrapper's current category. Nothing is cached here. Expression reads and writes the ErrorBars
 * indexed expression for wrapper.Category, and every read of InternalExpressions parses that
 * string again. TypeChecked and ErrorMessage both build a type-check context from the error bars'
 * axis and qualify names with the calculated tag that comes with it. ModificationTrigger follows
 * the property matching the chosen side. When a value is set with heuristics, ApplyHeuristics can
 * wrap a plain column in an aggregation method so that it matches an aggregating category
 * expression.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.ExpressionAdapter
{
    internal class ErrorBarExpressionAdapter : IExpressionAdapter
    {
        private readonly ErrorBarsWrapper wrapper;
        /// <summary>
        /// Chooses the upper (true) or lower (false) expression for every read and write in this
        /// class.
        /// </summary>
        private readonly bool upper;

        public ErrorBarExpressionAdapter(ErrorBarsWrapper wrapper, bool upper)
        {
            this.wrapper = wrapper;
            this.upper = upper;
        }

        public bool SupportsAlias => true;
        public bool ShowAddButton => false;


        public bool AllowMultiple => false;

        public bool SupportsRemove => true;

        public bool SupportsBinary => false;


        public string Expression
        {
            get 
            { 
                // Both indexed expressions are keyed by the wrapper's current category, so one
                // adapter edits only that category's entry.
                if (upper) 
                {
                    return wrapper.ErrorBars.IndexedUpperExpression[wrapper.Category];
                }
                else
                {
                    return wrapper.ErrorBars.IndexedLowerExpression[wrapper.Category];
                }
            }
            set 
            { 
                if (upper)
                {
                    wrapper.ErrorBars.IndexedUpperExpression[wrapper.Category] = value;
                }
                else
                {
                    wrapper.ErrorBars.IndexedLowerExpression[wrapper.Category] = value;
                }
            }
        }

        public PlotExpressionParsed InternalExpressions
        {
            get
            {
                // Each access parses again. Members that read InternalExpressions several times,
                // such as SetAggregationMethod, therefore parse several times.
                return PlotExpressionParsed.Create(Expression, Node);
            }
            set 
            { 
                // A null or empty value clears the string. Otherwise only the first axis
                // expression is kept, so any later ones are dropped.
                if (value == null || value.IsEmpty)
                {
                    Expression = string.Empty;
                    return;
                }
                Expression = value.AxisExpressions[0].PrettyPrint();
            }
        }
        public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked
        {
            get 
            {
                PlotExpressionParsed exprParsed = InternalExpressions;
                // A parse failure is returned as the exception half of the result instead of being
                // thrown.
                if (!exprParsed.IsValid)
                {
                    return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(exprParsed.ParseException);
                }
                try
                {
                    string axisCalculatedTag;
                    // The axis supplies both the context and the calculated tag. Names are
                    // qualified with that tag before type checking so that references resolve
                    // against the axis.
                    var context = wrapper.ErrorBars.Axis.CreateTypeCheckContext(out axisCalculatedTag);
                    exprParsed = exprParsed.QualifyNames(axisCalculatedTag);
                    return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(exprParsed.CreateTypecheckedExpression(context, axisCalculatedTag));
                }
                catch (ExpressionException typecheckError)
                {
                    return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(typecheckError);
                }
            }
        }

        public DataTable DataTable => Visualization.Data.DataTableReference;
        public DocumentNode Node => wrapper.ErrorBars;
        /// <summary>
        /// The trigger watches UpperExpression or LowerExpression on the error bars, whichever side
        /// this adapter edits.
        /// </summary>
        public Trigger ModificationTrigger => Trigger.CreatePropertyTrigger(wrapper.ErrorBars, upper ? ErrorBars.PropertyNames.UpperExpression : ErrorBars.PropertyNames.LowerExpression);

        public string ErrorMessage 
        { 
            get 
            { 
                // An empty expression is not an error; this adapter supports removal.
                if (InternalExpressions.IsEmpty)
                {
                    return null;
                }
                // The check uses the wrapper's parsed expression for this side, not
                // InternalExpressions, and gives no message when that is null.
                var axisExpression = upper ? wrapper.UpperExpression : wrapper.LowerExpression;
                if (axisExpression == null)
                {
                    return null;
                }
                DataType categoryType;
                // Without a known axis data type no message can be chosen, so none is reported.
                if (!wrapper.TryGetAxisDataType(out categoryType))
                {
                    return null;
                }
                string axisCalculatedTag;
                var context = wrapper.ErrorBars.Axis.CreateTypeCheckContext(out axisCalculatedTag);
                try
                {
                    // The type-checked result is discarded; all that matters is whether the call
                    // throws ExpressionTypeException.
                    axisExpression.QualifyNames(axisCalculatedTag).AsPlotExpressionWithoutPreprocessor().CreateTypecheckedExpression(context, axisCalculatedTag);
                }
                catch (ExpressionTypeException)
                {
                    // The message is chosen by whether the category's data type is numeric;
                    // otherwise the time-span message is returned.
                    return categoryType.IsNumeric ? Elteno.Dxp.Application.Properties.Resources.ErrorBarsAxisTrayNumeric : Elteno.Dxp.Application.Properties.Resources.ErrorBarsAxisTrayTimeSpan;
                }
                return null;
            } 
        }

        public bool IsAggregationEnabled => CategoryExpression.IsAggregating;

        private AxisExpressionTypeChecked CategoryExpression
        {
            // This reads the axis type-check result's Expression directly, so it depends on the
            // axis having type checked successfully.
            get { return wrapper.ErrorBars.Axis.PlotExpressionTypeChecked.Expression.AxisExpressions[wrapper.SubExpressionIndex]; }
        }

        public bool SupportsPostAggregation => false;
        public Visualization Visualization => wrapper.ErrorBars.Context.GetAncestor<Visualization>();
        public bool IsInner => false;

        public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table)
        {
            return Array.Empty<AxisExpressionParsed>();
        }

        public void Validate(PlotExpressionParsed expression)
        {
        }


        public bool AllowCategorical => false;
        public bool AllowContinuous => true;
        public bool ProhibitEditing => false;
        public bool AllowsPreProcessorSyntax => false;
        public bool HasColor => false;

        public bool IsParameterized => InternalExpressions.Comments.Any();

        public string EmptyText => Elteno.Dxp.Application.Properties.Resources.AxisSelectorMenuNone;

        public QualifiedTypeCheckContext TypeCheckContext => Visualization.DataConfiguration.TypeCheckContext;

        public IDataPropertyRegistry DataPropertyRegistry => Visualization.Context.GetService<IDataPropertyRegistry>();

        public LicensedMethodRegistry LicensedMethodRegistry => Visualization.Context.GetService<LicensedMethodRegistry>();

        public IEnumerable<DataTable> SecondaryDataTables
        {
            get
            {
                // AllowContinuous is always true, so related tables are yielded only when the
                // category expression aggregates.
                if (AllowContinuous)
                {
                    if (IsAggregationEnabled)
                    {
                        var manager = this.GetService<DataManager>();
                        foreach (var table in manager.ColumnRelations.GetRelatedTables(DataTable))
                        {
                            yield return table;
                        }
                    }
                }
            }
        }

        public bool SupportsMultipleTables => SecondaryDataTables.Any();

        public T GetService<T>() where T : class
        {
            return wrapper.ErrorBars.Context.GetService<T>();
        }

        public void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index)
        {
            // The single axis expression is wrapped as a plot expression so that ApplyHeuristics
            // can type check it. The index argument is ignored.
            this.Expression = ApplyHeuristics(expression.AsPlotExpressionWithoutPreprocessor()).PrettyPrint();
        }

        public void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index)
        {
            this.Expression = expression.PrettyPrint();
        }

        public void SetExpressionsWithHeuristics(PlotExpressionParsed expressions, int firstIndex, int lastIndex)
        {
            this.Expression = expressions.IsEmpty ? string.Empty : ApplyHeuristics(expressions).PrettyPrint();
        }

        public void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
        {
            // Only the first axis expression is kept, matching the single-expression rule of the
            // InternalExpressions setter.
            this.Expression = expressions.IsEmpty ? string.Empty : expressions.AxisExpressions[0].PrettyPrint();
        }

        public void RemoveExpression(int index)
        {
            // After removal the setter either clears the string, when nothing remains, or keeps
            // the first remaining expression.
            InternalExpressions = InternalExpressions.RemoveAt(index);
        }

        public void SetAggregationMethod(int index, string aggregationMethodName)
        {
            var previous = InternalExpressions;
            // The method is wrapped around the first column of the expression at index. Because
            // the setter keeps only the first axis expression, only index 0 affects the stored
            // string.
            var newExpr = PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethodName, previous.AxisExpressions[index].FirstColumnNameQualified);
            var result = InternalExpressions.ReplaceOrAdd(index, newExpr);
            this.InternalExpressions = result;
        }

        public string GetAxisName()
        {
            return string.Empty;
        }

        public Color GetColor(int index)
        {
            return Color.Empty;
        }

        public string GetDisplayName(int expressionIndex, bool excludeAlias, bool useShortName)
        {
            return ExpressionAdapterExtensions.GetDefaultDisplayName(this, expressionIndex, excludeAlias, useShortName);
        }

        public bool SupportsDataType(DataType dataType)
        {
            // Only simple data types are accepted for error-bar expressions.
            return dataType.IsSimple;
        }

        private AxisExpressionParsed ApplyHeuristics(PlotExpressionParsed expression)
        {
            // The expression is changed only when the category aggregates and the new expression
            // does not. In that case the category's own simple method is tried first, then the
            // first aggregation method registered for the column's data type. For example, if the
            // category uses method M and column C is dropped, the result is M(C) when that type
            // checks. Otherwise the first axis expression is returned unchanged.
            var category = CategoryExpression;
            if (category.IsAggregating)
            {
                string calculatedTag;
                var context = wrapper.ErrorBars.Axis.CreateTypeCheckContext(out calculatedTag);
                // This type check is not inside a try block, so an ExpressionTypeException here
                // leaves the method.
                if (!expression.CreateTypecheckedExpression(context, calculatedTag).AxisExpressions[0].IsAggregating)
                {
                    // Only the first qualified column name is considered; it is null when the
                    // expression references no column.
                    var qualifiedName = expression.ColumnNamesQualified.FirstOrDefault();
                    if (qualifiedName != null)
                    {
                        string aggregationMethod;
                        if (category.TryGetSimpleMethod(out aggregationMethod))
                        {
                            // Create a function expression whose name is the aggregation method
                            // Make sure that the expression we are about to suggest is valid
                            PlotExpressionParsed autoMethodExpression = PlotExpressionParsed.SingleColumnMethodContinuous(aggregationMethod, qualifiedName);
                            try
                            {
                                autoMethodExpression.CreateTypecheckedExpression(context, calculatedTag);
                                return autoMethodExpression.AxisExpressions[0];
                            }
                            catch (ExpressionTypeException)
                            {
                                // Ignored, invalid expression
                            }
                        }

                        // Didn't get a method from the Category, try to guess one from the source data type
                        DataTable dataTable;
                        DataColumn dataColumn;
                        // The fallback applies only when both the table and the column are found
                        // through the DataManager.
                        if (wrapper.ErrorBars.Context.GetService<DataManager>().Tables.TryGetValue(qualifiedName.TableName, out dataTable) 
                            && dataTable.Columns.TryGetValue(qualifiedName.Name, out dataColumn))
                        {
                            // The first method that the table's registry returns for the column's
                            // data type is taken as the default.
                            var defaultAggregationMethod = dataTable.Capabilites.MethodRegistry.FindAggregationMethods(dataColumn.Properties.DataType).FirstOrDefault();
                            if (defaultAggregationMethod != null)
                            {
                                return PlotExpressionParsed.SingleColumnMethodContinuous(defaultAggregationMethod.Name, qualifiedName).AxisExpressions[0];
                            }
                        }
                    }
                }
            }
            // This is reached when no aggregation was needed or none could be found; the input's
            // first axis expression is returned as is.
            return expression.AxisExpressions[0];
        }
    }
}
