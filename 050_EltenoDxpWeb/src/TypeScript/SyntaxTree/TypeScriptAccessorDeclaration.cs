using System;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a declaration of a property getter and/or setter.</summary>
	internal sealed class TypeScriptAccessorDeclaration : TypeScriptMemberDeclaration
	{
		/// <summary>Creates a new instance of the <see cref="TypeScriptAccessorDeclaration"/> class.</summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="type">The type of the property.</param>
		/// <param name="static">True if the declared property is static; False otherwise.</param>
		/// <param name="documentation">Optional documentation for the property.</param>
		public TypeScriptAccessorDeclaration(string name, TypeScriptType type, bool @static, string documentation = null)
			: this(name, true, true, type, type, @static, documentation)
		{
		}

		/// <summary>Creates a new instance of the <see cref="TypeScriptAccessorDeclaration"/> class.</summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="hasGetter">True if the property has a getter; false otherwise.</param>
		/// <param name="hasSetter">True if the property has a setter; false otherwise.</param>
		/// <param name="type">The type of the property.</param>
		/// <param name="isStatic">True if the declared property is static; False otherwise.</param>
		/// <param name="documentation">Optional documentation for the property.</param>
		public TypeScriptAccessorDeclaration(string name, bool hasGetter, bool hasSetter, TypeScriptType type, bool isStatic, string documentation = null)
			: this(name, hasGetter, hasSetter, type, type, isStatic, documentation)
		{
		}

		/// <summary>Creates a new instance of the <see cref="TypeScriptAccessorDeclaration"/> class.</summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="getType">The type of the getter.</param>
		/// <param name="setType">The type of the setter.</param>
		/// <param name="static">True if the declared property is static; False otherwise.</param>
		/// <param name="documentation">Optional documentation for the property.</param>
		public TypeScriptAccessorDeclaration(string name, TypeScriptType getType, TypeScriptType setType, bool @static, string documentation = null)
			: this(name, true, true, getType, setType, @static, documentation)
		{
		}

		/// <summary>Creates a new instance of the <see cref="TypeScriptAccessorDeclaration"/> class.</summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="hasGetter">True if the property has a getter; false otherwise.</param>
		/// <param name="hasSetter">True if the property has a setter; false otherwise.</param>
		/// <param name="getType">The type of the getter.</param>
		/// <param name="setType">The type of the setter.</param>
		/// <param name="static">True if the declared property is static; False otherwise.</param>
		/// <param name="documentation">Optional documentation for the property.</param>
		internal TypeScriptAccessorDeclaration(string name, bool hasGetter, bool hasSetter, TypeScriptType getType, TypeScriptType setType, bool @static, string documentation = null)
		{
			// HasGetter and HasSetter are stored apart from the types, so a type may be set for an
			// accessor that does not exist; visitors still read both types.
			Name = name;
			HasGetter = hasGetter;
			HasSetter = hasSetter;
			GetterType = getType;
			SetterType = setType;
			Static = @static;
			Documentation = documentation;
		}

		/// <summary>The name of the property.</summary>
		public string Name { get; }

		/// <summary>True if the property has a getter; false otherwise.</summary>
		public bool HasGetter { get; }

		/// <summary>True if the property has a setter; false otherwise.</summary>
		public bool HasSetter { get; }

		/// <summary>The Type of the property when getting.</summary>
		public TypeScriptType GetterType { get; }

		/// <summary>The Type of the property when setting.</summary>
		public TypeScriptType SetterType { get; }

		/// <summary>True if the function is a static member; False otherwise.</summary>
		public bool Static { get; }

		/// <summary>Any documentation (JSDoc) available for the property.</summary>
		public string Documentation { get; }

		/// <summary>
		/// Dispatches to the accessor overload of the visitor.
		/// </summary>
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
