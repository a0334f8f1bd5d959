/*
 * Implicitly converts an instance into a reference to the TypeScript type named Guid, and null
 * into null.
 */
using System;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator {
	internal sealed class TypeScriptGuidType {
		public const string Name = "Guid";

		public static implicit operator TypeScriptType(TypeScriptGuidType type) {
			return type != null
				? new TypeScriptTypeReference(null, Name)
				: (TypeScriptType)null;
		}
	}
}
