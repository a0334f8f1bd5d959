/*
 * Turns a dotted database-object reference into a ParsedHierarchyObject and rejects any reference
 * that ParserUtilities.IsHierarchy does not accept. With exactly one extra token, the first token
 * is a table name and the second is the hierarchy identifier; in every other case the first token
 * alone is the hierarchy. ParserUtilities splits that identifier into a namespace and a name, and
 * an empty name throws before Build can be called.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using System.Text;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Builds parsed expression hierarchy objects.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedHierarchyObjectBuilder : ParsedSelectItemBuilder
    {
        private readonly string hierarchyNamespace;
        private readonly QualifiedName name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedHierarchyObjectBuilder"/> class.
        /// </summary>
        /// <param name="dbObject">The db object.</param>
        public ParsedHierarchyObjectBuilder(DbObject dbObject)
            : base(dbObject.InitialToken)
        {
            if (!ParserUtilities.IsHierarchy(dbObject))
            {
                // The dotted text of every token is rebuilt only for the error message; tokens a
                // and b give "a.b".
                var stringBuilder = new StringBuilder(dbObject.InitialToken.getText());
                foreach (var subToken in dbObject.ExtraTokens)
                {
                    stringBuilder.Append('.');
                    stringBuilder.Append(subToken.getText());
                }
                // The exception gets an invariant message, and SetUserMessage adds a localized
                // one.
                throw new ExpressionParseException(Localization.FormatInvariant("Invalid hierarchy name: '{0}'.", stringBuilder))
                    .SetUserMessage(Localization.Format(Resources.Expression_InvalidHierarchyName, stringBuilder), true);
            }
            string hierarchy = ExpressionUtilities.GetUnescapedIdentifier(dbObject.InitialToken.getText());
            string tableName = string.Empty;
            if (dbObject.ExtraTokens.Count == 1)
            {
                tableName = hierarchy;
                hierarchy = ExpressionUtilities.GetUnescapedIdentifier(dbObject.ExtraTokens[0].getText());
            }
            this.hierarchyNamespace = ParserUtilities.GetHierarchyNamespace(hierarchy);
            this.name = new QualifiedName(ParserUtilities.GetHierarchyName(hierarchy), tableName);

            // This fails when the hierarchy identifier yields no name part, even though it passed
            // the IsHierarchy check.
            if (string.IsNullOrEmpty(this.name.Name))
            {
                throw new ExpressionParseException(Localization.Format("The {0} name cannot be empty", hierarchyNamespace))
                    .SetUserMessage(Localization.Format(Resources.Expression_EmptyHierarchyName, hierarchyNamespace), true);
            }
        }

        /// <summary>
        /// Builds a new object with current defined values.
        /// </summary>
        /// <returns></returns>
        public override ParsedSelectItem Build()
        {
            // Alias and Layout come from the base builder.
            return new ParsedHierarchyObject(this.hierarchyNamespace, this.name, Alias, Layout);
        }
    }
}
