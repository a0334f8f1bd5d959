/*
 * Substitutes a typed constant, or a NULL constant, for each column reference whose name matches,
 * keeping that reference's alias.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces a column occurrence with a constant.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ReplaceColumnWithConstantVisitor<T> : ParsedCreator
    {
        private readonly string columnName;
        private readonly DataValue<T> value;

        public ReplaceColumnWithConstantVisitor(string columnName, DataValue<T> value)
        {
            // Only valid or null values are accepted; any other value fails validation at
            // construction, so Replace can read ValidValue without further checks.
            Robustness.Validate(value.HasValidValue || value.IsNullValue, "Value should either be valid or null");

            this.columnName = columnName;
            this.value = value;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceColumnWithConstantVisitor<T>(columnName, value);
        }

        protected override ParsedSqlAst Replace(ParsedColumnObject old)
        {
            // Matching ignores the table part of the qualified name.
            if (old.QualifiedColumnName.Name == columnName)
            {
                if (value.IsNullValue)
                {
                    return new ParsedNullConstant(old.Alias);
                }
                return ParsedSelectItem.Constant(value.ValidValue, value.DataType, old.Alias);
            }
            return old;
        }
    }
}
