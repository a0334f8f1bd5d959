/*
 * Starts a new-connection add-data flow for a given data adapter. It wraps the adapter in an
 * unnamed data source whose link carries fresh credential settings for the adapter's
 * authentication method. It resolves any transient credentials from the options and hands the
 * resulting flow to the engine given at construction.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Framework.Services;
namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class AdapterLibraryAddDataContext : IAddDataContext
	{
		private readonly AddDataEngine engine;

		public AdapterLibraryAddDataContext(AddDataEngine engine)
		{
			this.engine = engine;
		}

		public void AddNewConnection(DataAdapter adapter, NewConnectionOptions options)
		{
			DataAdapterCredentialsSettings dataAdapterCredentialsSettings = DataAdapterCredentialsSettings.Create(adapter.AuthenticationMethod);
			DataAccessDataSourceLink sourceLink = new DataAccessDataSourceLink(adapter, adapter.TypeIdentifier, dataAdapterCredentialsSettings, null);
			DataAccessDataSource dataSource = new DataAccessDataSource(string.Empty, null, sourceLink);
			// The credentials come through a delegate that yields null when the options carry no
			// transient credentials.
			AdapterCredentials transientCredentials = adapter.AuthenticationMethod.Handle(null, () => options.TransientCredentials?.Value, null, null);
			NewConnectionAddDataFlow flow = NewConnectionAddDataFlow.FromExistingDataSource(engine.ServiceProvider, dataSource, options.AutoAddViews, transientCredentials);
			engine.StartFlow(flow);
		}
	}
}
