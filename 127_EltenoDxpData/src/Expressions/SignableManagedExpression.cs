/*
 * Holds an expression string, its preprocessor flag, a name mapper and a table reference as a
 * signable node, so that a signed copy can be checked against the current document.
 * TryCreateSubstitution must run first. It builds id-to-name maps from the current nodes and
 * derives exact signed-to-current name pairs. It then parses every expression and adds positional
 * name pairs where occurrence counts agree, producing a DataVerificationContext with table and
 * column substitutions and each node's parsed expressions. VerifyConsistencyCore relies on that
 * context: it compares pretty-printed text after renaming the signed side's names, or falls back
 * to ordinal comparison of the raw strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;

namespace Elteno.Dxp.Data.Expressions
{
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	internal sealed class SignableManagedExpression : SignableNode
	{
		/// <summary>
		/// May be null; verification treats two nulls as equal and reports a mismatch when only one
		/// side is null.
		/// </summary>
		private readonly string expression;
		private readonly SignableNameMapper nameMapper;
		private readonly SignableCrossReferenceProperty tableReference;
		/// <summary>
		/// When true, verification skips the parsed, renamed comparison and compares the raw
		/// expression text.
		/// </summary>
		private readonly bool usesPreprocessor;

		public SignableManagedExpression(string expression, bool usesPreprocessor, SignableNameMapper nameMapper, SignableCrossReferenceProperty tableReference)
		{
			this.expression = expression;
			this.nameMapper = nameMapper;
			this.tableReference = tableReference;
			this.usesPreprocessor = usesPreprocessor;
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		public SignableManagedExpression(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// These keys must match the ones written in GetObjectData exactly, including the
			// lower-case "usesPreprocessor".
			this.expression = info.GetValue<string>("Expression");
			this.nameMapper = info.GetValue<SignableNameMapper>("NameMapper");
			this.tableReference = info.GetValue<SignableCrossReferenceProperty>("TableReference");
			this.usesPreprocessor = info.GetValue<bool>("usesPreprocessor");
		}

		/// <summary>
		/// Serialization function.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base state is written first so SignableNode data travels together with the
			// fields below.
			base.GetObjectData(info, context);
			info.AddValue("Expression", this.expression);
			info.AddValue("NameMapper", this.nameMapper);
			info.AddValue("TableReference", this.tableReference);
			info.AddValue("usesPreprocessor", this.usesPreprocessor);
		}

		/// <summary>
		/// Prints the whole list into one string, keeping comments, so two expressions can be
		/// compared as text.
		/// </summary>
		private static string PrettyPrint(ColumnExpressionList parsedExpressions)
		{
			var builder = new StringBuilder();
			parsedExpressions.PrettyPrint(builder, PrettyPrintContext.DefaultWithComments);
			return builder.ToString();
		}

		/// <summary>
		/// Names are rewritten through MapNamesVisitor while printing, so the signed expression
		/// comes out with current names and can be compared directly with this node's PrettyPrint
		/// output.
		/// </summary>
		private static string SubstitiuteAndPrettyPrint(ConsistencyVerificationContext context, ColumnExpressionList otherParsedExpressions)
		{
			var columnReferenceMatchingVisitor = new MapNamesVisitor(context.TableSubstitution, context.ColumnSubstitution);
			var otherBuilder = new StringBuilder();
			otherParsedExpressions.PrettyPrint(otherBuilder, PrettyPrintContext.DefaultWithComments, columnReferenceMatchingVisitor);
			return otherBuilder.ToString();
		}

		/// <summary>
		/// Test the consistency of a node against its counterpart in the opened document.
		/// </summary>
		/// <param name="context">The verification context to use.</param>
		/// <param name="signedSignable">The signed signable to verify consistency with.</param>
		/// <param name="fileFormatVersion">The version of the file format that the node was read from.</param>
		protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
		{
			// A counterpart of another type is reported as a type error, and no further checks are
			// made.
			var other = signedSignable as SignableManagedExpression;
			if (other == null)
			{
				context.AddTypeError(this, signedSignable);
				return;
			}

			// A differing preprocessor flag stops verification here, so neither the expression nor
			// the table reference is compared.
			if (other.usesPreprocessor != this.usesPreprocessor)
			{
				context.AddError(InconsistentReason.EqualsDiffer, "Preprocessor usage not equal.");
				return;
			}

			if (other.expression != null && this.expression != null)
			{
				using (context.NewFrame("expression", this.expression.GetType()))
				{
					// The cast assumes the context was created by TryCreateSubstitution, and both
					// nodes must have been registered there by GetNameOccurrences.
					var dataContext = (DataVerificationContext)context;
					var thisParsedExpressions = dataContext.ManagedToExpressions[this];
					var otherParsedExpressions = dataContext.ManagedToExpressions[other];
					// Only the first parsed item's validity is checked, the same test
					// GetNameOccurrences uses before collecting names. Both flags are equal by
					// this point, so testing one of them is enough.
					if (thisParsedExpressions[0].IsValid && otherParsedExpressions[0].IsValid && !other.usesPreprocessor)
					{
						var thisString = PrettyPrint(thisParsedExpressions);
						var otherString = SubstitiuteAndPrettyPrint(context, otherParsedExpressions);

						// The comparison is ordinal, and a mismatch is recorded as RenameDiffer
						// together with both printed texts.
						if (!thisString.EqualsOrdinal(otherString))
						{
							context.AddError(InconsistentReason.RenameDiffer, thisString + " != " + otherString);
						}
					}
					else
					{
						// Invalid parses and preprocessor expressions cannot be renamed reliably,
						// so the raw strings must match exactly.
						if (!this.expression.Equals(other.expression, StringComparison.Ordinal))
						{
							context.AddError(InconsistentReason.EqualsDiffer, this.expression + " != " + other.expression);
						}
					}
				}
			}
			else if (this.expression != other.expression)
			{
				context.AddError(InconsistentReason.EqualsDiffer, (this.expression ?? "null") + " != " + (other.expression ?? "null"));
			}

			// The table reference is checked whenever the early returns did not fire, whatever the
			// expression comparison found.
			using (context.NewFrame("tableReference", this.tableReference.GetType()))
			{
				this.tableReference.VerifyConsistency(context, other.tableReference, fileFormatVersion);
			}
		}

		/// <summary>
		/// Parses each non-null expression with an empty preprocessor context. One shared visitor
		/// collects the names, so the result holds the occurrences of all expressions concatenated
		/// in list order. Nodes with a null expression get no dictionary entry. Invalid parses are
		/// stored but add no names. The same node instance listed twice makes Dictionary.Add throw.
		/// </summary>
		private static NameMapperLists<string> GetNameOccurrences(List<SignableManagedExpression> managedExpressions, out Dictionary<SignableManagedExpression, ColumnExpressionList> managedToExpressions)
		{
			var columnReferencesVisitor = new GetNamesVisitor();
			managedToExpressions = new Dictionary<SignableManagedExpression, ColumnExpressionList>(ReferenceEqualityComparer<SignableManagedExpression>.Default);
			foreach (var managedExpression in managedExpressions)
			{
				if (managedExpression.expression != null)
				{
					var parsedExpressions = ExpressionParser.ParseColumnExpressions(managedExpression.expression, PreprocessorContext.Empty);
					managedToExpressions.Add(managedExpression, parsedExpressions);
					if (parsedExpressions[0].IsValid)
					{
						foreach (var parsedExpression in parsedExpressions)
						{
							parsedExpression.SyntaxTree.Accept(columnReferencesVisitor);
						}
					}
				}
			}
			return columnReferencesVisitor.Names;
		}

		/// <summary>
		/// Pairs names by position. For example, signed columns [A, B, A], current [X, Y, X], and
		/// an exact map holding B→Y: A→X is added, B is skipped, and the second A agrees with X, so
		/// the result is true. If the current list were [X, Y, Z], the last A would conflict and
		/// the result would be false. Unequal counts fail at once. Entries added before a failure
		/// stay in matchBasedSubstitution.
		/// </summary>
		private static bool TryAddEntriesForMatchedNames(Dictionary<string, string> signedNameToCurrentName, List<string> currentNameOccurrences, List<string> signedNameOccurrences, Dictionary<string, string> matchBasedSubstitution)
		{
			if (signedNameOccurrences.Count != currentNameOccurrences.Count)
			{
				return false;
			}

			for (int i = 0; i < signedNameOccurrences.Count; i++)
			{
				var signedName = signedNameOccurrences[i];
				if (!signedNameToCurrentName.ContainsKey(signedName)) // Matches used here are only to avoid ambiguity. We got the exact matches from the SignableNameMapper instead.
				{
					var currentName = currentNameOccurrences[i];
					string existingName;
					if (matchBasedSubstitution.TryGetValue(signedName, out existingName)) // One name has previously been matched with another name
					{
						if (!existingName.Equals(currentName)) // The previous name is different from the current name, so we need to fail the verification.
						{
							return false;
						}
					}
					else
					{
						matchBasedSubstitution.Add(signedName, currentName);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Columns are matched before tables; when the columns fail, the tables are not processed
		/// at all.
		/// </summary>
		private static bool TryAddEntriesForMatchedNames(NameMapperDictionaries<string, string> signedNameToCurrentName, NameMapperLists<string> currentNameOccurrences, NameMapperLists<string> signedNameOccurrences, NameMapperDictionaries<string, string> matchBasedSubstitution)
		{
			if (!TryAddEntriesForMatchedNames(signedNameToCurrentName.Columns, currentNameOccurrences.Columns, signedNameOccurrences.Columns, matchBasedSubstitution.Columns))
			{
				return false;
			}
			if (!TryAddEntriesForMatchedNames(signedNameToCurrentName.Tables, currentNameOccurrences.Tables, signedNameOccurrences.Tables, matchBasedSubstitution.Tables))
			{
				return false;
			}
			return true;
		}

		public static ConsistencyVerificationResult TryCreateSubstitution(List<SignableManagedExpression> currentManagedExpressions, List<SignableManagedExpression> signedManagedExpressions, out ConsistencyVerificationContext context)
		{
			var signedIdToCurrentName = new NameMapperDictionaries<Guid, string>();

			foreach (var currentManaged in currentManagedExpressions)
			{
				// Any current mapper that cannot add its id-to-name entries ends the attempt with
				// an inconsistent result and a null context.
				if (!currentManaged.nameMapper.TryAddIdToNameEntriesForReferences(signedIdToCurrentName))
				{
					context = null;
					return ConsistencyVerificationResult.CreateInconsistentTODO();
				}
			}

			// Signed names are mapped to current names only through references that share a
			// document node id, and these are the exact matches.
			var exactlyMatchedNames = new NameMapperDictionaries<string, string>();
			foreach (var signedManagedExpression in signedManagedExpressions)
			{
				if (!signedManagedExpression.nameMapper.TryAddSignedNameToCurrentNameEntriesForReferencesWithSameDocumentNodeId(signedIdToCurrentName, exactlyMatchedNames))
				{
					context = null;
					return ConsistencyVerificationResult.CreateInconsistentTODO();
				}
			}

			Dictionary<SignableManagedExpression, ColumnExpressionList> signedManagedToExpressions;
			NameMapperLists<string> signedNameOccurrences = GetNameOccurrences(signedManagedExpressions, out signedManagedToExpressions);

			Dictionary<SignableManagedExpression, ColumnExpressionList> currentManagedToExpressions;
			NameMapperLists<string> currentNameOccurrences = GetNameOccurrences(currentManagedExpressions, out currentManagedToExpressions);

			// Positional matches are added on top of the exact matches. The exact map itself stays
			// unchanged and serves as the fallback below.
			var matchedNames = new NameMapperDictionaries<string, string>(exactlyMatchedNames);
			// The parsed expressions of both sides go into one reference-keyed map, so
			// VerifyConsistencyCore can look up either node without parsing again.
			var managedToExpressions = new ImmutableDictionaryBuilder<SignableManagedExpression, ColumnExpressionList>(ReferenceEqualityComparer<SignableManagedExpression>.Default);
			managedToExpressions.AddRange(signedManagedToExpressions);
			managedToExpressions.AddRange(currentManagedToExpressions);
			// When positional matching fails, the result is still consistent, but only the exact
			// matches are used. Unmatched names are then left unrenamed, so any real difference
			// shows up per expression during verification.
			if (!TryAddEntriesForMatchedNames(exactlyMatchedNames, currentNameOccurrences, signedNameOccurrences, matchedNames))
			{
				context = new DataVerificationContext(exactlyMatchedNames.Tables, exactlyMatchedNames.Columns, managedToExpressions.Build());
				return ConsistencyVerificationResult.CreateConsistent();
			}
			context = new DataVerificationContext(matchedNames.Tables, matchedNames.Columns, managedToExpressions.Build());
			return ConsistencyVerificationResult.CreateConsistent();
		}

		/// <summary>
		/// Carries the parsed expressions next to the substitutions, and VerifyConsistencyCore
		/// reads them by casting its context to this type.
		/// </summary>
		private sealed class DataVerificationContext : ConsistencyVerificationContext
		{
			private readonly ImmutableDictionary<SignableManagedExpression, ColumnExpressionList> managedToExpressions;

			public DataVerificationContext(Dictionary<string, string> tableSubstitution, Dictionary<string, string> columnSubstitution, ImmutableDictionary<SignableManagedExpression, ColumnExpressionList> managedToExpressions)
				: base(tableSubstitution, columnSubstitution)
			{
				this.managedToExpressions = managedToExpressions;
			}

			public ImmutableDictionary<SignableManagedExpression, ColumnExpressionList> ManagedToExpressions
			{
				get { return managedToExpressions; }
			}
		}

		/// <summary>
		/// Each column or hierarchy reference appends its table to Tables and its name to Columns,
		/// so entry i of the two lists always comes from the same reference.
		/// </summary>
		private sealed class GetNamesVisitor : ParsedSqlAstVisitor
		{
			private readonly NameMapperLists<string> names;

			public GetNamesVisitor()
			{
				this.names = new NameMapperLists<string>();
			}

			public NameMapperLists<string> Names
			{
				get { return this.names; }
			}

			public override void Visit(ParsedColumnObject columnObject)
			{
				this.names.Tables.Add(columnObject.QualifiedColumnName.TableName);
				this.names.Columns.Add(columnObject.QualifiedColumnName.Name);
			}

			public override void Visit(ParsedHierarchyObject old)
			{
				this.names.Tables.Add(old.Name.TableName);
				this.names.Columns.Add(old.Name.Name);
			}
		}

		private sealed class MapNamesVisitor : ParsedCreator
		{
			private readonly Dictionary<string, string> tableSubstitution;
			private readonly Dictionary<string, string> columnSubstitution;

			public MapNamesVisitor(Dictionary<string, string> tableSubstitution, Dictionary<string, string> columnSubstitution)
			{
				this.tableSubstitution = tableSubstitution;
				this.columnSubstitution = columnSubstitution;
			}

			/// <summary>
			/// The new creator shares the same substitution dictionaries, so nested rewrites map
			/// names in the same way.
			/// </summary>
			public override ParsedCreator GetNewCreator()
			{
				return new MapNamesVisitor(tableSubstitution, columnSubstitution);
			}

			protected override ParsedSqlAst Replace(ParsedColumnObject old)
			{
				string newColumnName;
				// A missing key leaves the name null, and the ?? below then keeps the original
				// name.
				columnSubstitution.TryGetValue(old.QualifiedColumnName.Name, out newColumnName);
				string newTableName = null;
				// The table is looked up only when the name is qualified. For example, with
				// Sales→Revenue in the column map and table T absent from the table map, T.Sales
				// becomes T.Revenue.
				if (old.QualifiedColumnName.HasTableName)
				{
					tableSubstitution.TryGetValue(old.QualifiedColumnName.TableName, out newTableName);
				}
				var newName = new QualifiedName(newColumnName ?? old.QualifiedColumnName.Name, newTableName ?? old.QualifiedColumnName.TableName);
				return old.Rename(newName);
			}

			protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
			{
				string newColumnName;
				columnSubstitution.TryGetValue(old.Name.Name, out newColumnName);
				string newTableName = null;
				if (old.Name.HasTableName)
				{
					tableSubstitution.TryGetValue(old.Name.TableName, out newTableName);
				}
				var newName = new QualifiedName(newColumnName ?? old.Name.Name, newTableName ?? old.Name.TableName);
				// The hierarchy node is rebuilt with the new name and keeps its namespace, alias
				// and layout information.
				return new ParsedHierarchyObject(old.Namespace, newName, old.Alias, old.LayoutInformation);
			}
		}
	}
}
