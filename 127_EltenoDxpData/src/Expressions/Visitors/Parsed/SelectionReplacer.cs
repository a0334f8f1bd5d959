/*
 * Swaps each selection object whose name matches ordinally for a given expression, and the table
 * name must match as well. doReplace starts from outsideWhereClauses, and visiting a WHERE clause
 * switches it to insideWhereClauses. GetNewCreator passes the current value on to child creators.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed {
	[DoNotUseOutsideAssembly]
	internal sealed class SelectionReplacer : ParsedCreator {
		readonly ParsedSelectItem expression;
		readonly string name;
		readonly bool insideWhereClauses;
		readonly bool outsideWhereClauses;
		readonly string tableName;
		bool doReplace;

		public SelectionReplacer(ParsedSelectItem expression, string name, bool insideWhereClauses, bool outsideWhereClauses, string tableName)
			: this(expression, name, insideWhereClauses, outsideWhereClauses, outsideWhereClauses, tableName) {
		}

		private SelectionReplacer(ParsedSelectItem expression, string name, bool insideWhereClauses, bool outsideWhereClauses, bool doReplace, string tableName) {
			this.outsideWhereClauses = outsideWhereClauses;
			this.insideWhereClauses = insideWhereClauses;
			this.expression = expression;
			this.name = name;
			this.doReplace = doReplace;
			this.tableName = tableName;
		}

		bool HasTableName {
			get {
				return !string.IsNullOrEmpty(tableName);
			}
		}

		public override ParsedCreator GetNewCreator() {
			return new SelectionReplacer(expression, name, insideWhereClauses, outsideWhereClauses, doReplace, tableName);
		}

		public override void Visit(ParsedWhereClause whereClause) {
			doReplace = insideWhereClauses;
			base.Visit(whereClause);
		}

		protected override ParsedSqlAst Replace(ParsedSelectionObject old) {
			if (!doReplace) {
				return old;
			}

			if (string.CompareOrdinal(old.Name, this.name) != 0) {
				return old;
			}

			// Table names must either both be absent, or both be present and ordinally equal. A
			// selection with a table name never matches a replacer without one, and the reverse
			// also holds.
			if (HasTableName && old.HasTableName && string.CompareOrdinal(old.TableName, this.tableName) != 0) {
				return old;
			}

			if ((!HasTableName && old.HasTableName) || (HasTableName && !old.HasTableName)) {
				return old;
			}

			// An alias on the replaced selection is placed on the expression's top level, so the
			// output name stays the same.
			if (old.Alias != null) {
				TopLevelAliasReplacer replacer = new TopLevelAliasReplacer(old.Alias);
				return expression.Accept(replacer);
			} else {
				return expression;
			}
		}
	}
}
