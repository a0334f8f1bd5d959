using System;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a named parameter in a TypeScript function.</summary>
	internal sealed class TypeScriptFunctionParameter : TypeScriptNode
	{
		/// <summary>The name of the parameter.</summary>
		public string Name { get; }

		/// <summary>The type of the parameter.</summary>
		public TypeScriptType Type { get; }

		/// <summary>True if the parameter is optional; false otherwise.</summary>
		public bool Optional { get; }

		/// <summary>True if the parameter is a rest parameter; false otherwise.</summary>
		public bool IsRest { get; }

		/// <summary>The parameter documentation.</summary>
		public string Documentation { get; }

		/// <summary>Creates an instance of the <see cref="TypeScriptFunctionParameter"/> class.</summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="type">The type of the parameter.</param>
		/// <param name="optional">True if the parameter is optional; false otherwise.</param>
		/// <param name="isRest">True if the parameter is a rest parameter; false otherwise.</param>
		/// <param name="documentation">The documentation for the parameter.</param>
		internal TypeScriptFunctionParameter(string name, TypeScriptType type, bool optional = false, bool isRest = false, string documentation = null)
		{
			// Optional and IsRest are stored separately and are not checked against each other
			// here.
			Name = name;
			Type = type;
			Optional = optional;
			IsRest = isRest;
			Documentation = documentation;
		}

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
