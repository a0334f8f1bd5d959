/*
 * Base for parsed expressions that answers questions about its own syntax tree. Each query builds
 * a fresh finder visitor, passes it to the abstract Accept method, and reads the finder's result.
 * Nothing is cached, so every property read walks the tree again. The input text is produced
 * lazily by a generator delegate and cached on first read. Serialization writes that text and the
 * preprocessor-variable record. A deserialized instance has no generator and keeps only the stored
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
namespace Elteno.Dxp.Data.Expressions
{
	[Serializable]
	[NotPersisted]
	[DebuggerDisplay("Expression({GetType().Name}): {InputString}")]
	internal abstract class AbstractExpression2 : ISerializable
	{
		/// <summary>
		/// Marked non-serialized, so it stays null on a deserialized instance, which then relies on
		/// the text restored into inputString.
		/// </summary>
		[NonSerialized]
		private readonly Func<string> inputStringGenerator;
		[NonSerialized]
		private string inputString;
		private readonly UsedPreprocessorVariables usedPreprocessorVariables;
		public IImmutableSet<QualifiedName> ColumnNamesQualified
		{
			get
			{
				AllColumnsFinder allColumnsFinder = new AllColumnsFinder();
				this.Accept(allColumnsFinder);
				return allColumnsFinder.QualifiedColumnNames;
			}
		}
		public IImmutableSet<string> MethodNames
		{
			get
			{
				MethodNamesFinder methodNamesFinder = new MethodNamesFinder();
				this.Accept(methodNamesFinder);
				return methodNamesFinder.MethodNames;
			}
		}
		public IImmutableSet<QualifiedName> DataTableHierarchyNames
		{
			get
			{
				HierarchiesFinder hierarchiesFinder = new HierarchiesFinder(HierarchiesFinder.FindFlag.DatatableHierarchies);
				this.Accept(hierarchiesFinder);
				return hierarchiesFinder.QualifiedNames;
			}
		}
		internal string InputString
		{
			get
			{
				// The generator runs on the first read and its result is cached; it runs again
				// only if it returned null.
				if (this.inputString == null)
				{
					this.inputString = this.inputStringGenerator();
				}
				return this.inputString;
			}
		}
		internal bool IsPreprocessorEntitiesUsed
		{
			get
			{
				return this.IsPreprocessorVariablesUsed || this.IsPreprocessorFunctionsUsed;
			}
		}
		internal bool IsPreprocessorVariablesUsed
		{
			get
			{
				return this.usedPreprocessorVariables.HasVariables();
			}
		}
		internal bool IsPreprocessorFunctionsUsed
		{
			get
			{
				return this.usedPreprocessorVariables.HasFunctions();
			}
		}
		internal UsedPreprocessorVariables UsedPreprocessorVariables
		{
			get
			{
				return this.usedPreprocessorVariables;
			}
		}
		internal bool HasOverMethod
		{
			get
			{
				ContainsOverExpressionFinder containsOverExpressionFinder = new ContainsOverExpressionFinder();
				this.Accept(containsOverExpressionFinder);
				return containsOverExpressionFinder.OverExpressionsFound;
			}
		}
		public Func<string> InputStringGenerator
		{
			get
			{
				return this.inputStringGenerator;
			}
		}
		internal AbstractExpression2(Func<string> inputStringGenerator, UsedPreprocessorVariables usedVariables)
		{
			this.inputStringGenerator = inputStringGenerator;
			// A null argument falls back to UsedPreprocessorVariables.None, so the IsPreprocessor*
			// properties can call into the field without null checks.
			this.usedPreprocessorVariables = usedVariables ?? UsedPreprocessorVariables.None;
		}
		/// <summary>
		/// Restores the text straight into the cache field and leaves the generator null.
		/// </summary>
		internal AbstractExpression2(SerializationInfo info, StreamingContext context)
		{
			this.inputString = info.GetString("inputString");
			this.usedPreprocessorVariables = (UsedPreprocessorVariables)info.GetValue("usedPreprocessorVariables", typeof(UsedPreprocessorVariables));
		}
		internal Set<QualifiedName> GetQualifiedColumnNames(bool visitScalarSubQueries)
		{
			AllColumnsFinder allColumnsFinder = new AllColumnsFinder(visitScalarSubQueries);
			this.Accept(allColumnsFinder);
			return allColumnsFinder.QualifiedColumnNames;
		}
		internal IEnumerable<string> GetColumnNamesForTable(string tableName)
		{
			// Passing true also collects columns inside scalar subqueries. Names are then kept
			// when their table part equals tableName under string ==, so a column with a null
			// table name matches only a null tableName.
			return from qn in this.GetQualifiedColumnNames(true)
				where qn.TableName == tableName
				select qn.Name;
		}
		protected abstract void Accept(IParsedSqlAstVisitor parsedSqlAstVisitor);
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// When a generator exists, the text is forced through InputString so it is written
			// even if it was never read; otherwise the cached value is written as is.
			info.AddValue("inputString", this.inputStringGenerator != null ? this.InputString : this.inputString);
			info.AddValue("usedPreprocessorVariables", this.usedPreprocessorVariables);
		}
	}
}
