using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents an interface definition in TypeScript including any properties.</summary>
	[DebuggerDisplay("interface {Identifier}")]
	internal sealed class TypeScriptInterface : TypeScriptTypeDefinition
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptInterface"/> class.</summary>
		/// <param name="name">The name of the interface.</param>
		/// <param name="typeParameters">The type parameters of the interface.</param>
		/// <param name="interfaces">The interfaces that it inherits from.</param>
		/// <param name="members">The members of the interface.</param>
		/// <param name="export">True if the type should be exported, false otherwise.</param>
		/// <param name="documentation">Any documentation (JSDoc) available for the interface.</param>
		public TypeScriptInterface(TypeScriptIdentifier name, IEnumerable<TypeScriptTypeParameter> typeParameters, IEnumerable<TypeScriptTypeReference> interfaces, IEnumerable<TypeScriptMemberDeclaration> members, bool export, string documentation = null)
			: base(name)
		{
			// All three sequences are copied and must be non-null; pass empty ones for none.
			Members = members.ToList();
			TypeParameters = typeParameters.ToList();
			Interfaces = interfaces.ToList();
			Export = export;
			Documentation = documentation;
		}

		/// <summary>A list of members.</summary>
		public IReadOnlyList<TypeScriptMemberDeclaration> Members { get; }

		/// <summary>A list of type parameters.</summary>
		public IReadOnlyList<TypeScriptTypeParameter> TypeParameters { get; }

		/// <summary>A list of interfaces that this interface inherits.</summary>
		public IReadOnlyList<TypeScriptTypeReference> Interfaces { get; }

		/// <summary>True if the interface should be exported, false otherwise.</summary>
		public bool Export { get; }

		/// <summary>Any JSDoc documentation for the interface.</summary>
		public string Documentation { get; }

		/// <summary>True if this is a generic interface; false otherwise.</summary>
		public bool IsGeneric => TypeParameters.Any();

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
