namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Contextual information needed to figure out an accurate and useful error message.
	/// </summary>
	internal sealed class LdmConnectionErrorContext
	{
		public LdmConnectionErrorContext(bool canReconnect, DataAdapterAuthenticationMethod authenticationMethod)
		{
			this.CanReconnect = canReconnect;
			this.AuthenticationMethod = authenticationMethod;
		}

		public bool CanReconnect { get; }

		public DataAdapterAuthenticationMethod AuthenticationMethod { get; }
	}
}
