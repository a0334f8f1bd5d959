namespace Elteno.Dxp.Forms.Data.Adapters.GoogleCommon
{
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Adapters.GoogleCommon;

	/// <summary>
	/// A class, which defines the cross-cutting features and services provided by the add-in.
	/// </summary>
	internal class GoogleCommonAddIn : AddIn
	{
		/// <summary>
		/// Registers this class's client settings service as the global ClientSettingsService, so
		/// adapters resolve it through the service registry.
		/// </summary>
		protected override void RegisterGlobalServices(AddIn.ServiceRegistrar registrar)
		{
			base.RegisterGlobalServices(registrar);
			registrar.Register<ClientSettingsService>(new PublicClientSettingsService());
		}
	}
}
