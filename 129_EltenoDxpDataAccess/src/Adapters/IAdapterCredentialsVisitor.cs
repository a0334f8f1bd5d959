namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>
	/// Pattern match-like construct.
	/// </summary>
	internal interface IAdapterCredentialsVisitor {

		/// <summary>
		/// One case per kind of credentials: basic username/password or token.
		/// </summary>
		void Visit(BasicAdapterCredentials credentials);

		void Visit(AdapterToken token);
	}
}
