using Microsoft.Win32;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Helpers for COM servers, such as the OLE DB providers that the Access, Excel and SAS file
	/// imports need.
	/// </summary>
	internal static class ComUtilities
	{
		/// <summary>
		/// Tells whether a COM server is registered: its ProgID has a CLSID under
		/// HKEY_CLASSES_ROOT in the given registry view, and that CLSID has a server registration.
		/// </summary>
		/// <param name="progId">The ProgID of the server, for example "Microsoft.ACE.OLEDB.12.0".</param>
		/// <param name="view">The registry view (64- or 32-bit) to look in.</param>
		internal static bool ServerInstalled(string progId, RegistryView view)
		{
			using (RegistryKey classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
			using (RegistryKey clsidKey = classesRoot.OpenSubKey(progId + @"\CLSID"))
			{
				string clsid = clsidKey?.GetValue(null) as string;
				if (string.IsNullOrEmpty(clsid))
				{
					return false;
				}
				using (RegistryKey serverKey = classesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32") ?? classesRoot.OpenSubKey(@"CLSID\" + clsid + @"\LocalServer32"))
				{
					return serverKey != null;
				}
			}
		}
	}
}
