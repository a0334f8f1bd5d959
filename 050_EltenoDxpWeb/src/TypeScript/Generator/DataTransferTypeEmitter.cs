/*
 * Emits a .NET class as an exported TypeScript interface of its properties only, since the base
 * flags turn methods off. The camel-case marshaller names each property and reports whether it is
 * nullable, and the generator resolves its type. A class-level TypescriptConstantString attribute
 * can instead pin one named property to a string literal type. The finished interface is appended
 * last to the content section.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal sealed class DataTransferTypeEmitter : CustomTypeEmitter
    {
        public DataTransferTypeEmitter()
            : base(true, false)
        {
        }

        protected override TypeScriptTypeReference GetTypeReference(TypeScriptGenerator generator, Type type)
        {
            // Generic types get their name from EnglishifyGenerics rather than the raw CLR name
            // with its backtick arity; the result is only a suggestion passed to the generator.
            var name = TypeScriptReflectHelper.EnglishifyGenerics(type); 
            return generator.CreateTypeReference(this, type, name);
        }

        protected override bool TryGetPropertyDeclaration(TypeScriptGenerator generator, System.Reflection.PropertyInfo property, out TypeScriptPropertyDeclaration? declaration)
        {
            // When the marshaller declines, the property is left out; the base class then tries
            // the accessor hook, which this emitter does not override.
            if (!TypeScriptMarshaller.CamelCase.TryGetPropertyDeclaration(property, out var name, out bool isNullable))
            {
                declaration = null;
                return false;
            }

            // Read from the reflected type with inherited attributes included. It names a single
            // property, matched by exact, case-sensitive comparison.
            var typescriptConstantAttribute = property.ReflectedType!.GetTypeInfo().GetCustomAttribute<TypescriptConstantStringAttribute>(true);

            TypeScriptType type;
            if (typescriptConstantAttribute != null && typescriptConstantAttribute.PropertyName.Equals(property.Name))
            {
                // The constant branch never adds null, whatever the marshaller reported.
                type = new TypeScriptStringConstantType(typescriptConstantAttribute.Value);
            }
            else
            {
                type = generator.GetTypeDeclaration(property.PropertyType);
                if (isNullable)
                {
                    // A nullable property is joined with the null type through the | operator,
                    // giving for example a string | null shape.
                    type |= new TypeScriptNullType();
                }
            }

            declaration = new TypeScriptPropertyDeclaration(name, type, true, false, null);
            return true;
        }

        protected override void EmitDefinition(
            TypeScriptGenerator generator,
            Type type,
            TypeScriptTypeReference reference,
            System.Collections.Generic.IEnumerable<TypeScriptMemberDeclaration> memberDeclarations,
            System.Collections.Generic.IEnumerable<TypeScriptMemberDefinition> memberImplementations)
        {
            // The interface takes the identifier from the reference the generator created, so its
            // name matches every place the type is referred to.
            var typeDeclaration = TypeScriptNodeBuilder
                .Interface(reference.Identifier, true, null)
                .AddMembers(memberDeclarations);

            generator.AddStatement(typeDeclaration, TypeScriptGenerator.Section.Content, TypeScriptGenerator.Placement.Last);
        }
    }
}
