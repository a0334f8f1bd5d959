/*
 * Holds a parsed select statement until its alias is set, then builds the ParsedSubQuery. Build
 * throws if Alias is still null.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    sealed class ParsedSubQueryBuilder : ParsedTableDefinitionBuilder
    {
        private readonly ParsedSelectStatement query;

        public ParsedSubQueryBuilder(ParsedSelectStatement query)
        {
            this.query = query;
        }

        public override ParsedTableDefinition Build()
        {
            return new ParsedSubQuery(query, Alias);
        }
    }
}
