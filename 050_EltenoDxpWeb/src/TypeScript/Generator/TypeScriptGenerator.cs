/*
 * Collects TypeScript statements into three sections and turns .NET runtime types into TypeScript
 * type declarations through an ordered list of emitters. Each Add method rebuilds a section's
 * document with the extra statement and stores it back in the generator. GetTypeDeclaration asks
 * the emitters in turn. CreateTypeReference records a type, with the emitter that will define it,
 * in a deduplicating queue. EmitTypeDefinitions drains that queue, and types enqueued while
 * draining are emitted too. GetDocument joins the sections in Header, Content, Footer order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;

namespace Elteno.Dxp.Web.TypeScript.Generator {
	internal sealed class TypeScriptGenerator {
		public enum Section {
			Header,
			Content,
			Footer
		}

		public enum Placement {
			First,
			Last
		}

		public TypeScriptGenerator(
			params ITypeScriptEmitter[] emitters)
			: this(new GlobalUniqueNameResolver(), emitters) {
		}

		public TypeScriptGenerator(
			ITypeScriptReferenceResolver typeReferenceResolver,
			params ITypeScriptEmitter[] emitters
			) {
			this.typeReferenceResolver = typeReferenceResolver;
			// Calling with no emitters gives an empty params array, so the default set
			// TypeScriptEmitters.All is used instead.
			this.emitters = emitters.Any() ? emitters : TypeScriptEmitters.All;
			// A SortedDictionary keyed by the enum enumerates its Values as Header (0), Content
			// (1), Footer (2), whatever order sections are written in, and GetDocument relies on
			// that order.
			this.sections = new SortedDictionary<Section, TypeScriptDocument>() {
				[Section.Header] = new TypeScriptDocument(),
				[Section.Content] = new TypeScriptDocument(),
				[Section.Footer] = new TypeScriptDocument(),
			};
		}

		public TypeScriptDocument GetDocument() {
			// Flattens all sections into one document, header statements first and footer
			// statements last.
			return new TypeScriptDocument(this.sections.Values.SelectMany(s => s.Statements));
		}

		public TypeScriptGenerator AddImport(
			string type,
			string from,
			Section section = Section.Header,
			Placement placement = Placement.Last
		) {
			return AddImports(new[] { type }, from, section, placement);
		}

		public TypeScriptGenerator AddImports(
			IReadOnlyList<string> types,
			string from,
			Section section = Section.Header,
			Placement placement = Placement.Last
		) {
			return AddStatement(new TypeScriptImport(types, from), section, placement);
		}

		public TypeScriptGenerator AddTypeImport(
			string type,
			string from,
			Section section = Section.Header,
			Placement placement = Placement.Last
		) {
			// Only type imports are merged by source; AddImport and AddImports always add a
			// separate statement.
			return MergeImportTypeStatement(new TypeScriptTypeImport(new[] { type }, from), section, placement);
		}

		// Sometimes code gets written to multiple files and type imports
		// are not reset. In this case the same import would be used multiple times
		// which will lead to build errors since the same module is imported twice
		private TypeScriptGenerator MergeImportTypeStatement(TypeScriptTypeImport statement, Section section, Placement placement) {
			var found = false;
			// Every type import with the same source gets the new names appended, and names are
			// not deduplicated: importing A from x twice yields A, A from x. A merged import stays
			// where it already was, and placement is then ignored.
			var statements = this.sections[section].Statements.Select(s => {
				if (!(s is TypeScriptTypeImport import) || !import.Source.Equals(statement.Source)) {
					return s;
				}

				found = true;
				return new TypeScriptTypeImport(import.Imports.Concat(statement.Imports), import.Source);
			}).ToArray();

			// found is only set once ToArray has forced the lazy Select above, so the check must
			// come after it.
			if (found) {
				this.sections[section] = new TypeScriptDocument(statements);
			} else {
				AddStatement(statement, section, placement);
			}

			return this;
		}

		public TypeScriptGenerator AddLineComment(
			string comment,
			Section section = Section.Content,
			Placement placement = Placement.Last) {
			return AddStatement(new TypeScriptLineComment(comment), section, placement);
		}

		public TypeScriptGenerator AddBlockComment(
			string comment,
			Section section = Section.Content,
			Placement placement = Placement.Last) {
			return AddStatement(new TypeScriptBlockComment(comment), section, placement);
		}

		public TypeScriptGenerator AddStatement(
			TypeScriptStatement statement,
			Section section = Section.Content,
			Placement placement = Placement.Last) {

			// First prepends and Last appends; for example, a section [a, b] becomes [c, a, b]
			// with First and [a, b, c] with Last.
			IEnumerable<TypeScriptStatement> statements = this.sections[section].Statements;
			statements = (placement == Placement.First)
				? new[] { statement } .Concat(statements)
				: statements.Concat(new[] { statement });

			this.sections[section] = new TypeScriptDocument(statements);
			return this;
		}

		/// <summary>
		/// Holds every runtime type that has a created reference, plus the ones whose definitions
		/// are still waiting to be emitted.
		/// </summary>
		private readonly CustomTypeQueue customTypes = new CustomTypeQueue();

		public TypeScriptGenerator EmitTypeDefinitions(params Type[] types) {
			foreach (var type in types) {
				// The result is discarded; the call matters only for the types that emitters
				// register through CreateTypeReference while resolving it.
				var _ = GetTypeDeclaration(type);
			}

			// The queue is checked again on every pass, so definitions that register further types
			// get them emitted in the same call. A type is never queued twice, so the loop ends
			// once no new types appear.
			while (this.customTypes.TryDequeue(out var customType)) {
				customType.Emitter.EmitTypeDefinition(this, customType.RuntimeType, customType.Reference);
			}

			return this;
		}

		public TypeScriptType GetTypeDeclaration(Type type) {
			// A registered type returns its stored reference without consulting the emitters, both
			// before and after its definition is emitted.
			if(this.customTypes.TryGet(type, out var customType)) {
				return customType.Reference;
			}

			// The first emitter returning a non-null type wins, so the order of the emitter list
			// sets precedence.
			foreach (var emitter in this.emitters) {
				var reference = emitter.GetTypeDeclaration(this, type);
				if (!(reference is null)) {
					return reference;
				}
			}

			// Reached only when every emitter returned null for the type.
			throw new NotSupportedException($"Unsupported type: '{type.Name}'.");
		}

		public TypeScriptTypeReference CreateTypeReference(ITypeScriptEmitter emitter, Type type, string suggestedName) {
			var reference = this.typeReferenceResolver.Create(this, type, suggestedName);
			// If the runtime type is already registered, the queue keeps the first entry and
			// ignores this one.
			this.customTypes.Enqueue(new CustomType(reference, type, emitter));
			return reference;
		}

		// Separate Dictionary check from Queue to prevent pushing same type multiple times
		private sealed class CustomTypeQueue
		{
			/// <summary>
			/// Entries are never removed, so a type emitted in an earlier EmitTypeDefinitions call
			/// is not emitted again.
			/// </summary>
			private readonly Dictionary<Type, CustomType> addedTypes = new Dictionary<Type, CustomType>();
			/// <summary>
			/// Pending definitions in first-registered, first-emitted order.
			/// </summary>
			private readonly Queue<CustomType> types = new Queue<CustomType>();
			
			public void Enqueue(CustomType type) {
				// A duplicate runtime type is ignored, so the first reference and emitter
				// registered for it stay in use.
				if(!this.addedTypes.ContainsKey(type.RuntimeType)) {
					this.types.Enqueue(type);
					this.addedTypes.Add(type.RuntimeType, type);
				}
			}

			public bool TryGet(Type type, out CustomType customType) {
				return this.addedTypes.TryGetValue(type, out customType);
			}
			/// <summary>
			/// Returns false with a null result on an empty queue rather than throwing as
			/// Queue.Dequeue would.
			/// </summary>
			public bool TryDequeue(out CustomType type) {
				if (this.types.Count == 0) {
					type = null;
					return false;
				} else {
					type = this.types.Dequeue();
					return true;
				}
			}
		}

		/// <summary>
		/// Pairs a created reference with its runtime type and the emitter that later writes its
		/// definition.
		/// </summary>
		private sealed class CustomType
		{
			public CustomType(TypeScriptTypeReference reference, Type runtimeType, ITypeScriptEmitter emitter) {
				this.Reference = reference;
				this.RuntimeType = runtimeType;
				this.Emitter = emitter;
			}

			public TypeScriptTypeReference Reference { get; }
			public Type RuntimeType { get; }
			public ITypeScriptEmitter Emitter { get; }
		}

		private readonly ITypeScriptReferenceResolver typeReferenceResolver;
		private readonly IReadOnlyList<ITypeScriptEmitter> emitters;
		private readonly SortedDictionary<Section, TypeScriptDocument> sections;
	}
}
