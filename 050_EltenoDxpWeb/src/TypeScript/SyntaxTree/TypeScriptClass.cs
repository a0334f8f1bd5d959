using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a class definition in TypeScript including any methods as well as the internal high level logic.</summary>
	[DebuggerDisplay("class {Identifier}")]
	internal sealed class TypeScriptClass : TypeScriptTypeDefinition
	{
		/// <summary>
		/// Every sequence argument is copied with ToList, so each must be non-null (pass an empty
		/// sequence for none) and later changes to the caller's collections do not show up in the
		/// class. baseClass alone may be null.
		/// </summary>
		public TypeScriptClass(TypeScriptIdentifier name, 
			IEnumerable<TypeScriptTypeParameter> typeParameters, 
			TypeScriptTypeReference baseClass, 
			IEnumerable<TypeScriptTypeReference> interfaces, 
			IEnumerable<TypeScriptMemberDeclaration> members, 
			IEnumerable<TypeScriptStatement> statements, 
			bool export,
			string documentation = null,
			bool @abstract = false)
			: base(name)
		{
			TypeParameters = typeParameters.ToList();
			BaseClass = baseClass;
			Interfaces = interfaces.ToList();
			Members = members.ToList();
			Statements = statements.ToList();
			Export = export;
			Documentation = documentation;
			Abstract = @abstract;
		}

		/// <summary>Gets a list of the type parameters of the class.</summary>
		public IReadOnlyList<TypeScriptTypeParameter> TypeParameters { get; }

		/// <summary>The base class, if any.</summary>
		public TypeScriptTypeReference BaseClass { get; }

		/// <summary>Gets a list of implemented interfaces.</summary>
		public IReadOnlyList<TypeScriptTypeReference> Interfaces { get; }

		/// <summary>Gets a list of class members.</summary>
		public IReadOnlyList<TypeScriptMemberDeclaration> Members { get; }

		/// <summary>The statements in the class body, except the member functions.</summary>
		public IReadOnlyList<TypeScriptStatement> Statements { get; }

		/// <summary>True if the class and/or members should be exported, false otherwise.</summary>
		public bool Export { get; }

		/// <summary>Any JSDoc documentation for the class and its members.</summary>
		public string Documentation { get; }

		/// <summary>Whether the class is abstract.</summary>
		public bool Abstract { get; }

		/// <summary>True if this is a generic class; false otherwise.</summary>
		public bool IsGeneric => TypeParameters.Any();

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
