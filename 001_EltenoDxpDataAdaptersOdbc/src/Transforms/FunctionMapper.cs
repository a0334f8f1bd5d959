/*
 * Renames function calls through a lookup keyed by upper-cased name while copying the rest of the
 * query, keeping each call's parameters and expected type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Odbc.Transforms
{
    /// <summary>
    /// Used to map function name to function more suitable for the underlying database system.
    /// </summary>
    internal class FunctionMapper
    {
        private readonly IReadOnlyDictionary<string, string> nameLookup;

        public FunctionMapper(IReadOnlyDictionary<string, string> nameLookup)
        {
            this.nameLookup = nameLookup;
        }

        internal SqlQuery Transform(SqlQuery query)
        {
            var visitor = new Visitor(nameLookup);
            query.Accept(visitor);
            return (SqlQuery)visitor.Result;
        }

        internal class Visitor : CopyVisitor
        {
            private readonly IReadOnlyDictionary<string, string> nameLookup;

            public Visitor(IReadOnlyDictionary<string, string> nameLookup)
            {
                this.nameLookup = nameLookup;
            }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                // The lookup uses the upper-cased name, so keys need to be upper case unless the
                // dictionary's comparer ignores case; the replacement is used exactly as stored,
                // and calls with no entry pass through unchanged.
                if (nameLookup.TryGetValue(sqlFunctionCall.Name.ToUpperInvariant(), out string newfunctionName))
                {
                    sqlFunctionCall = SqlQueryFactory.CreateFunctionCall(newfunctionName, sqlFunctionCall.Parameters,
                        sqlFunctionCall.ExpectedType);
                }
                // The base copy then visits the parameters, so mapped names in nested calls are
                // replaced as well.
                base.Visit(sqlFunctionCall);
            }
        }
    }
}
