/*
 * Represents a table or view referenced by name in the parsed syntax tree, as a leaf node of
 * height 1 with an optional alias. Equality and hashing both use only the table name with ordinal
 * comparison, so the two agree. Printing writes the name through the context's identifier
 * formatting.
 */
using System;
using System.Security.Permissions;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed {
	/// <summary>
	/// Represents a view - or table object, from a data table.
	/// </summary>
	[Serializable]
	[NotPersisted]
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedViewObject : ParsedTableDefinition {
		private readonly string tableName;

		/// <summary>
		/// Initializes a new instance of the ParsedViewObject class.
		/// </summary>
		public ParsedViewObject(string tableName, ParsedAlias alias = null)
			: base(alias, 1) {
			// Rejecting a null name here lets Equals and GetHashCode use the name without null
			// checks.
			Robustness.ValidateArgumentNotNull("tableName", tableName);

			this.tableName = tableName;
		}

		public string MainTableName {
			get { return tableName; }
		}

		/// <inheritdoc />
		public override ParsedTableDefinition As(string alias) {
			// Returns a new node carrying the alias instead of changing this one.
			return new ParsedViewObject(tableName, new ParsedAlias(alias));
		}

		public override bool Equals(object obj) {
			ParsedViewObject that = obj as ParsedViewObject;
			if (that == null) {
				return false;
			}
			return string.Equals(tableName, that.tableName, StringComparison.Ordinal);
		}

		public override int GetHashCode() {
			return tableName.GetHashCodeOrdinal();
		}

		/// <inheritdoc />
		protected override void PrettyPrintCore(PrettyPrintContext context, StringBuilder resultStringBuilder) {
			context.AppendIdentifier(resultStringBuilder, tableName, null);
		}

		/// <inheritdoc />
		protected override void AcceptCore(IParsedSqlAstVisitor visitor) {
			visitor.Visit(this);
		}

		/// <inheritdoc />
		protected override T AcceptCore<T>(IParsedSqlAstVisitor<T> visitor) {
			return visitor.Visit(this);
		}
	}
}
