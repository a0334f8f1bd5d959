namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a reference to a function, typically in a call.
	/// </summary>
	internal sealed class TypeScriptFunctionReference : TypeScriptExpression
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptFunctionReference"/> class.</summary>
		/// <param name="declaringTypeName">The reference to the type that declared the function.</param>
		/// <param name="functionName">The name of the function.</param>
		public TypeScriptFunctionReference(TypeScriptTypeReference declaringTypeName, string functionName)
		{
			// declaringTypeName may be null for an unqualified function.
			DeclaringTypeName = declaringTypeName;
			FunctionName = functionName;
		}

		/// <summary>The reference to the type that declared the function.</summary>
		public TypeScriptTypeReference DeclaringTypeName { get; }

		/// <summary>The name of the function.</summary>
		public string FunctionName { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
