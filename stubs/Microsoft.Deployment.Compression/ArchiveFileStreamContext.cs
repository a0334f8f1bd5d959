// A stand-in for WiX DTF's Microsoft.Deployment.Compression.ArchiveFileStreamContext, written from its callers.
using System.Collections.Generic;

namespace Microsoft.Deployment.Compression
{
	/// <summary>
	/// Says which archive to unpack and into which directory; an optional map renames the
	/// archived files (archive name to file name, relative to the directory).
	/// </summary>
	public class ArchiveFileStreamContext
	{
		public ArchiveFileStreamContext(string archiveFile, string directory, IDictionary<string, string> files)
		{
			ArchiveFile = archiveFile;
			Directory = directory;
			Files = files;
		}

		public string ArchiveFile { get; }

		public string Directory { get; }

		public IDictionary<string, string> Files { get; }
	}
}
