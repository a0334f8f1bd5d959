using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.SetupLauncher
{
	/// <summary>
	/// Utility class for handling cabinet (cab) files.
	/// </summary>
	/// <remarks>Will only exist as long as we need to read/write cab files.</remarks>
	[DoNotUseOutsideAssembly]
    internal class Cabinet
    {
		/// <summary>
		/// Extracts one package (.cab) file to the specified path.
		/// </summary>
		/// <param name="cabFile">The path to the .CAB-file to unpack.</param>
		/// <param name="targetPath">The target path.</param>
		/// <remarks>The target path doesn't have to exist and will be recursively created if necessary.
		/// Existing files will be overwritten.</remarks>
		public static void Extract(string cabFile, string targetPath)
		{
			// The engine is disposed as soon as unpacking finishes; nothing from it is kept after
			// this method returns.
			using (var cf = new CabEngine())
			{
			  // The null arguments pass no file filter and no progress handler, so every file in
			  // the cabinet is extracted.
			  cf.Unpack(
				new ArchiveFileStreamContext(cabFile, targetPath, null),
				null);
			}
		}
	}
}
