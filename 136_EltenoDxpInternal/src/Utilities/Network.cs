using System.Net.NetworkInformation;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Facts about the network the machine belongs to.
	/// </summary>
	internal static class Network
	{
		/// <summary>
		/// Gets the DNS domains the machine belongs to, first its own.
		/// </summary>
		/// <returns>The domain names; empty when the machine is in no domain.</returns>
		internal static string[] GetMachineDomains()
		{
			string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			return string.IsNullOrEmpty(domain) ? new string[0] : new[] { domain.TrimEnd('.') };
		}
	}
}
