/*
 * Wraps one plot expression that starts as a continuous reference to a single qualified column and
 * is read and written through the first of its axis expressions. Setting either expression form
 * stores the new parsed expression and drops the cached type-checked form. The cached form is
 * rebuilt on the next read, after qualifying names against the column's own table.
 * IExpressionColumn callers use TryGetTypeCheckedInternalExpression to get that form without an
 * exception escaping.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// An expression column constructing an expression for the 1-axis. Intended to be used for crosstables or other
    /// visuals with all the axes disabled.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class TablePlotExpressionColumn : IExpressionColumn
    {
        private readonly QualifiedTypeCheckContext typeCheckContext;
        private readonly string mainTableName;
        private readonly string id;
        /// <summary>
        /// Null means the type-checked form must be rebuilt from this field on the next read.
        /// </summary>
        private PlotExpressionParsed expression;
        private PlotExpressionTypeChecked expressionTypeChecked;

        internal TablePlotExpressionColumn(QualifiedName columnName, QualifiedTypeCheckContext typeCheckContext)
        {
            this.id = columnName.Name;
            // A column named "Sales" in table "T" starts as the continuous expression for that
            // column, with "Sales" kept as the id and "T" as the main table.
            this.expression = PlotExpressionParsed.ColumnContinuous(columnName);
            this.typeCheckContext = typeCheckContext;
            this.mainTableName = columnName.TableName;
        }

        public string Expression
        {
            get
            {
                return expression.PrettyPrint();
            }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                // Parsed without a document node, and the cache is cleared so the next type-check
                // sees the new text.
                expression = PlotExpressionParsed.Create(value, (Elteno.Dxp.Framework.DocumentModel.DocumentNode)null);
                expressionTypeChecked = null;
            }
        }

        internal AxisExpressionParsed InternalExpression
        {
            get
            {
                // Only axis 0 is exposed, which matches IsValid accepting exactly one axis
                // expression.
                return expression.AxisExpressions[0];
            }
            set
            {
                Robustness.ValidateArgumentNotNull("Expression", value);
                // Replaces only axis 0 and keeps the rest of the parsed expression.
                this.expression = this.expression.ReplaceAxisExpression(value, 0);
                this.expressionTypeChecked = null;
            }
        }

        AxisExpressionTypeChecked IExpressionColumn.InternalExpressionTypeChecked
        {
            get
            {
                if (expressionTypeChecked == null)
                {
                    // Names are qualified against the main table first, and the result stays
                    // cached until one of the setters clears it.
                    PlotExpressionParsed qualifiedExpression = this.expression.QualifyNames(mainTableName);
                    expressionTypeChecked = qualifiedExpression.CreateTypecheckedExpression(typeCheckContext, mainTableName);
                }
                return expressionTypeChecked.AxisExpressions[0];
            }
        }

        bool IExpressionColumn.GenerateNumericColumn => false;

        /// <summary>
        /// The unqualified column name passed to the constructor, also returned as the id.
        /// </summary>
        public string ErrorKey => id;
        bool IExpressionColumn.IsInner => false;
        bool IExpressionColumn.IsEmpty => expression.IsEmpty;
        public bool IsValid => expression.IsValid && expression.AxisExpressions.Count == 1;
        public bool ErrorIfInvalid => true;
        public Pair<string, string> InvalidWarningMessage => null;
        AxisExpressionParsed IExpressionColumn.InternalExpression { 
            get => InternalExpression; 
            set => InternalExpression = value;
        }
        string IExpressionColumn.Id => this.id;

        bool IExpressionColumn.TryGetTypeCheckedInternalExpression(out AxisExpressionTypeChecked expression)
        {
            if (this.IsValid)
            {
                try
                {
                    // Type-checking can throw ExpressionTypeException, which is caught below so
                    // the method returns false instead.
                    expression = ((IExpressionColumn)this).InternalExpressionTypeChecked;
                    return true;
                }
                catch (ExpressionTypeException)
                {
                }
            }
            expression = null;
            return false;
        }

        void IExpressionColumn.EnsureInvariants()
        {
        }
    }
}
