/*
 * Builds TypeScript syntax-tree nodes through extension and factory methods that never change
 * their argument and return a newly constructed node. Document helpers append statements at the
 * end. Class, Interface and TypeDeclaration start nodes with empty lists. The other class and
 * interface helpers copy every property and change one part, so calls chain, for example
 * Class(name).Extends(b).Implements(i). Callers must keep the returned value, because the node
 * passed in is not updated.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator {
	internal static class TypeScriptNodeBuilder {
		/// <summary>
		/// Appends the comment after the document's existing statements.
		/// </summary>
		public static TypeScriptDocument BlockComment(this TypeScriptDocument document, string comment) {
			return document.AddStatements(
				new TypeScriptBlockComment(comment)
			);
		}

		public static TypeScriptDocument LineComment(this TypeScriptDocument document, string comment) {
			return document.AddStatements(
				new TypeScriptLineComment(comment)
			);
		}

		/// <summary>
		/// Appends a new import statement; no merging with an existing import from the same source
		/// takes place.
		/// </summary>
		public static TypeScriptDocument AddImport(this TypeScriptDocument document, string type, string from) {
			return AddImports(document, new[] { type }, from);
		}

		public static TypeScriptDocument AddImports(this TypeScriptDocument document, IReadOnlyList<string> types, string from) {
			return document.AddStatements(
				new TypeScriptImport(types, from)
			);
		}

		/// <summary>
		/// New statements go after the existing ones, in the order given.
		/// </summary>
		public static TypeScriptDocument AddStatements(this TypeScriptDocument document, IEnumerable<TypeScriptStatement> statements) {
			return new TypeScriptDocument(document.Statements.Concat(statements));
		}

		public static TypeScriptDocument AddStatements(this TypeScriptDocument document, params TypeScriptStatement[] statements) {
			// The cast is needed because an array argument would bind to this params overload
			// again and recurse forever; it routes the call to the IEnumerable overload.
			return AddStatements(document, (IEnumerable<TypeScriptStatement>)statements);
		}

		/// <summary>
		/// Starts an exported-by-default class with no type parameters, base class, interfaces,
		/// members or statements.
		/// </summary>
		public static TypeScriptClass Class(TypeScriptIdentifier name, bool export = true, string documentation = null) {
			return new TypeScriptClass(
				name: name,
				typeParameters: Enumerable.Empty<TypeScriptTypeParameter>(),
				baseClass: null,
				interfaces: Enumerable.Empty<TypeScriptTypeReference>(),
				members: Enumerable.Empty<TypeScriptMemberDeclaration>(),
				statements: Enumerable.Empty<TypeScriptFunctionDefinition>(),
				export: export,
				documentation: documentation
			);
		}

		/// <summary>
		/// Starts an exported-by-default interface with empty type parameter, interface and member
		/// lists.
		/// </summary>
		public static TypeScriptInterface Interface(TypeScriptIdentifier name, bool export = true, string documentation = null) {
			return new TypeScriptInterface(
				name: name,
				typeParameters: Enumerable.Empty<TypeScriptTypeParameter>(),
				interfaces: Enumerable.Empty<TypeScriptTypeReference>(),
				members: Enumerable.Empty<TypeScriptMemberDeclaration>(),
				export: export,
				documentation: documentation
			);
		}

		/// <summary>
		/// Starts a declaration with no types; AddTypes supplies them.
		/// </summary>
		public static TypeScriptTypeDeclaration TypeDeclaration(TypeScriptIdentifier name, bool export = true) {
			return new TypeScriptTypeDeclaration(
				name: name,
				typeParameters: Enumerable.Empty<TypeScriptTypeParameter>(),
				types: Enumerable.Empty<TypeScriptTypeReference>(),
				export: export
			);
		}

		public static TypeScriptClass Constructor(this TypeScriptClass classDefinition, params TypeScriptFunctionParameter[] parameters) {
			// Forwards each parameter by name to the base call; for example, parameters a and b
			// produce a constructor taking a and b whose body calls super with a and b.
			var baseCallArguments = parameters
				.Select(p => new TypeScriptVariableReference(null, p.Name));

			return Constructor(
				classDefinition: classDefinition,
				baseCallArguments: baseCallArguments,
				parameters: parameters
			);
		}

		public static TypeScriptClass Constructor(this TypeScriptClass classDefinition, IEnumerable<TypeScriptExpression> baseCallArguments, params TypeScriptFunctionParameter[] parameters) {
			// The body holds only the super call, and the null return type leaves the signature
			// without one.
			var constructor = new TypeScriptFunctionDefinition(
				signature: new TypeScriptFunctionDeclaration(
					name: "constructor",
					parameters: parameters,
					returnType: null
				),
				statements: new[] {
					new TypeScriptFunctionCall("super", baseCallArguments.ToArray())
				}
			);

			return new TypeScriptClass(
				name: classDefinition.Identifier,
				typeParameters: classDefinition.TypeParameters,
				baseClass: classDefinition.BaseClass,
				interfaces: classDefinition.Interfaces,
				members: classDefinition.Members,
				statements: new TypeScriptStatement[] { constructor }.Concat(classDefinition.Statements),
				export: classDefinition.Export,
				documentation: classDefinition.Documentation
			);
		}

		/// <summary>
		/// A class has a single base class, so this replaces any earlier one, whereas Implements
		/// appends.
		/// </summary>
		public static TypeScriptClass Extends(this TypeScriptClass classDefinition, TypeScriptTypeReference baseClass) {
			return new TypeScriptClass(
				name: classDefinition.Identifier,
				typeParameters: classDefinition.TypeParameters,
				baseClass: baseClass,
				interfaces: classDefinition.Interfaces,
				members: classDefinition.Members,
				statements: classDefinition.Statements,
				export: classDefinition.Export,
				documentation: classDefinition.Documentation
			);
		}

		/// <summary>
		/// Appends to the interface's existing base interfaces without removing duplicates.
		/// </summary>
		public static TypeScriptInterface Extends(this TypeScriptInterface interfaceDefinition, TypeScriptTypeReference interfaceName) {
			return new TypeScriptInterface(
				name: interfaceDefinition.Identifier,
				typeParameters: interfaceDefinition.TypeParameters,
				interfaces: interfaceDefinition.Interfaces.Concat(new[] { interfaceName }),
				members: interfaceDefinition.Members,
				export: interfaceDefinition.Export,
				documentation: interfaceDefinition.Documentation
			);
		}

		/// <summary>
		/// Appends all given names, in order, after the existing base interfaces.
		/// </summary>
		public static TypeScriptInterface Extends(this TypeScriptInterface interfaceDefinition, IEnumerable<TypeScriptTypeReference> interfaceNames) {
			return new TypeScriptInterface(
				name: interfaceDefinition.Identifier,
				typeParameters: interfaceDefinition.TypeParameters,
				interfaces: interfaceDefinition.Interfaces.Concat(interfaceNames),
				members: interfaceDefinition.Members,
				export: interfaceDefinition.Export,
				documentation: interfaceDefinition.Documentation
			);
		}

		public static TypeScriptClass Implements(this TypeScriptClass classDefinition, TypeScriptTypeReference interfaceName) {
			return new TypeScriptClass(
				name: classDefinition.Identifier,
				typeParameters: classDefinition.TypeParameters,
				baseClass: classDefinition.BaseClass,
				interfaces: classDefinition.Interfaces.Concat(new[] { interfaceName }),
				members: classDefinition.Members,
				statements: classDefinition.Statements,
				export: classDefinition.Export,
				documentation: classDefinition.Documentation
			);
		}

		/// <summary>
		/// Appends all given interfaces after those already implemented.
		/// </summary>
		public static TypeScriptClass Implements(this TypeScriptClass classDefinition, IEnumerable<TypeScriptTypeReference> interfaceNames) {
			return new TypeScriptClass(
				name: classDefinition.Identifier,
				typeParameters: classDefinition.TypeParameters,
				baseClass: classDefinition.BaseClass,
				interfaces: classDefinition.Interfaces.Concat(interfaceNames),
				members: classDefinition.Members,
				statements: classDefinition.Statements,
				export: classDefinition.Export,
				documentation: classDefinition.Documentation
			);
		}

		/// <summary>
		/// New members follow the existing ones.
		/// </summary>
		public static TypeScriptInterface AddMembers(this TypeScriptInterface interfaceDefinition, IEnumerable<TypeScriptMemberDeclaration> members) {
			return new TypeScriptInterface(
				name: interfaceDefinition.Identifier,
				typeParameters: interfaceDefinition.TypeParameters,
				interfaces: interfaceDefinition.Interfaces,
				members: interfaceDefinition.Members.Concat(members),
				export: interfaceDefinition.Export,
				documentation: interfaceDefinition.Documentation
			);
		}

		/// <summary>
		/// New type parameters follow the existing ones, so their order sets their position in the
		/// declaration.
		/// </summary>
		public static TypeScriptInterface AddTypeParameters(this TypeScriptInterface interfaceDefinition, IEnumerable<TypeScriptTypeParameter> typeParameters) {
			return new TypeScriptInterface(
				name: interfaceDefinition.Identifier,
				typeParameters: interfaceDefinition.TypeParameters.Concat(typeParameters),
				interfaces: interfaceDefinition.Interfaces,
				members: interfaceDefinition.Members,
				export: interfaceDefinition.Export,
				documentation: interfaceDefinition.Documentation
			);
		}

		public static TypeScriptClass AddMembers(this TypeScriptClass classDefinition, IEnumerable<TypeScriptMemberDeclaration> members) {
			return new TypeScriptClass(
				name: classDefinition.Identifier,
				typeParameters: classDefinition.TypeParameters,
				baseClass: classDefinition.BaseClass,
				interfaces: classDefinition.Interfaces,
				members: classDefinition.Members.Concat(members),
				statements: classDefinition.Statements,
				export: classDefinition.Export,
				documentation: classDefinition.Documentation
			);
		}

		/// <summary>
		/// Methods go into the Statements list, the same list that holds any constructor, after its
		/// current entries.
		/// </summary>
		public static TypeScriptClass AddMethods(this TypeScriptClass classDefinition, IEnumerable<TypeScriptMemberDefinition> methods) {
			return new TypeScriptClass(
				name: classDefinition.Identifier,
				typeParameters: classDefinition.TypeParameters,
				baseClass: classDefinition.BaseClass,
				interfaces: classDefinition.Interfaces,
				members: classDefinition.Members,
				statements: classDefinition.Statements.Concat(methods),
				export: classDefinition.Export,
				documentation: classDefinition.Documentation
			);
		}

		/// <summary>
		/// Replaces the declaration's type list with the given types rather than appending, so
		/// earlier types are dropped.
		/// </summary>
		public static TypeScriptTypeDeclaration AddTypes(this TypeScriptTypeDeclaration type, IEnumerable<TypeScriptTypeReference> types) {
			return new TypeScriptTypeDeclaration(
				name: type.Identifier,
				typeParameters: type.TypeParameters,
				types: types,
				export: type.Export
			);
		}
	}
}
