/*
 * Rejects queries that use CLOB-typed values in a LIKE expression or XML-typed values in a GROUP
 * BY clause. IsQueryValid walks the whole tree with one visitor and returns its flag and localized
 * message.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Composite.Properties;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    internal static class CompositeQueryValidator
    {
        public static bool IsQueryValid(SqlQuery sqlQuery, out string invalidQueryMessage)
        {
            var visitor = new CompositeQueryValidatorVisitor();
            sqlQuery.Accept(visitor);
            invalidQueryMessage = visitor.InvalidQueryMessage;
            return visitor.IsValid;
        }

        private class CompositeQueryValidatorVisitor : CopyVisitor
        {
            public bool IsValid { get; private set; }

            public string InvalidQueryMessage { get; private set; }

            public CompositeQueryValidatorVisitor()
            {
                // A query counts as valid until a check fails, and nothing sets the flag back to
                // true.
                IsValid = true;
            }

            public override void Visit(SqlLikeExpression likeExpression)
            {
                if (ExternalTypeSearcher.ContainsExternalTypes(likeExpression, new[] { "CLOB" }))
                {
                    IsValid = false;
                    // A later offence overwrites the message, so the last one found is reported.
                    InvalidQueryMessage = Resources.ClobLikeExpressionErrorMessage;
                }

                // The base visit still runs, so the tree below this node is walked as well.
                base.Visit(likeExpression);
            }

            public override void Visit(SqlGroupByClause groupByClause)
            {
                if (ExternalTypeSearcher.ContainsExternalTypes(groupByClause, new[] { "XML" }))
                {
                    IsValid = false;
                    InvalidQueryMessage = Resources.XmlInGroupByErrorMessage;
                }

                base.Visit(groupByClause);
            }
        }
    }
}
