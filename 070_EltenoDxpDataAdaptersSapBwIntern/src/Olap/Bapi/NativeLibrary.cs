using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Bapi
{
	/// <summary>
	/// The native library
	/// </summary>
	internal static class NativeLibrary
	{
		/// <summary>
		/// Only the 64-bit native library is named, so loading fails in a 32-bit process.
		/// </summary>
		private const string NativeLibraryName64 = "Elteno.Dxp.Data.Adapters.SapBwNative64.dll";

		#region Public Methods

		/// <summary>
		/// Tries the load.
		/// </summary>
		/// <param name="errorCode">The error code.</param>
		internal static bool TryLoad(out int errorCode)
		{
			// The library is looked up next to this assembly, not on the default DLL search path.
			var path = Assembly.GetAssembly(typeof(NativeLibrary)).Location;
			var directory = Path.GetDirectoryName(path);
			// A null directory (root path) falls back to an empty string, so Path.Combine yields
			// just the file name.
			directory = directory ?? string.Empty;
			IntPtr intPtr = NativeMethods.LoadLibrary(Path.Combine(directory, NativeLibraryName64));
			if (intPtr != IntPtr.Zero)
			{
				errorCode = 0;
				return true;
			}

			// Valid only because LoadLibrary is declared with SetLastError; read it before any
			// other interop call overwrites it.
			errorCode = Marshal.GetLastWin32Error();
			return false;
		}

		#endregion Public Methods

		#region Private Helper Class

		/// <summary>
		/// Wrapper for external method calls
		/// </summary>
		private static class NativeMethods
		{
			#region Public Methods

			/// <summary>
			/// Loads the library.
			/// </summary>
			/// <param name="dllToLoad">The DLL to load.</param>
			[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern IntPtr LoadLibrary(string dllToLoad);

			#endregion Public Methods
		}

		#endregion Private Helper Class
	}
}
