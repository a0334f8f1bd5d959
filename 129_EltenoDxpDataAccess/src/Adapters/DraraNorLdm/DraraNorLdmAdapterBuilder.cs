namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Creates a data adapter for a DraraNor data source.
	/// </summary>
	internal sealed class DraraNorLdmAdapterBuilder : DataAdapterBuilder
	{
		public DraraNorLdmAdapterBuilder()
		{
			// These defaults apply to newly created sources. UseCompression is true here, while
			// the XML loader assumes false when the element is missing.
			AuthenticationMethod = DraraNorLdmAuthenticationMethods.NoAuthentication;
			TlsMode = DraraNorLdmTlsMode.Disable;
			Server = string.Empty;
			UseCompression = true;
			IncludeSysTables = true;
			ShowAlertingLink = true;
		}

		public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; }
		public DraraNorLdmTlsMode TlsMode { get; set; }
		public string Server { get; set; }
		public bool UseCompression { get; set; }
		public bool IncludeSysTables { get; set; }
		public bool ShowAlertingLink { get; set; }

		/// <summary>
		/// Loads another instance's information into this instance.
		/// </summary>
		protected override void LoadCore(DataAdapter adapter)
		{
			// The cast throws if the adapter is of another type, so only adapters from this
			// factory may be loaded.
			var draraNorAdapter = (DraraNorLdmAdapter)adapter;
			AuthenticationMethod = draraNorAdapter.AuthenticationMethod;
			TlsMode = draraNorAdapter.TlsMode;
			Server = draraNorAdapter.Server;
			UseCompression = draraNorAdapter.UseCompression;
			IncludeSysTables = draraNorAdapter.IncludeSysTables;
			ShowAlertingLink = draraNorAdapter.ShowAlertingLink;
		}

		/// <summary>
		/// Creates an adapter based on this instance's information.
		/// </summary>
		protected override DataAdapter BuildCore()
		{
			// Server is passed unvalidated and may be empty. Connecting then fails in
			// TryGetLiveViewUri validation.
			return new DraraNorLdmAdapter(AuthenticationMethod, TlsMode, UseCompression, Server, IncludeSysTables, ShowAlertingLink);
		}
	}
}
