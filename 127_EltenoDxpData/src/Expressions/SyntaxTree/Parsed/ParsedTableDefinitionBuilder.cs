/*
 * Base for builders that take a table source's alias through the settable Alias property before
 * Build creates the ParsedTableDefinition.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    abstract class ParsedTableDefinitionBuilder
    {
        private ParsedAlias alias;
        public ParsedAlias Alias
        {
            get
            {
                return alias;
            }
            set
            {
                alias = value;
            }
        }

        public abstract ParsedTableDefinition Build();
    }
}
