// A stand-in for WiX DTF's Microsoft.Deployment.Compression.Cab.CabEngine, written from its callers.
using System;
using System.IO;

namespace Microsoft.Deployment.Compression.Cab
{
	/// <summary>
	/// Unpacks cabinets.
	/// </summary>
	public class CabEngine : IDisposable
	{
		/// <summary>
		/// Extracts the files of the context's cabinet that pass <paramref name="fileFilter"/> (all
		/// when null) into its directory, creating folders and overwriting files as needed.
		/// </summary>
		public void Unpack(ArchiveFileStreamContext streamContext, Predicate<string> fileFilter)
		{
			if (streamContext == null)
			{
				throw new ArgumentNullException(nameof(streamContext));
			}

			using (var input = new FileStream(streamContext.ArchiveFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				foreach (CabFormat.Entry entry in CabFormat.Read(input))
				{
					if (fileFilter != null && !fileFilter(entry.Name))
					{
						continue;
					}

					string name = entry.Name;
					if (streamContext.Files != null)
					{
						if (!streamContext.Files.TryGetValue(name, out name))
						{
							continue;
						}
					}

					string target = Path.Combine(streamContext.Directory ?? string.Empty, name.Replace('\\', Path.DirectorySeparatorChar));
					string folder = Path.GetDirectoryName(target);
					if (!string.IsNullOrEmpty(folder))
					{
						Directory.CreateDirectory(folder);
					}
					if (File.Exists(target))
					{
						File.SetAttributes(target, FileAttributes.Normal);
					}
					File.WriteAllBytes(target, entry.Data);
					File.SetLastWriteTime(target, entry.Modified);
				}
			}
		}

		public void Dispose()
		{
		}
	}
}
