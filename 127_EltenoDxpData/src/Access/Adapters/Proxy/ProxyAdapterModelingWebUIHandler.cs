namespace Elteno.Dxp.Data.Access.Adapters.Proxy
{
	using System.Collections.Generic;
	using System.Threading;

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// A UI handler for modeling the data, using a <see cref="DataAccessClient"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ProxyAdapterModelingWebUIHandler : WebUIHandler<AdapterDataModeling>
	{
		/// <summary>
		/// The data source link is kept only as XML text, so every call to the client sends the
		/// same serialized snapshot taken when this handler was built.
		/// </summary>
		private readonly string dataSourceLinkXml;
		private readonly AdapterCredentials credentials;
		private readonly DataAccessClient client;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProxyAdapterModelingWebUIHandler"/> class.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="dataSourceLink">The data source link.</param>
		/// <param name="credentials">The adapter credentials.</param>
		public ProxyAdapterModelingWebUIHandler(DataAccessClient client, DataAccessDataSourceLink dataSourceLink, AdapterCredentials credentials)
		{
			// Serialized once here, so later changes to the link object never reach the client; a
			// null link fails here, before any client call.
			this.dataSourceLinkXml = dataSourceLink.WriteToXmlString();
			this.client = client;
			this.credentials = credentials;
		}

		/// <inheritdoc />
		protected override string GetScriptCore(CancellationToken token)
		{
			return this.client.GetModelingScript(this.dataSourceLinkXml);
		}

		/// <inheritdoc />
		protected override string GetStyleSheetCore(CancellationToken token)
		{
			return this.client.GetModelingStyleSheet(this.dataSourceLinkXml);
		}

		/// <inheritdoc />
		protected override object ExecuteCallbackCore(IReadOnlyDictionary<string, string> parameters, CancellationToken token)
		{
			// Callbacks and builds pass the credentials, while the script, style sheet and
			// parameter calls send only the link XML.
			return this.client.ModelingCallback(this.dataSourceLinkXml, this.credentials, parameters);
		}

		/// <inheritdoc />
		protected override AdapterDataModeling BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken token)
		{
			return this.client.CreateAdapterDataModeling(this.dataSourceLinkXml, this.credentials, parameters);
		}

		/// <inheritdoc />
		protected override IReadOnlyDictionary<string, string> BuildParametersCore(AdapterDataModeling instance, CancellationToken cancellationToken)
		{
			return this.client.BuildAdapterDataModelingParameters(this.dataSourceLinkXml, instance);
		}
	}
}
