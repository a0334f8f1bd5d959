/*
 * Adapts the shared ArchiveFile logic to .cab archives, supplying the extension, extraction
 * through Cabinet and a CabCreator for packing. A stream-based instance is first written to a
 * temporary file and then expanded using the given metadata.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.SetupLauncher;

namespace Elteno.Dxp.Deployment
{
	[DoNotUseOutsideAssembly]
	internal sealed class CabinetFile : ArchiveFile
	{
		private const string FileExtension = ".cab";

        internal CabinetFile(string name)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

			// The check ignores case, e.g. "setup" becomes "setup.cab" while "SETUP.CAB" is kept.
			if (string.Compare(Path.GetExtension(name), FileExtension, StringComparison.OrdinalIgnoreCase) != 0)
			{
				name += FileExtension;
			}
			this.Name = name;
            this.Files = new List<PackagedFile>();
		}

	    internal CabinetFile(string name, Stream stream, List<FileMetadata> metadata) : this(name)
	    {
	        Robustness.ValidateArgumentNotNull("metadata", metadata);

            //copy stream into temporary file and expand
	        this.FilePath = Path.GetTempFileName();
	        // GetTempFileName has already created an empty file, so OpenWrite writes from offset
	        // zero with no old bytes behind.
	        using (Stream fileStream = File.OpenWrite(this.FilePath))
	        {
	            stream.CopyTo(fileStream);
	        }
	        this.Expand(metadata);
	    }

		internal override string GetFileExtension()
		{
			return FileExtension;
		}

		#region Extract

		protected override void Extract(string file, string targetPath)
		{
			Cabinet.Extract(file, targetPath);
		}

		#endregion

		#region CreateArchiveCreator

		protected override ArchiveCreator GetArchiveCreator(System.IO.Compression.CompressionLevel zipCompressionLevel, CabCompressionLevel cabCompressionLevel)
		{
			// Only the cab level is used; the zip level is ignored.
			return new CabCreator(cabCompressionLevel);
		}

		#endregion
	}
}
