using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// An implementation of ExpressionControl capable of letting the user create a rule expression.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class RuleExpression : ExpressionBase
    {
        private readonly RuleExpressionMode expressionMode;
        private readonly PlaceHolderColumn placeHolderColumn;

        /// <summary>
        /// Initializes a new instance of RuleExpression. 
        /// </summary>
        public RuleExpression(RuleExpressionController.FilteredDataTable sourceTable, string resultLabelName, RuleExpressionMode mode, PlaceHolderColumn placeHolderColumn)
            : base(sourceTable, false, resultLabelName)
        {
            expressionMode = mode;
            this.placeHolderColumn = placeHolderColumn;
        }

        #region Overridden methods

        /// <summary>
        /// Gets a value indicating if the properties button should be displayed.
        /// </summary>
        public override bool AllowPropertyEditing
        {
            get { return false; }
        }

        /// <summary>
        /// Returns if the name of the result is valid.
        /// </summary>
        public override bool IsValidResultName(string testName)
        {
            // Any name is accepted, including empty or duplicate names.
            return true;
        }

        /// <summary>
        /// Parses and validates the expression.
        /// </summary>
        protected override void Validate()
        {
            // The controller is built only to validate: rule checks with the placeholder column
            // and mode run before the base checks.
            var controller = new RuleExpressionController(null, null, placeHolderColumn, expressionMode, null);
            // Assumes SourceTable is still the FilteredDataTable passed to the constructor; any
            // other table type throws InvalidCastException.
            controller.Validate(Expression, (RuleExpressionController.FilteredDataTable)SourceTable);
            base.Validate();
        }

        /// <summary>
        /// Does nothing for rule expressions.
        /// </summary>
        protected override void Execute()
        {
        }

        /// <summary>
        /// Returns true if the expression string uses a preprocessing data source
        /// that is not allowed in the axis context.
        /// </summary>
        internal override bool IsPreprocessorEntitiesUsed()
        {
            // The cast requires the parser to return an AbstractExpression2.
            AbstractExpression2 expObj = (AbstractExpression2)ExpressionParser.ParseColumnExpression(this.Expression, CreatePreprocessorContext());
            return expObj.IsPreprocessorEntitiesUsed;
        }

        #endregion
    }
}
