using System;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents the type of a TypeScript function, i.e. the parameters and return value.
	/// </summary>
	internal sealed class TypeScriptFunctionType : TypeScriptType
	{
		/// <summary>
		/// Creates an instance of the <see cref="TypeScriptFunctionType"/> class.
		/// </summary>
		/// <param name="parameters">The parameters to the function.</param>
		/// <param name="returnType">The Type of the value returned from the function. Use <c>new TypeScriptVoidType()</c> for functions with no return type.</param>
		public TypeScriptFunctionType(TypeScriptFunctionParameter[] parameters, TypeScriptType returnType)
		{
			// The array is stored without a copy, so changes the caller makes to it afterwards
			// show up in this type.
			Parameters = parameters;
			ReturnType = returnType;
		}

		/// <summary>The parameters of the function in left-to-right order.</summary>
		public TypeScriptFunctionParameter[] Parameters { get; }

		/// <summary>The return Type of the function, if any.</summary>
		public TypeScriptType ReturnType { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
