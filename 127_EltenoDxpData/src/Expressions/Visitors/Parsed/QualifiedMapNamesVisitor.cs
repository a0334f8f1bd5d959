using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Replaces fully qualified column and hierarchy names according to a qualified name mapper.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class QualifiedMapNamesVisitor : ParsedCreator
	{
		private readonly QualifiedNameMapper mapper;
		private readonly bool onlyModifyInnerSelectStatement;
		private readonly string possiblyNewTableName;
		private bool isInnerSelectStatement;

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifiedMapNamesVisitor"/> class.
		/// </summary>
		/// <param name="mapper">The mapper.</param>
		/// <param name="onlyModifyInnerSelectStatement">If true, only modifications are performed in the innermost select statement, and not the outermost one, if they are ever so simple.</param>
		public QualifiedMapNamesVisitor(QualifiedNameMapper mapper, bool onlyModifyInnerSelectStatement) : this(mapper, onlyModifyInnerSelectStatement, string.Empty) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifiedMapNamesVisitor"/> class.
		/// </summary>
		/// <param name="mapper">The mapper.</param>
		/// <param name="onlyModifyInnerSelectStatement">If true, only modifications are performed in the innermost select statement, and not the outermost one, if they are ever so simple.</param>
		/// <param name="possiblyNewTableName">An optional new main table name to use for unqualified column names.</param>
		public QualifiedMapNamesVisitor(QualifiedNameMapper mapper, bool onlyModifyInnerSelectStatement, string possiblyNewTableName) : this(mapper, onlyModifyInnerSelectStatement, possiblyNewTableName, false) { }

		private QualifiedMapNamesVisitor(QualifiedNameMapper mapper, bool onlyModifyInnerSelectStatement, string possiblyNewTableName, bool isInnerSelectStatement) {
			this.mapper = mapper;
			this.onlyModifyInnerSelectStatement = onlyModifyInnerSelectStatement;
			this.possiblyNewTableName = possiblyNewTableName;
			this.isInnerSelectStatement = isInnerSelectStatement;
		}

		/// <summary>
		/// Gets a new ParsedCreator.
		/// </summary>
		public override ParsedCreator GetNewCreator() {
			return new QualifiedMapNamesVisitor(this.mapper, this.onlyModifyInnerSelectStatement, this.possiblyNewTableName, this.isInnerSelectStatement);
		}

		/// <summary>
		/// Handles ParsedSelectStatements and stores the information about the inner created select statement.
		/// </summary>
		/// <param name="old"></param>
		public override void Visit(ParsedSelectStatement old) {
			// In inner-only mode, a select whose source is a view object counts as the inner
			// statement. Only that statement gets its names remapped.
			if (this.onlyModifyInnerSelectStatement && old.FromClause.SourceTables is ParsedViewObject) {
				this.isInnerSelectStatement = true;
			}
			// The flag must be set before base.Visit, because child creators copy it through
			// GetNewCreator.
			base.Visit(old);
		}

		/// <summary>
		/// Handles ParsedScalarSubqueries and stores the information about the inner created select statement.
		/// </summary>
		/// <param name="old"></param>
		public override void Visit(ParsedScalarSubQuery old) {
			// A scalar subquery clears the flag, so the columns inside it are left untouched until
			// another select over a view object sets the flag again.
			if (this.onlyModifyInnerSelectStatement) {
				this.isInnerSelectStatement = false;
			}
			base.Visit(old);
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedViewObject old) {
			DataTable table;
			// The table is renamed only when the mapper knows it and the mapped name differs by
			// ordinal comparison. A change in case alone is therefore a rename.
			if (this.mapper.TryGetTableReference(old.MainTableName, out table)) {
				if (!old.MainTableName.EqualsOrdinal(table.Name)) {
					return new ParsedViewObject(table.Name, old.Alias);
				}
				return old;
			}
			return old;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This is adapted from historical code, and rewriting it would likely be harder than supporting it")]
		[SuppressMessage("Naming", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower", Justification = "Can never be localized to any other culture.")]
		protected override ParsedSqlAst Replace(ParsedColumnObject old) {
			// In inner-only mode, columns outside the inner select are returned as they are.
			if (this.onlyModifyInnerSelectStatement && !this.isInnerSelectStatement) {
				return old;
			}

			// An unqualified name is qualified first, using possiblyNewTableName, so that the
			// mapper can be looked up. This throws when no such table name was given.
			QualifiedName currentName = GetOldColumnOrHierarchyName(old.QualifiedColumnName);
			string newColumnName = null;
			string tableName = null;
			DataColumn column;
			if (this.mapper.TryGetColumn(currentName, out column)) {
				newColumnName = column.Properties.Name;
				DataTable table;
				// The table is resolved only when the column itself was found. An unmapped column
				// keeps its old table name, even if the table is mapped.
				if (this.mapper.TryGetTableReference(currentName.TableName, out table)) {
					tableName = table.Name;
				}
			}
			string newColumnNameString = newColumnName ?? old.QualifiedColumnName.Name;
			// The result keeps the old shape. An unqualified column stays unqualified after
			// mapping, and only its name may change.
			string tableNameString = old.QualifiedColumnName.HasTableName ? tableName ?? old.QualifiedColumnName.TableName : string.Empty;
			QualifiedName newName = new QualifiedName(newColumnNameString, tableNameString);
			// A new node is built only on a real change, so unchanged subtrees keep their
			// identity.
			if (!newName.Equals(old.QualifiedColumnName)) {
				return old.Rename(newName);
			}
			return old;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This is adapted from historical code, and rewriting it would likely be harder than supporting it")]
		[SuppressMessage("Naming", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower", Justification = "Can never be localized to any other culture.")]
		protected override ParsedSqlAst Replace(ParsedHierarchyObject old) {
			if (this.onlyModifyInnerSelectStatement && !this.isInnerSelectStatement) {
				return old;
			}

			// This works the same way as the column case, but it looks the name up through
			// TryGetHierarchy.
			QualifiedName currentName = GetOldColumnOrHierarchyName(old.Name);
			string newHierarchyName = null;
			string tableName = null;
			DataColumn column;
			if (this.mapper.TryGetHierarchy(currentName, out column)) {
				newHierarchyName = column.Properties.Name;
				DataTable table;
				if (this.mapper.TryGetTableReference(currentName.TableName, out table)) {
					tableName = table.Name;
				}
			}
			string newHierarchyNameString = newHierarchyName ?? old.Name.Name;
			// A hierarchy without a table name stays unqualified, as with columns.
			string tableNameString = old.Name.HasTableName ? tableName ?? old.Name.TableName : string.Empty;
			QualifiedName newName = new QualifiedName(newHierarchyNameString, tableNameString);
			if (!newName.Equals(old.Name)) {
				return new ParsedHierarchyObject(old.Namespace, newName, old.Alias, old.LayoutInformation);
			}
			return old;
		}

		/// <summary>
		/// Replaces the old item, if needed.
		/// </summary>
		/// <param name="old"></param>
		/// <returns></returns>
		protected override ParsedSqlAst Replace(ParsedSelectionObject old) {
			if (this.onlyModifyInnerSelectStatement && !this.isInnerSelectStatement) {
				return old;
			}

			// An unqualified selection has no table to map, so it is never changed.
			if (!old.HasTableName) {
				return old;
			}

			// Selections do not allow fully qualified names, only table names

			DataTable table;
			// This is skipped when the table is unknown or its name is already identical by
			// ordinal comparison.
			if (!this.mapper.TryGetTableReference(old.TableName, out table) || old.TableName.EqualsOrdinal(table.Name)) {
				return old;
			}
			return new ParsedSelectionObject(old.Name, table.Name, old.Alias, old.LayoutInformation);
		}

		private QualifiedName GetOldColumnOrHierarchyName(QualifiedName oldColumnName) {
			if (!oldColumnName.HasTableName) {
				// A null or empty table name for qualifying is rejected, even when the mapper
				// could have resolved the column some other way.
				if (string.IsNullOrEmpty(this.possiblyNewTableName)) {
					throw ExceptionHelper.InvalidOperation("If parsed column object's that are not fully qualified should be allowed, a table name to qualify them with must be set.");
				}
				DataTable table;
				// The direct key match is tried first. After that, a table whose resolved name
				// matches case-insensitively is accepted, and the mapper key is used as the table
				// name, not the resolved name.
				if (this.mapper.TryGetTableReference(this.possiblyNewTableName, out table)) {
					return new QualifiedName(oldColumnName.Name, this.possiblyNewTableName);
				}
				foreach (KeyValuePair<string, DataTableReference> t in this.mapper.GetTables()) {
					if (t.Value.HasReference) {
						table = t.Value.Table;
						if (table.Name.Equals(this.possiblyNewTableName, StringComparison.OrdinalIgnoreCase)) {
							return new QualifiedName(oldColumnName.Name, t.Key);
						}
					}
				}
			}
			// An unqualified name that matches neither lookup is returned still unqualified, so
			// the mapper lookups that follow may fail to find it.
			return oldColumnName;
		}
	}
}
