// A stand-in for WiX DTF's Microsoft.Deployment.Compression.Cab.CabInfo, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Deployment.Compression.Cab
{
	/// <summary>
	/// A cabinet file on disk.
	/// </summary>
	public class CabInfo
	{
		public CabInfo(string path)
		{
			FullName = path ?? throw new ArgumentNullException(nameof(path));
		}

		public string FullName { get; }

		/// <summary>
		/// Writes the cabinet with the files <paramref name="sourceFileNames"/> (relative to
		/// <paramref name="sourceDirectory"/> when it is given), stored under the names
		/// <paramref name="fileNames"/> (the source names when null).
		/// </summary>
		public void PackFiles(string sourceDirectory, IList<string> sourceFileNames, IList<string> fileNames, CompressionLevel compLevel, EventHandler<ArchiveProgressEventArgs> progressHandler)
		{
			if (sourceFileNames == null)
			{
				throw new ArgumentNullException(nameof(sourceFileNames));
			}
			if (fileNames != null && fileNames.Count != sourceFileNames.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(fileNames), "There must be one archive name for each file.");
			}

			var entries = new List<CabFormat.Entry>();
			for (int i = 0; i < sourceFileNames.Count; i++)
			{
				string source = sourceDirectory == null ? sourceFileNames[i] : Path.Combine(sourceDirectory, sourceFileNames[i]);
				string name = fileNames != null ? fileNames[i] : sourceFileNames[i];
				progressHandler?.Invoke(this, new ArchiveProgressEventArgs(name, i, sourceFileNames.Count));
				var info = new FileInfo(source);
				entries.Add(new CabFormat.Entry { Name = name, Data = File.ReadAllBytes(source), Modified = info.LastWriteTime, Attributes = info.Attributes });
			}

			using (var output = new FileStream(FullName, FileMode.Create, FileAccess.Write))
			{
				CabFormat.Write(output, entries, compLevel != CompressionLevel.None);
			}
		}
	}
}
