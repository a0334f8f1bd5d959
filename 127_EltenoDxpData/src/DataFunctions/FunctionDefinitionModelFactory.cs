using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions {
	/// <summary>
	/// Represents a factory of data function definition models.
	/// </summary>
	/// <since internal="true" versionLinkLibrary="10.0" />
	[EltenoInternal(Justification = "Spofire-internal data function API")]
	public abstract class FunctionDefinitionModelFactory {
		#region Public

		/// <summary>
		/// Creates a factory-instance that will create instances of the specified type (that must have
		/// a public, parameterless constructor).
		/// </summary>
		public static FunctionDefinitionModelFactory CreateFactory<TModel>() where TModel : FunctionDefinitionModel, new() {
			// Each call returns a new factory object, and each Create call on it constructs a new
			// model.
			return new FactoryT<TModel>();
		}

		#endregion

		#region Internal

		/// <summary>
		/// Internal, so only this assembly can ask a factory for a model.
		/// </summary>
		internal FunctionDefinitionModel Create() {
			return CreateCore();
		}

		#endregion

		#region Protected

		/// <summary>
		/// The constructor.
		/// </summary>
		protected FunctionDefinitionModelFactory() {}
		protected abstract FunctionDefinitionModel CreateCore();

		#endregion

		/// <summary>
		/// The new() constraint lets models be built generically without reflection at the call
		/// site.
		/// </summary>
		private class FactoryT<TModel> : FunctionDefinitionModelFactory
			where TModel : FunctionDefinitionModel, new()
		{
			protected override FunctionDefinitionModel CreateCore() {
				return new TModel();
			}
		}
	}
}
