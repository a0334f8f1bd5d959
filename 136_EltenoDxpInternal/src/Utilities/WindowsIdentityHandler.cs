using System.Security.Principal;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Access to the Windows identity the process runs as.
	/// </summary>
	internal static class WindowsIdentityHandler
	{
		/// <summary>
		/// The current Windows identity.
		/// </summary>
		internal static WindowsIdentity GetCurrent()
		{
			return WindowsIdentity.GetCurrent();
		}

		/// <summary>
		/// The name (DOMAIN\user) of the current Windows identity.
		/// </summary>
		internal static string GetCurrentName()
		{
			using (var identity = WindowsIdentity.GetCurrent())
			{
				return identity.Name;
			}
		}
	}
}
