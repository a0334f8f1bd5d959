/*
 * Swaps each view object whose main table name has a registered replacement for that table
 * definition; all other view objects stay as they are.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces TableReferences.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReplaceTableReferenceVisitor : ParsedCreator
    {
        /// <summary>
        /// Holds the one entry from the public constructor; GetNewCreator passes the same
        /// dictionary instance to each new creator.
        /// </summary>
        private readonly Dictionary<string, ParsedTableDefinition> replacements;

        public ReplaceTableReferenceVisitor(string tableName, ParsedTableDefinition newDefinition)
        {
            this.replacements = new Dictionary<string, ParsedTableDefinition>();
            this.replacements.Add(tableName, newDefinition);
        }

        private ReplaceTableReferenceVisitor(Dictionary<string, ParsedTableDefinition> replacements)
        {
            this.replacements = replacements;
        }

        /// <inheritdoc />
        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceTableReferenceVisitor(this.replacements);
        }

        protected override ParsedSqlAst Replace(ParsedViewObject old)
        {
            // Lookup uses the default string comparison, so table names must match exactly, case
            // included.
            if (!this.replacements.TryGetValue(old.MainTableName, out ParsedTableDefinition replacement))
            {
                return old;
            }

            return replacement;
        }
    }
}
