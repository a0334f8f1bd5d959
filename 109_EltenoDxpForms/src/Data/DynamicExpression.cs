using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data
{
    /// <summary>
    /// A dynamic expression where used for placing expressions in line editors and similar.
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    [Internal.DoNotUseOutsideAssembly]
    internal class DynamicExpression : ExpressionBase
    {
        private readonly DocumentNode nodeContext;

        private bool allowMultipleContinuous;
        private bool allowContinuous;
        private bool allowCategorical;

        /// <summary>
        /// Cached parse of Expression. It is rebuilt lazily by ParsedExpression while
        /// parsedIsOutdated is set.
        /// </summary>
        private PlotExpressionParsed parsedPlotExpression;
        private bool parsedIsOutdated;
        private readonly bool allowsPreProcessorSyntax = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicExpression"/> class bound to the specified table and expecting it to have a result of
        /// the given name.
        /// </summary>
        /// <param name="sourceTable">The source table.</param>
        /// <param name="nodeContext">The document node context.</param>
        /// <param name="resultLabelName">Name of the resulting column.</param>
        /// <param name="allowsPreProcessorSyntax"><c>true</c> if preprocessor syntax is allowed; <c>false</c> otherwise.</param>
        public DynamicExpression(DataTable sourceTable, DocumentNode nodeContext, string resultLabelName, bool allowsPreProcessorSyntax)
            : base(sourceTable, false, resultLabelName)
        {
            Robustness.ValidateArgumentNotNull("nodeContext", nodeContext);
            this.nodeContext = nodeContext;
            this.allowsPreProcessorSyntax = allowsPreProcessorSyntax;
            // Starts outdated so the first read of ParsedExpression parses the initial Expression.
            parsedIsOutdated = true;
            AllowEmptyExpression = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance allow multiple continuous (typically colors and trellis).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance allow multiple continuous; otherwise, <c>false</c>.
        /// </value>
        public bool AllowMultipleContinuous
        {
            get { return allowMultipleContinuous; }
            set { allowMultipleContinuous = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance allow continuous expressions.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance allow continuous; otherwise, <c>false</c>.
        /// </value>
        public bool AllowContinuous
        {
            get { return allowContinuous; }
            set { allowContinuous = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance allow categorical expressions.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance allow categorical; otherwise, <c>false</c>.
        /// </value>
        public bool AllowCategorical
        {
            get { return allowCategorical; }
            set { allowCategorical = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the expression allows post-aggregation.
        /// </summary>
        /// <value>
        /// <c>true</c> if post-aggregation is allowed; otherwise, <c>false</c>.
        /// </value>
        public bool AllowPostAggregation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parsed expression, bypassing expression validation for better performance.
        /// </summary>
        /// <remarks>If the expression is not properly validated, the expression may cause crashes.</remarks>
        /// <value>The parsed expression.</value>
        public PlotExpressionParsed ParsedExpression
        {
            get
            {
                // Test if needed to reparse
                if (parsedIsOutdated)
                {
                    // The result is cached even when the parse is invalid. Only a later change to
                    // Expression sets the flag again.
                    parsedPlotExpression = PlotExpressionParsed.Create(Expression, nodeContext);
                    parsedIsOutdated = false;
                }

                return parsedPlotExpression;
            }
            set
            {
                // Assigning Expression below raises OnExpressionChanged, which marks the cache
                // outdated, so the next read reparses the new text rather than returning this
                // object.
                parsedPlotExpression = value;

                if (parsedPlotExpression.IsPreprocessorEntitiesUsed)
                {
                    // This will keep alias names in the expression
                    Expression = parsedPlotExpression.InputString;
                }
                else
                {
                    // Without preprocessor entities, the expression text is normalized by
                    // pretty-printing, with comments kept.
                    Expression = parsedPlotExpression.PrettyPrint(Elteno.Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.DefaultWithComments);
                }
            }
        }

        /// <summary>
        /// Gets or sets the validation delegate.
        /// </summary>
        /// <value>The validation delegate.</value>
        public Action<PlotExpressionParsed> ValidationDelegate { get; set; }

        /// <summary>
        /// Called when expression has changed.
        /// </summary>
        protected override void OnExpressionChanged()
        {
            parsedIsOutdated = true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance allows scale preprocessor syntax.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance allows scale preprocessor syntax; otherwise, <c>false</c>.
        /// </value>
        public override bool AllowsPreProcessorSyntax
        {
            get
            {
                return allowsPreProcessorSyntax;
            }
        }

        /// <summary>
        /// Return false if the given name is not valid for the expression. This is the name that is globally used
        /// in the formula for this expression, i.e <see cref="DynamicExpression.ResultLabelName"/> and possibly
        /// be filters or fields in the parsed expression.
        /// 
        /// Since this allows usage for default names like  charts names like "Chart 2" editors will want to rename
        /// the results, which this methods allows to test.
        /// 
        /// The default implementation of IsValidResultName() always returns true - no names are disallowed.
        /// </summary>
        /// <param name="testName">The new name to test for validity</param>
        /// <returns><c>True</c> if possible else <c>False</c>.</returns>
        public override bool IsValidResultName(string testName)
        {
            // Not that relevant for dynamic expressions
            return true;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        protected override void Validate()
        {
            Axis axis = nodeContext as Axis;

            if (axis != null)
            {
                // The axis check runs before parsing, so any exception it throws comes ahead of
                // parse errors.
                axis.ValidateExpressionAboutToBeSet(Expression);
            }

            // This will validate and parse the expression
            PlotExpressionParsed parsed = PlotExpressionParsed.Create(Expression, nodeContext);

            if (parsed.IsValid)
            {
                // Caching happens only on success. parsedIsOutdated is left unchanged, so a
                // pending reparse still takes place on the next read.
                parsedPlotExpression = parsed;
            }
            else
            {
                throw parsed.ParseException;
            }

            // Checks run in order: continuous or categorical kind, then count, then preprocessor
            // use, then post-aggregation, then the delegate. The first failure throws, with a
            // user-facing message.
            if (parsed.IsContinuous)
            {
                if (!AllowContinuous)
                {
                    throw ExceptionHelper.SetUserMessage(
                        new ExpressionException("Continuous expression not allowed."),
                        Elteno.Dxp.Application.Properties.Resources.CustomExpression_ContinuouslNotSupported,
                        true);
                }

                // More than one axis expression is rejected only for continuous expressions.
                // Categorical ones may have several.
                if ((parsed.AxisExpressions.Count > 1) && (!AllowMultipleContinuous))
                {
                    throw ExceptionHelper.SetUserMessage(
                        new ExpressionException("Multiple expressions not allowed."),
                        Properties.Resources.CustomExpression_MultipleNotSupported,
                        true);
                }
            }
            else if (!AllowCategorical)
            {
                throw ExceptionHelper.SetUserMessage(
                    new ExpressionException("Categorical expression not allowed."),
                    Elteno.Dxp.Application.Properties.Resources.CustomExpression_CategoricalNotSupported,
                    true);
            }

            if (!AllowsPreProcessorSyntax && parsed.IsPreprocessorEntitiesUsed)
            {
                throw ExceptionHelper.SetUserMessage(
                    new ExpressionException("Preprocessor syntax is not supported."),
                    Elteno.Dxp.Data.Properties.Resources.PreprocessorSyntaxIsNotSupported,
                    true);
            }

            if (!AllowPostAggregation)
            {
                // Any single axis expression with post-aggregation rejects the whole expression.
                foreach (AxisExpressionParsed axisExpression in parsed.AxisExpressions)
                {
                    if (axisExpression.HasPostAggregateExpression)
                    {
                        throw ExceptionHelper.SetUserMessage(
                            new ExpressionException("Post-aggregation expression not allowed."),
                            Properties.Resources.PostAggregationExpressionsAreNotSupported,
                            true);
                    }
                }
            }

            // The custom delegate sees only expressions that passed every built-in check, and runs
            // before base validation.
            ValidationDelegate?.Invoke(parsed);

            base.Validate();
        }

        /// <summary>
        /// Performs the Expression
        /// </summary>
        protected override void Execute()
        {
        }

        /// <summary>
        /// Is overridden by the specific calculatedcolumn since each can have its own logic to determine if PreProcessor entities have been used
        /// </summary>
        internal override bool IsPreprocessorEntitiesUsed()
        {
            // Reading ParsedExpression may trigger a reparse of the current text.
            return ParsedExpression.IsPreprocessorEntitiesUsed;
        }
    }
}
