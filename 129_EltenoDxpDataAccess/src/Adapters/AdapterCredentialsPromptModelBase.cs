using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>Serves as a base class for modeling the data to display in the credential prompt.</summary>
	[DataAccessApi]
	public abstract class AdapterCredentialsPromptModelBase {

		/// <summary>
		/// The setting is internal, so prompt models can only be implemented inside this library.
		/// </summary>
		internal abstract AdapterCredentials Credentials { get; }
	}
}
