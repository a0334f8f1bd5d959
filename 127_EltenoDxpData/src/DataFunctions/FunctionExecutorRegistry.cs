using System.Collections.Generic;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
	/// <summary>
	/// Holds relationships between function providers and the type identifier for the provider.
	/// 
	/// Note: types identifiers can't be used to look up providers in a dictonary, because they
	///       can have the same name and differ only by guid.
	/// </summary>
	internal sealed class FunctionExecutorRegistry : ReadOnlyService {
		/// <summary>
		/// Only identifiers registered with public visibility are listed; internal executors can
		/// still be looked up by name.
		/// </summary>
		private readonly HashSet<TypeIdentifier> publicIdentifiers;
		/// <summary>
		/// All maps are keyed by identifier name, so a persisted identifier with an outdated guid
		/// still finds its executor.
		/// </summary>
		private readonly Dictionary<string, IFunctionExecutor> providers;
		private readonly Dictionary<string, FunctionDefinitionModelFactory> definitionModelFactories;
		private readonly Dictionary<string, TypeIdentifier> nameToIdentifier;

		public FunctionExecutorRegistry() {
			publicIdentifiers = new HashSet<TypeIdentifier>();
			providers = new Dictionary<string, IFunctionExecutor>();
			definitionModelFactories = new Dictionary<string, FunctionDefinitionModelFactory>();
			nameToIdentifier = new Dictionary<string, TypeIdentifier>();
		}

		public IEnumerable<TypeIdentifier> RegisteredFunctionExecutorTypeIdentifiers {
			get { return publicIdentifiers; }
		}

		/// <summary>
		/// Throws when no executor is registered under the name; use TryGetFunctionProvider when
		/// absence is expected.
		/// </summary>
		public IFunctionExecutor this[TypeIdentifier type] {
			get {
				ValidateReadingAllowed();
				if (!providers.ContainsKey(type.Name))
					throw ExceptionHelper.Argument("Could not find executor for type '{0}'.", type);
				return providers[type.Name];
			}
		}

		/// <summary>
		/// Tries to find an updated type identifier that corresponds to the
		/// provided <paramref name="persistedTypeIdentifier"/>.
		/// </summary>
		/// <param name="persistedTypeIdentifier">The type identifier that was persisted to a document
		/// and might be outdated (ie the ID might have been updated).</param>
		/// <param name="newTypeIdentifier">The new type identifier (if one was found).</param>
		/// <returns>True if a new type identifier is found, false otherwise.</returns>
		public bool TryGetUpdatedTypeIdentifier(TypeIdentifier persistedTypeIdentifier, out TypeIdentifier newTypeIdentifier) {
			// Unlike the other lookups, this one does not check that reading is allowed.
			if (!nameToIdentifier.TryGetValue(persistedTypeIdentifier.Name, out newTypeIdentifier)) {
				newTypeIdentifier = null;
				return false;
			}

			// Returns false when the persisted identifier already equals the registered one, so
			// true means it is known and different.
			if (persistedTypeIdentifier.Equals(newTypeIdentifier)) {
				newTypeIdentifier = null;
				return false;
			}
			return true;
		}

		public bool TryGetFunctionProvider(TypeIdentifier type, out IFunctionExecutor provider) {
			ValidateReadingAllowed();
			return providers.TryGetValue(type.Name, out provider);
		}

		public bool TryCreateFunctionDefinitionModel(TypeIdentifier type, ImportContext importContext, out FunctionDefinitionModel model) {
			ValidateReadingAllowed();
			FunctionDefinitionModelFactory factory;
			if (!definitionModelFactories.TryGetValue(type.Name, out factory)) {
				model = null;
				return false;
			}
			// The model is created before the import context is set, so model constructors cannot
			// rely on ImportContext.
			model = factory.Create();
			model.ImportContext = importContext;
			return true;
		}

		public void Register(TypeIdentifier typeIdentifier, IFunctionExecutor provider,
			FunctionDefinitionModelFactory functionDefinitionModelFactory, TypeIdentifierVisibility visibility) 
		{
			Robustness.ValidateArgumentNotNull("typeIdentifier", typeIdentifier);
			Robustness.ValidateArgumentNotNull("provider", provider);

			// Arguments are checked before modification rights; a duplicate name throws and leaves
			// every map unchanged.
			ValidateModificationAllowed();
			if (providers.ContainsKey(typeIdentifier.Name))
				throw ExceptionHelper.Argument("An executor with id '{0}' has already been registered.", typeIdentifier);
			providers[typeIdentifier.Name] = provider;
			nameToIdentifier[typeIdentifier.Name] = typeIdentifier;
			// A null factory is allowed; that executor then cannot create definition models.
			if (functionDefinitionModelFactory != null)
				definitionModelFactories[typeIdentifier.Name] = functionDefinitionModelFactory;

			if (visibility == TypeIdentifierVisibility.Public)
				publicIdentifiers.Add(typeIdentifier);
		}

		public void Register(TypeIdentifier typeIdentifier, IFunctionExecutor provider,
			FunctionDefinitionModelFactory functionDefinitionModelFactory)
		{
			Register(typeIdentifier, provider, functionDefinitionModelFactory, TypeIdentifierVisibility.Public);
		}

		/// <summary>
		/// This overload always registers with public visibility.
		/// </summary>
		public void Register<T>(TypeIdentifier typeIdentifier, IFunctionExecutor provider) where T : FunctionDefinitionModel, new() {
			Register(typeIdentifier, provider, new SimpleFunctionDefinitionModelFactory<T>());
		}

		private sealed class SimpleFunctionDefinitionModelFactory<T> : FunctionDefinitionModelFactory where T : FunctionDefinitionModel, new() {
			#region Protected
			protected override FunctionDefinitionModel CreateCore() {
				return new T();
			}
			#endregion
		}
	}
}
