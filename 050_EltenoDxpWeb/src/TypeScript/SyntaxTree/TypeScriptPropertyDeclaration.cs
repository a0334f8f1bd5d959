using System;
using System.Diagnostics;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a declaration of a TypeScript property.
	/// </summary>
	[DebuggerDisplay("{Name}: {Type}")]
	internal sealed class TypeScriptPropertyDeclaration : TypeScriptMemberDeclaration
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptPropertyDeclaration"/> class.</summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="type">The Type of the property.</param>
		/// <param name="readonly">True if the property should be readonly, false otherwise.</param>
		/// <param name="static">True if the declared property is static, false otherwise.</param>
		/// <param name="documentation">Any documentation available for the property.</param>
		public TypeScriptPropertyDeclaration(string name, TypeScriptType type, bool @readonly, bool @static = false, string documentation = null)
		{
			// Readonly and Static are independent flags; the type must be non-null for the walker.
			Name = name;
			Type = type;
			Readonly = @readonly;
			Static = @static;
			Documentation = documentation;
		}

		/// <summary>The name of the property.</summary>
		public string Name { get; }

		/// <summary>The Type of the property.</summary>
		public TypeScriptType Type { get; }

		/// <summary>True if the property should be readonly, false otherwise.</summary>
		public bool Readonly { get; }

		/// <summary>True if the declared property is static, false otherwise.</summary>
		public bool Static { get; }

		/// <summary>Any documentation (JSDoc) available for the property.</summary>
		public string Documentation { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
