using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a declaration of a TypeScript function.
	/// </summary>
	[DebuggerDisplay("{Name}(...): {ReturnType}")]
	internal sealed class TypeScriptFunctionDeclaration : TypeScriptMemberDeclaration
	{
		/// <summary>
		/// Creates an instance of the <see cref="TypeScriptFunctionDeclaration"/> class.
		/// </summary>
		/// <param name="name">The name of the function.</param>
		/// <param name="parameters">The parameters to the function.</param>
		/// <param name="returnType">The Type of the value returned from the function.</param>
		/// <param name="typeParameters">Optional type parameters (for generic functions).</param>
		/// <param name="static">Whether the function is a static member of a class (declaration only).</param>
		/// <param name="documentation">Any documentation (JSDoc) available for the function.</param>
		public TypeScriptFunctionDeclaration(string name, IEnumerable<TypeScriptFunctionParameter> parameters, TypeScriptType returnType, 
			IEnumerable<TypeScriptTypeParameter> typeParameters = null, bool @static = false, string documentation = null)
		{
			// Parameters is always copied and must be non-null, while a null typeParameters stays
			// null instead of becoming empty, so readers must check it for null.
			Name = name;
			Parameters = parameters.ToList();
			ReturnType = returnType;
			Static = @static;
			Documentation = documentation;
			TypeParameters = typeParameters != null ? typeParameters.ToList() : null;
		}

		/// <summary>The name of the function, not including the owner type.</summary>
		public string Name { get; }

		/// <summary>The parameters of the function in left-to-right order.</summary>
		public IReadOnlyList<TypeScriptFunctionParameter> Parameters { get; }

		/// <summary>The return Type of the function, if any.</summary>
		public TypeScriptType ReturnType { get; }

		/// <summary>True if the function is a static member; False otherwise.</summary>
		public bool Static { get; }

		/// <summary>Any documentation (JSDoc) available for the function.</summary>
		public string Documentation { get; }

		/// <summary>Any type parameters of the function.</summary>
		public IReadOnlyList<TypeScriptTypeParameter> TypeParameters { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
