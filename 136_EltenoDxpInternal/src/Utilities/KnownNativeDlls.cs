/*
 * Holds a fixed list of native library file names in one static set, built once when the class is
 * first used and then shared by every caller. The class has no methods, so callers only test names
 * against the set.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// The set uses the default string comparer, so lookups are exact and case-sensitive. For
	/// example, "libegl.dll" does not match the stored "libEGL.dll", and a name with a folder
	/// prefix does not match either.
	/// </summary>
	internal static class KnownNativeDlls
	{
		/// <summary>
		/// List of known native libraries
		/// </summary>
		public static readonly HashSet<string> Dlls = new HashSet<string>(
			new string[]
			{
					"chrome_elf.dll",
					"concrt140.dll",
					"d3dcompiler_47.dll",
					"dxcompiler.dll",
					"dxil.dll",
					"engine.dll",
					"grpc_csharp_ext.x64.dll",
					"grpc_csharp_ext.x86.dll",
					"iconv.dll",
					"libcef.dll",
					"libEGL.dll",
					"libGLESv2.dll",
					"libHarfBuzzSharp.dll",
					"libiomp5md.dll",
					"libSkiaSharp.dll",
					"libTERRcurl.dll",
					"libxml2.dll",
					"Magick.Native-Q16-x64.dll",
					"Microsoft.Data.SqlClient.SNI.dll",
					"Microsoft.Data.SqlClient.SNI.x64.dll",
					"msvcp140.dll",
					"msvcp140_1.dll",
					"msvcp140_2.dll",
					"msvcp140_codecvt_ids.dll",
					"R.dll",
					"Rblas.dll",
					"Rgraphapp.dll",
					"Riconv.dll",
					"Rlapack.dll",
					"Rzlib.dll",
					"SciLexer.dll",
					"SciLexer64.dll",
					"splusTimeDate.dll",
					"splusTimeSeries.dll",
					"Elteno.Dxp.Data.Adapters.EssbaseNative64.dll",
					"Elteno.Dxp.Data.Adapters.SapBwNative64.dll",
					"Elteno.Dxp.Data.HierarchicalClustering64.dll",
					"Elteno.Dxp.Data.LapackMinimized64.dll",
					"Elteno.Dxp.Visuals.RendererNative64.dll",
					"EltenoDataEngine64.dll",
					"SqlServerSpatial160.dll",
					"stattran.dll",
					"TERRcrypto.dll",
					"daldatroJava.dll",
					"TERRssl.dll",
					"vccorlib140.dll",
					"vcruntime140.dll",
					"vcruntime140_1.dll",
					"vk_swiftshader.dll",
					"vulkan-1.dll",
			});
	}
}
