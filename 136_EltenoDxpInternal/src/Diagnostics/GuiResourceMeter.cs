using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Class for querying GUI resources used by a process.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class GuiResourceMeter {
		/// <summary>
		/// These are Win32 entry points. GetCurrentProcess returns a pseudo-handle that needs no
		/// closing.
		/// </summary>
		private static class NativeMethods {
			[DllImport("kernel32.dll")]
			public static extern System.IntPtr GetCurrentProcess();

			[DllImport("user32.dll")]
			public static extern uint GetGuiResources(System.IntPtr hProcess, uint uiFlags);
		}

		/// <summary>
		/// User object count for this process.
		/// Reference: http://msdn.microsoft.com/en-us/library/F30CDA07-8DB8-4FEC-9C28-7915AC95E8CA(v=vs.100,d=hv.2).vstext.xml
		/// </summary>
		public static uint UserObjectCount {
			// GetGuiResources flag 1 selects user objects. The value is read fresh on every
			// access.
			get { return NativeMethods.GetGuiResources(NativeMethods.GetCurrentProcess(), 1); }
		}

		/// <summary>
		/// Gdi object count for this process.
		/// Reference: http://msdn.microsoft.com/en-us/library/f84ffzd7(v=VS.100).aspx
		/// </summary>
		public static uint GdiObjectCount {
			// GetGuiResources flag 0 selects GDI objects. The value is read fresh on every access.
			get { return NativeMethods.GetGuiResources(NativeMethods.GetCurrentProcess(), 0); }
		}
	}
}
