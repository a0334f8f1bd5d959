/*
 * Base for emitters that turn a .NET class into one TypeScript definition built from its members.
 * EmitTypeDefinition walks the properties, the public instance methods, or both, as chosen by the
 * two constructor flags. It asks the overridable Try hooks for a node per member and hands the
 * collected declarations and method implementations to the abstract EmitDefinition. Every Try hook
 * declines by default, so a subclass gets only the member kinds whose hooks it overrides.
 * GetTypeDeclaration simply forwards to the abstract GetTypeReference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator
{
    internal abstract class CustomTypeEmitter : ITypeScriptEmitter
    {
        /// <summary>
        /// Fixed at construction: when a flag is false, that member kind is skipped entirely in
        /// EmitTypeDefinition rather than filtered.
        /// </summary>
        private readonly bool emitProperties;
        private readonly bool emitMethods;

        protected CustomTypeEmitter(bool emitProperties, bool emitMethods)
        {
            this.emitProperties = emitProperties;
            this.emitMethods = emitMethods;
        }

        public TypeScriptType? GetTypeDeclaration(TypeScriptGenerator generator, Type type) =>
            GetTypeReference(generator, type);

        public void EmitTypeDefinition(TypeScriptGenerator generator, Type type, TypeScriptTypeReference reference)
        {
            var memberDeclarations = new List<TypeScriptMemberDeclaration>();
            var memberImplementations = new List<TypeScriptMemberDefinition>();

            if (emitProperties)
            {
                foreach (var property in EnumerateProperties(type))
                {
                    // Each property yields at most one member. A plain property declaration is
                    // tried first, and the accessor form is tried only when that hook declines.
                    if (TryGetPropertyDeclaration(generator, property, out var propertyDeclaration))
                    {
                        memberDeclarations.Add(propertyDeclaration!);
                    }
                    else
                    {
                        if (TryGetAccessorDeclaration(generator, property, out var accessorDeclaration))
                        {
                            memberDeclarations.Add(accessorDeclaration!);
                        }
                    }
                }
            }

            if (emitMethods)
            {
                foreach (var method in EnumerateMethods(type))
                {
                    if (TryGetMethodDeclaration(generator, method, out var methodDeclaration))
                    {
                        memberDeclarations.Add(methodDeclaration!);

                        // A definition is sought only after a declaration exists, and that
                        // declaration is passed in. A method whose definition hook declines still
                        // appears among the declarations.
                        if (TryGetMethodDefinition(generator, method, methodDeclaration!, out var methodDefinition))
                        {
                            memberImplementations.Add(methodDefinition!);
                        }
                    }
                }
            }

            // Runs even when both lists are empty, so a type with no eligible members still gets a
            // definition.
            EmitDefinition(generator, type, reference, memberDeclarations, memberImplementations);
        }

        protected virtual IEnumerable<PropertyInfo> EnumerateProperties(Type type)
        {
            // A property needs a getter. A public getter qualifies outright, while an internal
            // getter qualifies only with Newtonsoft's JsonProperty. Write-only properties and
            // private or protected getters are dropped.
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).AsEnumerable()
                .Where(p => p.GetMethod != null && (p.GetMethod.IsPublic || IsInternalWithJsonPropertyAttribute(p)));
        }

        private static bool IsInternalWithJsonPropertyAttribute(PropertyInfo propertyInfo)
        {
            // IsAssembly is true only for plain internal access, so a protected internal getter
            // fails here. The attribute type is compared exactly, so attributes derived from
            // JsonPropertyAttribute do not match.
            return propertyInfo.GetMethod!.IsAssembly
                   && propertyInfo.CustomAttributes.Any(att => att.AttributeType == typeof(Newtonsoft.Json.JsonPropertyAttribute));
        }

        protected virtual IEnumerable<MethodInfo> EnumerateMethods(Type type)
        {
            // GetMethods also returns inherited public instance methods and property get_/set_
            // accessors; subclasses can narrow the set by overriding.
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Public);
        }

        protected virtual bool TryGetPropertyDeclaration(
            TypeScriptGenerator generator,
            PropertyInfo property,
            out TypeScriptPropertyDeclaration? declaration)
        {
            declaration = null;
            return false;
        }

        protected virtual bool TryGetAccessorDeclaration(
            TypeScriptGenerator generator,
            PropertyInfo property,
            out TypeScriptAccessorDeclaration? declaration)
        {
            declaration = null;
            return false;
        }

        protected virtual bool TryGetMethodDeclaration(
            TypeScriptGenerator generator,
            MethodInfo method,
            out TypeScriptFunctionDeclaration? declaration)
        {
            declaration = null;
            return false;
        }

        protected virtual bool TryGetMethodDefinition(
            TypeScriptGenerator generator,
            MethodInfo method,
            TypeScriptFunctionDeclaration declaration,
            out TypeScriptFunctionDefinition? definition)
        {
            definition = null;
            return false;
        }

        /// <summary>
        /// Supplies the reference returned by GetTypeDeclaration for every type this emitter is
        /// asked about.
        /// </summary>
        protected abstract TypeScriptTypeReference GetTypeReference(TypeScriptGenerator generator, Type type);

        protected abstract void EmitDefinition(
            TypeScriptGenerator generator,
            Type type,
            TypeScriptTypeReference reference,
            IEnumerable<TypeScriptMemberDeclaration> memberDeclarations,
            IEnumerable<TypeScriptMemberDefinition> memberImplementations);
    }
}
