/*
 * Holds adapter credentials given at construction, which callers may later replace through
 * Credentials.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Modeling
{
	internal sealed class TransientCredentialsBuilder
	{
		public TransientCredentialsBuilder(AdapterCredentials transientCredentials)
		{
			this.Credentials = transientCredentials;
		}

		public AdapterCredentials Credentials { get; set; }
	}
}
