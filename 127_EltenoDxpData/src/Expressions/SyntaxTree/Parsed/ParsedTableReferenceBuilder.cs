/*
 * Builds a ParsedViewObject for a named table. It attaches the Alias set beforehand, or null if
 * none was set.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    sealed class ParsedTableReferenceBuilder : ParsedTableDefinitionBuilder
    {
        private readonly string name;

        public ParsedTableReferenceBuilder(string name)
        {
            this.name = name;
        }

        public override ParsedTableDefinition Build()
        {
            return new ParsedViewObject(name, Alias);
        }
    }
}
