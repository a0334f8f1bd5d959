using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal abstract class OdbcAddIn : AddIn
	{
		/// <summary>
		/// This method has been overridden to register a <see cref="GlobalSystemContext"/> as a user service. It should not be overridden.
		/// </summary>
		/// <inheritdoc/>
		protected override void RegisterUserServices(AddIn.ServiceRegistrar registrar)
		{
			base.RegisterUserServices(registrar);
			// Registration is skipped when a GlobalSystemContext already exists, so at most one
			// instance is ever registered.
			if (registrar.GetService(typeof(GlobalSystemContext)) != null)
			{
				return;
			}
			registrar.Register(new GlobalSystemContext());
		}
	}
}
