using System;
using System.Management;
using log4net;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Runs WMI queries.
	/// </summary>
	internal static class WmiQuery
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(WmiQuery));

		/// <summary>
		/// Runs <paramref name="query"/> (WQL) and returns its first row; false when there is none
		/// or the query fails.
		/// </summary>
		internal static bool GetFirstManagementObject(string query, out ManagementObject result)
		{
			result = null;
			try
			{
				using (var searcher = new ManagementObjectSearcher(query))
				{
					foreach (ManagementObject row in searcher.Get())
					{
						result = row;
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Log.Debug("WMI query failed: " + query, e);
			}
			return false;
		}
	}
}
