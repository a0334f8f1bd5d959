/*
 * Abstract double-dispatch interface with one Visit overload per query node type. Each node's
 * AcceptCore calls visitor.Visit(this), and because this has the node's own static type there, the
 * compiler picks the matching overload and no node needs type checks. A new node type needs a new
 * abstract overload here, which QueryWalker and any other direct subclass must then implement.
 * QueryWalker supplies a default traversal for all of them.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal abstract class QueryVisitor
    {
        public abstract void Visit(Flag node);

        public abstract void Visit(SetDefinitionExpression node);

        public abstract void Visit(IsExpression node);

        public abstract void Visit(IsNullExpression node);

        public abstract void Visit(IsHierarchyLevelMemberExpression node);

        public abstract void Visit(AndExpression node);

        public abstract void Visit(OrExpression node);

        public abstract void Visit(XorExpression node);

        public abstract void Visit(NotExpression node);

        public abstract void Visit(LessThanExpression node);

        public abstract void Visit(LessThanOrEqualToExpression node);

        public abstract void Visit(GreaterThanExpression node);

        public abstract void Visit(GreaterThanOrEqualToExpression node);

        public abstract void Visit(EqualsExpression node);

        public abstract void Visit(NotEqualsExpression node);

        public abstract void Visit(MemberRangeExpression node);

        public abstract void Visit(ConcatenationExpression node);

        public abstract void Visit(AddExpression node);

        public abstract void Visit(SubtractExpression node);

        public abstract void Visit(MultiplyExpression node);

        public abstract void Visit(DivideExpression node);

        public abstract void Visit(PowerExpression node);

        public abstract void Visit(UnaryMinusExpression node);

        public abstract void Visit(CoalesceExpression node);

        public abstract void Visit(SimpleCaseExpression node);

        public abstract void Visit(SearchedCaseExpression node);

        public abstract void Visit(WhenClause node);

        public abstract void Visit(Property node);

        /// <summary>
        /// Aggregation calls have their own overload apart from plain function calls, so a visitor
        /// can treat the two differently.
        /// </summary>
        public abstract void Visit(AggregationFunctionCall node);

        public abstract void Visit(FunctionCall node);

        public abstract void Visit(Null node);

        public abstract void Visit(SetLiteral node);

        public abstract void Visit(TruthValue node);

        public abstract void Visit(StringValue node);

        public abstract void Visit(IntegerValue node);

        public abstract void Visit(DecimalValue node);

        public abstract void Visit(FloatingPointValue node);

        public abstract void Visit(DateTimeValue node);

        public abstract void Visit(SetReference node);

        public abstract void Visit(MeasureReference node);

        public abstract void Visit(HierarchyReference node);

        public abstract void Visit(LevelReference node);

        /// <summary>
        /// Name and key member references have separate overloads, so a visitor tells the two
        /// reference kinds apart without casts.
        /// </summary>
        public abstract void Visit(HierarchyMemberNameReference node);

        public abstract void Visit(HierarchyMemberKeyReference node);

        public abstract void Visit(ColumnKeyExpression node);

        public abstract void Visit(DotExpression node);

        public abstract void Visit(InHierarchyLevelMembersExpression node);

        public abstract void Visit(ConvertExpression node);
    }
}
