/*
 * Turns the parameters from a web UI handler into a data adapter. From that adapter it derives the
 * authentication method, the credentials settings, a data source link and optional transient
 * credentials. Title and handler are fixed at construction, while DataSourceLink and
 * TransientCredentials stay null until Build runs.
 */
namespace Elteno.Dxp.Data.Access.AddData
{
	#region Namespaces.

	using System;
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Access.Adapters;

	#endregion

	internal sealed class WebUIHandlerViewModel
	{
		//
		// Initialize members.
		//

		private readonly DataAdapterTypeIdentifier typeId;
		private readonly DataAdapterAliasName aliasName;

		//
		// Construction.
		//

		public WebUIHandlerViewModel(
			DataAdapterTypeIdentifier typeId,
			DataAdapterAliasName aliasName,
			string title,
			WebUIHandler<DataAdapter> webUIHandler)
		{
			this.typeId = typeId;
			this.aliasName = aliasName;
			this.Title = title;
			this.WebUIHandler = webUIHandler;
		}

		//
		// Public methods.
		//

		public string Title { get; }

		public WebUIHandler<DataAdapter> WebUIHandler { get; }

		public DataAccessDataSourceLink DataSourceLink { get; private set; }

		public AdapterCredentials TransientCredentials { get; private set; }

		public void Build(
			IReadOnlyDictionary<string, string> parameters,
			System.Threading.CancellationToken cancellationToken)
		{
			DataAdapter adapter = this.WebUIHandler.Build(parameters, cancellationToken);
			// A missing UseDatabaseCredentials parameter counts as true; any value other than
			// "true", in any letter case, counts as false.
			bool useDatabaseCredentials =
				!parameters.TryGetValue("UseDatabaseCredentials", out string useDatabaseCredentialsString) ||
				bool.TrueString.Equals(useDatabaseCredentialsString, StringComparison.OrdinalIgnoreCase);
			DataAdapterAuthenticationMethod method = adapter.CompatibilityGetAuthenticationMethod(useDatabaseCredentials);
			DataAdapterCredentialsSettings credentialsSettings = DataAdapterCredentialsSettings.Create(method);

			// Transient credentials.
			if (parameters.TryGetValue("Password", out string password))
			{
				// Transient credentials are built only when a Password parameter exists, and the
				// first factory is null. The two basic branches also need a Username parameter,
				// and for the token method the password value is parsed as JSON.
				this.TransientCredentials = method.Handle<AdapterCredentials>(
					null,
					() => new BasicAdapterCredentials(parameters["Username"], password),
					() => new BasicAdapterCredentials(parameters["Username"], password),
					() => AdapterToken.FromJson(password));
			}

			// Link.
			this.DataSourceLink = new Adapters.DataAccessDataSourceLink(adapter, this.typeId, credentialsSettings, this.aliasName);
		}
	}
}
