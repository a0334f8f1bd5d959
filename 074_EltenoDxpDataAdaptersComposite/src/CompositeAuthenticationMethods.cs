/*
 * Declares four shared authentication methods, each pairing a key with a resource label read
 * through a lambda, and hands them to the base collection in a fixed order.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Composite.Properties;

namespace Elteno.Dxp.Data.Adapters.Composite {
	internal sealed class CompositeAuthenticationMethods : DataAdapterAuthenticationMethods {

		public static readonly DataAdapterAuthenticationMethod UsernameAndPassword = Basic("Disabled", () => Resources.Disabled);
		public static readonly DataAdapterAuthenticationMethod Kerberos = Windows("Kerberos", () => Resources.Kerberos);
		public static readonly DataAdapterAuthenticationMethod Ntlm = Windows("NTLM", () => Resources.NTLM);
		public static readonly DataAdapterAuthenticationMethod OAuth2 = Token("OAuth2", () => Resources.OAuth2, false);

		/// <summary>
		/// Static fields are initialized before any instance is built, so this array never holds
		/// null entries.
		/// </summary>
		public CompositeAuthenticationMethods() : base(new[] {UsernameAndPassword, Kerberos, Ntlm, OAuth2}) {
		}
	}
}
