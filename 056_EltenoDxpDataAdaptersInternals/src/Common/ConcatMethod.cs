using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Internals.Common
{
    /// <summary>
    /// A string concatenation that a data source writes with an operator (such as <c>||</c>): the
    /// function is registered under its name, the operator among the operators, and calls of the
    /// function are rewritten into a chain of the operator before the query is formatted.
    /// </summary>
    internal sealed class ConcatMethod
    {
        /// <summary>Creates a concatenation method.</summary>
        /// <param name="name">The name of the function, e.g. Concat.</param>
        /// <param name="operatorName">The operator the data source concatenates with, e.g. ||.</param>
        public ConcatMethod(string name, string operatorName)
        {
            Name = name;
            OperatorName = operatorName;
        }

        /// <summary>Gets the name of the function.</summary>
        public string Name { get; }

        /// <summary>Gets the operator the function is written with.</summary>
        public string OperatorName { get; }

        /// <summary>
        /// Registers the function: two or more strings give a string.
        /// </summary>
        /// <param name="section">The section to register in.</param>
        /// <param name="descriptionFormat">The description, with {0} for the function name.</param>
        public void RegisterMethod(DataAdapterMethodRegistrar.SectionRegistrar section, string descriptionFormat)
        {
            section.Method(Name, null, Strings.FormatInvariant(descriptionFormat, Name))
                .BinaryFunction(DataValueType.String)
                .VariableNumberOfArgumentsOverload(DataValueType.String, DataValueType.String, DataValueType.String);
        }

        /// <summary>Registers the operator: a string and a string give a string.</summary>
        /// <param name="section">The section to register in.</param>
        public void RegisterOperator(DataAdapterMethodRegistrar.SectionRegistrar section)
        {
            section.Method(OperatorName).BinaryFunction(DataValueType.String);
        }

        /// <summary>
        /// Rewrites every call of the function in the query into the operator, so Concat(a, b, c)
        /// becomes a || b || c.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The rewritten query, and whether any call was rewritten.</returns>
        public Tuple<SqlQuery, bool> RewriteOperators(SqlQuery query)
        {
            var visitor = new RewriteVisitor(this);
            query.Accept(visitor);
            return Tuple.Create((SqlQuery)visitor.Result, visitor.Rewritten);
        }

        private sealed class RewriteVisitor : CopyVisitor
        {
            private readonly ConcatMethod method;

            public RewriteVisitor(ConcatMethod method)
            {
                this.method = method;
            }

            public bool Rewritten { get; private set; }

            public override void Visit(SqlFunctionCall sqlFunctionCall)
            {
                base.Visit(sqlFunctionCall);
                var copy = (SqlFunctionCall)Stack.Peek();
                if (!string.Equals(copy.Name, method.Name, StringComparison.OrdinalIgnoreCase) || copy.Parameters == null || copy.Parameters.Count < 2)
                {
                    return;
                }

                Stack.Pop();
                Stack.Push(SqlQueryFactory.CreateBinaryOperatorExpressions(method.OperatorName, copy.Parameters.ToList(), copy.ExpectedType));
                Rewritten = true;
            }
        }
    }
}
