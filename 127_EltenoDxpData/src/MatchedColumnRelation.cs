/*
 * Holds three parsed column expressions, a source transform, a matched expression and a matched
 * transform, along with a flag saying whether KeyOf is used. Values are assigned only in the
 * constructor.
 */
namespace Elteno.Dxp.Data
{
    using Data.Expressions;
    using Internal.Utilities;

    internal sealed class MatchedColumnRelation
    {
        public MatchedColumnRelation(ColumnExpressionParsed sourceTransform, ColumnExpressionParsed matchedExpression, ColumnExpressionParsed matchedTransform, bool useKeyOf = false)
        {
            // All three expressions are required; the checks run before any assignment, and
            // useKeyOf defaults to false.
            Robustness.ValidateArgumentNotNull("sourceTransform", sourceTransform);
            Robustness.ValidateArgumentNotNull("matchedExpression", matchedExpression);
            Robustness.ValidateArgumentNotNull("matchedTransform", matchedTransform);

            this.SourceTransform = sourceTransform;
            this.MatchedExpression = matchedExpression;
            this.MatchedTransform = matchedTransform;
            this.UseKeyOf = useKeyOf;
        }

        public ColumnExpressionParsed SourceTransform { get; private set; }

        public ColumnExpressionParsed MatchedExpression { get; private set; }

        public ColumnExpressionParsed MatchedTransform { get; private set; }

        public bool UseKeyOf { get; private set; }
    }
}
