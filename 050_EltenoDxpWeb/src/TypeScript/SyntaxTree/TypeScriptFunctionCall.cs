using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a function call in TypeScript.
	/// </summary>
	internal sealed class TypeScriptFunctionCall : TypeScriptExpression
	{
		/// <summary>Creates a new <see cref="TypeScriptFunctionCall"/> instance.</summary>
		/// <param name="functionName">The name of the function, including any namespace.</param>
		/// <param name="parameters">The parameters to the function.</param>
		public TypeScriptFunctionCall(string functionName, params TypeScriptExpression[] parameters)
			: this(new TypeScriptFunctionReference(null, functionName), parameters)
		{
		}

		/// <summary>Creates a new <see cref="TypeScriptFunctionCall"/> instance.</summary>
		/// <param name="reference">The reference to the function.</param>
		/// <param name="parameters">The parameters to the function.</param>
		public TypeScriptFunctionCall(TypeScriptFunctionReference reference, params TypeScriptExpression[] parameters)
		{
			// Parameters may be empty; params never gives a null array unless null is passed
			// explicitly, which would make ToList throw.
			Reference = reference;
			Parameters = parameters.ToList();
		}

		/// <summary>
		/// A reference to the called function.
		/// </summary>
		public TypeScriptFunctionReference Reference { get; }

		/// <summary>
		/// The parameters to the function.
		/// </summary>
		public IReadOnlyList<TypeScriptExpression> Parameters { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
