/*
 * Emits a .NET enum as an exported TypeScript enum, pairing each member name with its numeric
 * value and appending it last to the content section.
 */
using System;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class EnumEmitter : ITypeScriptEmitter
    {
        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type)
        {            
            return type.IsEnum ? generator.CreateTypeReference(this, type, type.Name) : null;
        }

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
            // Names and values are paired by position. Every value goes through Convert.ToInt32,
            // so a long- or ulong-based enum value outside int range throws OverflowException.
            var members = Enum.GetNames(type).Zip(
                Enum.GetValues(type).Cast<object>().Select(o => Convert.ToInt32(o, CultureInfo.InvariantCulture)),
                (n, v) => new TypeScriptEnumValue(n, v, null)
                );
            
            generator.AddStatement(new TypeScriptEnum(reference.Identifier, members, true, null),
                TypeScriptGenerator.Section.Content, TypeScriptGenerator.Placement.Last);
        }
    }
}
