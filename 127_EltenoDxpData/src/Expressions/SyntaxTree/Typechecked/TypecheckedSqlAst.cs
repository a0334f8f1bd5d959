using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// Represents a fundamental building block for a type-checked SQL syntax tree for the Elteno data connectivity framework.
	/// </summary>
	[Serializable]
	[NotPersisted]
	internal abstract class TypecheckedSqlAst
	{
		/// <summary>
		/// The parsed node this typechecked node was built from. Derived classes cast it back to
		/// their specific parsed type in their Parsed properties.
		/// </summary>
		private readonly ParsedSqlAst parsed;

		/// <summary>
		/// When implemented in a derived class, implements the Visitor pattern for the TypecheckedSqlAst class.
		/// </summary>
		/// <typeparam name="T">The return-type of the Visitor method.</typeparam>
		/// <param name="typecheckedSqlAstVisitor">The <see cref="ITypecheckedSqlAstVisitor{T}">ITypecheckedSqlAstVisitor&lt;T&gt;</see> to use.</param>
		public abstract T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor);

		public abstract void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor);

		protected TypecheckedSqlAst(ParsedSqlAst parsed)
		{
			this.parsed = parsed;
		}

		public ParsedSqlAst Parsed
		{
			get { return parsed; }
		}

		/// <summary>
		/// Parsed-tree visitors are dispatched to the parsed node, not to this typechecked node.
		/// </summary>
		public void Accept(IParsedSqlAstVisitor parsedSqlAstVisitor)
		{
			Parsed.Accept(parsedSqlAstVisitor);
		}

		public T Accept<T>(IParsedSqlAstVisitor<T> parsedSqlAstVisitor)
		{
			return Parsed.Accept(parsedSqlAstVisitor);
		}
	}
}
