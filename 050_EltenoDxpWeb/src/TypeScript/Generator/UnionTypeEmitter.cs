/*
 * Emits TypeScript for types that carry TypeScriptUnionAttribute. GetTypeReference makes sure each
 * listed member type is declared, then returns a reference named from the type with its generics
 * spelled out. EmitDefinition looks up those member declarations again and appends an exported
 * type declaration built from them at the end of the content section. Properties are never emitted
 * as members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
	internal sealed class UnionTypeEmitter : CustomTypeEmitter
	{
		public UnionTypeEmitter() :
			base(false, false)
		{
		}

		protected override TypeScriptTypeReference GetTypeReference(TypeScriptGenerator generator, Type type)
		{
			if (type.GetTypeInfo().GetCustomAttribute<TypeScriptUnionAttribute>(false) is { } unionAttribute)
			{
				foreach (var unionType in unionAttribute.Types)
				{
					// The result is discarded; the call is made so that each member type is
					// declared before this type's reference is created.
					_ = generator.GetTypeDeclaration(unionType);
				}

				var typeName = TypeScriptReflectHelper.EnglishifyGenerics(type);
				return generator.CreateTypeReference(this, type, typeName);
			}

			// Types without the attribute get no reference from this emitter.
			return null;
		}

		protected override bool TryGetPropertyDeclaration(TypeScriptGenerator generator, PropertyInfo property, out TypeScriptPropertyDeclaration declaration)
		{
			declaration = null;
			return false;
		}

		protected override void EmitDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference, IEnumerable<TypeScriptMemberDeclaration> memberDeclarations, IEnumerable<TypeScriptMemberDefinition> memberImplementations)
		{
			var unionAttribute = type.GetTypeInfo().GetCustomAttribute<TypeScriptUnionAttribute>();
			var types = new List<TypeScriptTypeReference>();
			if (unionAttribute != null)
			{
				foreach (var unionType in unionAttribute.Types)
				{
					// The as-cast turns a declaration that is not a type reference into null, and
					// that null is still added to the list.
					types.Add(generator.GetTypeDeclaration(unionType) as TypeScriptTypeReference);
				}
			}

			generator.AddStatement(TypeScriptNodeBuilder.AddTypes(TypeScriptNodeBuilder.TypeDeclaration(reference.Identifier, export: true), types), TypeScriptGenerator.Section.Content, TypeScriptGenerator.Placement.Last);
		}
	}
}
