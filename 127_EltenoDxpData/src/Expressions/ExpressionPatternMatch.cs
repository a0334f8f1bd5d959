/*
 * Holds the result of matching an expression template against a parsed expression, where each
 * template variable name maps to every AST node it matched. Callers read the matched nodes through
 * the TryGet and Has methods and record replacements through the Assign methods. The Assign
 * methods that take a bound node copy its alias and its layout without text into the new node.
 * CreateExpression then maps each matched node, by reference, to its variable's replacement and
 * rebuilds the expression with SubstitutionVisitor, so every assignment must be made before it is
 * called.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions {

	/// <summary>
	/// Represents a mapping, where variables in an expression template have been bound to values,
	/// nodes and names in an expression AST. 
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Expression", Justification = "Accepted casing")]
	internal class ExpressionPatternMatch {
		/// <summary>
		/// Replacement per variable, seeded with the first matched node, so a variable that is
		/// never assigned is substituted by its own first match.
		/// </summary>
		private readonly Dictionary<string, ParsedSelectItem> assignedVariables;
		/// <summary>
		/// Every occurrence of a variable is listed here and substituted in CreateExpression; the
		/// constructor reads index 0, so an empty list throws.
		/// </summary>
		private readonly Dictionary<string, List<ParsedSelectItem>> boundVariables;
		/// <summary>
		/// Renames for function calls, keyed by the bound node, applied while keeping the call's
		/// rewritten arguments.
		/// </summary>
		private readonly Dictionary<ParsedSelectItem, string> assignedFunctionNames;

		private readonly ParsedSelectItem expression;

		public ExpressionPatternMatch(ParsedSelectItem expression, Dictionary<string, List<ParsedSelectItem>> boundVariables) {
			this.expression = expression;
			this.boundVariables = boundVariables;
			this.assignedVariables = new Dictionary<string, ParsedSelectItem>();
			foreach (KeyValuePair<string, List<ParsedSelectItem>> boundVariable in boundVariables) {
				this.assignedVariables.Add(boundVariable.Key, boundVariable.Value[0]);
			}
			this.assignedFunctionNames = new Dictionary<ParsedSelectItem, string>();
		}

		public void AssignAxisName(string key, string axisName) {
			ParsedSelectItem boundNode = GetBoundNode(key);
			// Only a bound hierarchy object supplies a table name; any other node kind yields an
			// axis reference with an empty table name.
			string tableName = string.Empty;
			if (boundNode is ParsedHierarchyObject parsedHierarchyObject) {
				tableName = parsedHierarchyObject.Name.TableName;
			}
			ParsedHierarchyObject axisRef = new ParsedHierarchyObject("Axis", new QualifiedName(axisName, tableName), boundNode.Alias, boundNode.LayoutInformation?.WithoutText());

			// Overwrites any earlier assignment for the key, so the last Assign call wins.
			this.assignedVariables[key] = axisRef;
		}

		public void AssignColumnName(string key, QualifiedName columnName) {
			ParsedSelectItem boundNode = GetBoundNode(key);

			this.assignedVariables[key] = new ParsedColumnObject(columnName, boundNode.Alias, boundNode.LayoutInformation?.WithoutText(), null, null);
		}

		public void AssignFunctionName(string key, string functionName) {
			ParsedSelectItem boundNode = GetBoundNode(key);

			// assignedVariables is left unchanged here; in SubstitutionVisitor the rename is
			// checked before the node table, so it wins over a node substitution for the same
			// call.
			this.assignedFunctionNames[boundNode] = functionName;
		}

		public void AssignValue<T>(string key, T value) {
			ParsedSelectItem boundNode = GetBoundNode(key);
			ASTLayoutInformation layoutInformation = boundNode.LayoutInformation?.WithoutText();

			// The data type comes from the generic argument, so AssignValue<int> and
			// AssignValue<long> with the same number build differently typed constants.
			ParsedConstant<T> constant = new ParsedConstant<T>(value, DataType.ToDataType(typeof(T)), boundNode.Alias, layoutInformation);
			this.assignedVariables[key] = constant;
		}

		/// <summary>
		/// Does not check that the key is bound; CreateExpression walks only boundVariables, so a
		/// value stored under an unbound key is never used.
		/// </summary>
		public void AssignExpression(string key, ParsedSelectItem expr) {
			this.assignedVariables[key] = expr;
		}

		public ColumnExpressionParsed CreateExpression() {

			// Reference equality keeps equal-looking nodes from different positions apart; Add
			// throws if the same node object is listed under two variables.
			Dictionary<ParsedSqlAst, ParsedSqlAst> substitutionTable = new Dictionary<ParsedSqlAst, ParsedSqlAst>(ReferenceEqualityComparer<ParsedSqlAst>.Default);
			foreach (KeyValuePair<string, List<ParsedSelectItem>> boundVariable in this.boundVariables) {
				ParsedSelectItem assignedVariable = this.assignedVariables[boundVariable.Key];
				foreach (ParsedSelectItem node in boundVariable.Value) {
					substitutionTable.Add(node, assignedVariable);
				}
			}

			SubstitutionVisitor visitor = new SubstitutionVisitor(substitutionTable, this.assignedFunctionNames);
			this.expression.Accept(visitor);

			return new ColumnExpressionParsed((ParsedSelectItem)visitor.Result);
		}

		public bool TryGetAxisName(string key, out string axisName) {
			// Reads the original matched node, not any assigned replacement, and succeeds only for
			// a hierarchy marked as an axis.
			if (TryGetNode(key, out ParsedHierarchyObject node) && node.IsAxisHierarchy) {
				axisName = node.Name.Name;
				return true;
			}
			axisName = null;
			return false;
		}

		public bool HasColumnName(string key) {
			return TryGetColumnName(key, out QualifiedName name);
		}

		public bool ContainsBoundVariable(string key) {
			return this.boundVariables.ContainsKey(key);
		}

		/// <summary>
		/// A column object is tried before a hierarchy object; only the first matched node is
		/// inspected.
		/// </summary>
		public bool TryGetColumnName(string key, out QualifiedName qn) {
			if (TryGetNode(key, out ParsedColumnObject column)) {
				qn = column.QualifiedColumnName;
				return true;
			}
			if (TryGetNode(key, out ParsedHierarchyObject hierarchy)) {
				qn = hierarchy.Name;
				return true;
			}
			qn = null;
			return false;
		}

		public bool TryGetConstant<T>(string key, out T value) {
			// The match is on the exact generic type, so a constant bound as ParsedConstant<int>
			// is not found by TryGetConstant<long>.
			if (!TryGetNode(key, out ParsedConstant<T> constant)) {
				value = default(T);
				return false;
			}
			value = constant.Value;
			return true;
		}

		public bool TryGetFunctionName(string key, out string methodName) {
			if (!TryGetNode(key, out ParsedFunctionCall functionCall)) {
				methodName = null;
				return false;
			}
			methodName = functionCall.FunctionName;
			return true;
		}

		public bool TryGetNode<TNode>(string key, out TNode node) where TNode : ParsedSelectItem {
			if (!this.boundVariables.TryGetValue(key, out List<ParsedSelectItem> boundVariable)) {
				node = null;
				return false;
			}

			// The as cast makes the result false both for an unbound key and for a first node of
			// another type.
			node = boundVariable[0] as TNode;

			return node != null;
		}

		private ParsedSelectItem GetBoundNode(string key) {
			if (!TryGetNode(key, out ParsedSelectItem node)) {
				// The Assign methods that need the bound node's alias or layout fail here for an
				// unbound key instead of creating an orphan assignment.
				throw ExceptionHelper.Argument("Variable '{0}' is not bound.", key);
			}
			return node;
		}

		/// <summary>
		/// Rebuilds the tree through ParsedCreator, returning the table entry in place of any node
		/// kind that has an override here and otherwise the node itself.
		/// </summary>
		private class SubstitutionVisitor : ParsedCreator {

			private readonly Dictionary<ParsedSqlAst, ParsedSqlAst> substitutionTable;
			private readonly Dictionary<ParsedSelectItem, string> functionNameSubstitutionTable;

			public SubstitutionVisitor(Dictionary<ParsedSqlAst, ParsedSqlAst> substitutionTable, Dictionary<ParsedSelectItem, string> functionNameSubstitutionTable) {
				this.substitutionTable = substitutionTable;
				this.functionNameSubstitutionTable = functionNameSubstitutionTable;
			}

			protected override bool VisitPostAggreagationExpression => true;

			public override ParsedCreator GetNewCreator() {
				// Nested creators share the same two tables, so substitutions also apply inside
				// subexpressions built by them.
				return new SubstitutionVisitor(this.substitutionTable, this.functionNameSubstitutionTable);
			}

			protected override ParsedSqlAst Replace<T>(ParsedConstant<T> old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedNullConstant old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedHierarchyObject old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedBinaryOperator old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedCast old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedFunctionCall rewritten, ParsedFunctionCall original) {
				// Lookups use the original node because the tables are keyed by the nodes from the
				// matched expression; the rewritten call carries the already substituted
				// arguments.
				if (this.functionNameSubstitutionTable.TryGetValue(original, out string functionName)) {
					return new ParsedFunctionCall(
						null,
						functionName,
						rewritten.LeftParenLayout,
						rewritten.DistinctLayout,
						rewritten.Arguments,
						rewritten.RightParenLayout,
						rewritten.OverExpressions,
						rewritten.OverLayout,
						rewritten.Alias,
						rewritten.LayoutInformation,
						rewritten.Cache,
						rewritten.DisableOverOptimizations);
				}
				if (this.substitutionTable.TryGetValue(original, out ParsedSqlAst substitute)) {
					return substitute;
				}
				return rewritten;
			}

			protected override ParsedSqlAst Replace(ParsedInComparison old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedNullComparison old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedSearchComparisonOperator old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedColumnObject old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedSimpleCase old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedSearchedCase old) {
				return Substitute(old);
			}

			protected override ParsedSqlAst Replace(ParsedUnaryOperator old) {
				return Substitute(old);
			}

			private ParsedSqlAst Substitute(ParsedSqlAst old) {
				// A node with no table entry is returned unchanged.
				if (this.substitutionTable.TryGetValue(old, out ParsedSqlAst substitute)) {
					return substitute;
				}
				return old;
			}
		}
	}
}
