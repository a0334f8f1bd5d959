/*
 * Turns a parser DbObject, which is an initial token plus any dot-separated extra tokens, into a
 * column name of one or two parts. It also records layouts for the dot and the second token. Build
 * then creates the ParsedColumnObject with the alias and layout held by the base builder.
 */
using antlr.collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Text;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedColumnObjectBuilder : ParsedSelectItemBuilder
    {
        private readonly QualifiedName name;
        private readonly ASTLayoutInformation dotLayout;
        private readonly ASTLayoutInformation secondTokenLayout;

        public QualifiedName Name
        {
            get
            {
                return name;
            }
        }

        public ParsedColumnObjectBuilder(DbObject dbObject)
            : base(dbObject.InitialToken)
        {
            // Identifiers are unescaped before they are stored; with no extra tokens the name is a
            // bare column with an empty table name.
            string columnName = ExpressionUtilities.GetUnescapedIdentifier(dbObject.InitialToken.getText());
            string tableName = string.Empty;
            // One extra token means table.column: the initial token becomes the table and the
            // extra token the column. DotTokens must then hold at least one entry.
            if (dbObject.ExtraTokens.Count == 1)
            {
                tableName = columnName;
                columnName = ExpressionUtilities.GetUnescapedIdentifier(dbObject.ExtraTokens[0].getText());
                dotLayout = ASTLayoutInformation.Create(dbObject.DotTokens[0]);
                secondTokenLayout = ASTLayoutInformation.Create(dbObject.ExtraTokens[0]);
            }
            else if (dbObject.ExtraTokens.Count > 1)
            {
                StringBuilder stringBuilder = new StringBuilder(dbObject.InitialToken.getText());
                foreach (AST extraToken in dbObject.ExtraTokens)
                {
                    stringBuilder.Append('.');
                    stringBuilder.Append(extraToken.getText());
                }
                throw ExceptionHelper.SetUserMessage(new ExpressionParseException(Localization.FormatInvariant("Invalid column name found: '{0}'.", stringBuilder)), Localization.Format(Resources.Expression_InvalidColumnName, stringBuilder));
            }
            name = new QualifiedName(columnName, tableName);
        }

        public override ParsedSelectItem Build()
        {
            // For a bare column both extra layouts are null, which satisfies ParsedColumnObject's
            // rule that a dot layout needs a second-part layout.
            return new ParsedColumnObject(Name, Alias, Layout, dotLayout, secondTokenLayout);
        }
    }
}
