
/*
 * Declares four authentication methods and passes all of them, in this order, to the base
 * collection. The first three use their field names as identifiers with no display-text getter,
 * while the token method uses a fixed identifier and a resource-backed label.
 */
namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class DraraNorLdmAuthenticationMethods : DataAdapterAuthenticationMethods
	{
		public static readonly DataAdapterAuthenticationMethod NoAuthentication = None(nameof(NoAuthentication), null);
		public static readonly DataAdapterAuthenticationMethod UsernamePassword = Basic(nameof(UsernamePassword), null);
		public static readonly DataAdapterAuthenticationMethod WindowsAuthentication = Windows(nameof(WindowsAuthentication), null);
		/// <summary>
		/// This is the method CreateFromCloudUrl assigns to adapters built from a URL.
		/// </summary>
		public static readonly DataAdapterAuthenticationMethod TibcoCloudAuthentication = Token("TibcoCloud", () => Resources.TibcoCloudAuthentication, true);

		public DraraNorLdmAuthenticationMethods() : base(new[] { NoAuthentication, UsernamePassword, WindowsAuthentication, TibcoCloudAuthentication })
		{
		}
	}
}
