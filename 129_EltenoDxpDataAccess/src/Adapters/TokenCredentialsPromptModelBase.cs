using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// The base class for token credentials models used in data adapter communication.
	/// </summary>
	[DataAccessApi]
	public abstract class TokenCredentialsPromptModelBase : AdapterCredentialsPromptModelBase
	{
		/// <summary>
		/// Credentials expose the last token set via SetValidToken; null means none.
		/// </summary>
		private AdapterToken token;
		internal override AdapterCredentials Credentials => token;

		public void SetValidToken(AdapterToken token)
		{
			this.token = token;
		}
	}
}
