// A stand-in for WiX DTF's Microsoft.Deployment.Compression.ArchiveProgressEventArgs, written from its callers.
using System;

namespace Microsoft.Deployment.Compression
{
	/// <summary>
	/// Progress of packing: the file being added and how many of all the files are done.
	/// </summary>
	public class ArchiveProgressEventArgs : EventArgs
	{
		public ArchiveProgressEventArgs(string currentFileName, int currentFileNumber, int totalFiles)
		{
			CurrentFileName = currentFileName;
			CurrentFileNumber = currentFileNumber;
			TotalFiles = totalFiles;
		}

		public string CurrentFileName { get; }

		public int CurrentFileNumber { get; }

		public int TotalFiles { get; }
	}
}
