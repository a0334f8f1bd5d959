/*
 * Replaces each call to _InternalRowIndex, matched case-insensitively, with a reference to the
 * given column that keeps the call's alias; other calls are returned unchanged.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	[DoNotUseOutsideAssembly]
	internal sealed class RowIdToColumnReferenceVisitor : ParsedCreator {
		readonly QualifiedName columnReference;

		public RowIdToColumnReferenceVisitor(QualifiedName columnReference) {
			this.columnReference = columnReference;
		}

		public override ParsedCreator GetNewCreator() {
			return new RowIdToColumnReferenceVisitor(columnReference);
		}

		protected override ParsedSqlAst Replace(ParsedFunctionCall old) {
			if (string.Equals(old.FunctionName, "_InternalRowIndex", System.StringComparison.OrdinalIgnoreCase)) {
				return ParsedSelectItem.Column(columnReference, old.Alias);
			}

			return old;
		}
	}
}
