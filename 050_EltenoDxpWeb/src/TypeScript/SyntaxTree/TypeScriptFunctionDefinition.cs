using System.Collections.Generic;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a function definition in TypeScript.
	/// </summary>
	internal sealed class TypeScriptFunctionDefinition : TypeScriptMemberDefinition
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptFunctionDefinition"/> class.</summary>
		/// <param name="signature">The signature of the function.</param>
		/// <param name="statements">The statements in the body of the function.</param>
		public TypeScriptFunctionDefinition(TypeScriptFunctionDeclaration signature, IReadOnlyList<TypeScriptStatement> statements)
		{
			// The statement list is stored as given, not copied, so the caller's list is shared
			// with this node.
			Signature = signature;
			Statements = statements;
		}

		/// <summary>The signature of the function.</summary>
		public TypeScriptFunctionDeclaration Signature { get; }

		/// <summary>The statements in the body of the function.</summary>
		public IReadOnlyList<TypeScriptStatement> Statements { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
