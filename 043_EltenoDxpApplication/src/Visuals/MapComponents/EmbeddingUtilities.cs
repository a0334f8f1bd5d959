using System;
using System.Diagnostics;
using System.IO;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

#nullable enable

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Internal utilities for embedding.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class EmbeddingUtilities
	{
		/// <summary>
		/// Embeds a file in a visualization.
		/// </summary>
		/// <param name="pathAndFileName">The path and file name of the file to embed.</param>
		/// <returns>The embedded resource.</returns>
		internal static EmbeddedResource? EmbedFromFile(string pathAndFileName)
		{
			// The file is opened for reading only. If the copy is cancelled or short, both streams
			// are closed and null is returned.
			if (log.IsDebugEnabled)
			{
				log.Debug("Embedding file: " + pathAndFileName);
			}
			FileStream fromStream = new FileStream(pathAndFileName, FileMode.Open, FileAccess.Read);
			EmbeddedResource embeddedResource = new EmbeddedResource();
			Stream toStream = embeddedResource.OpenWrite();
			bool success = CopyContent(fromStream, toStream, String.Empty, String.Empty);
			fromStream.Close();
			toStream.Close();
			return success ? embeddedResource : null;
		}

		/// <summary>
		/// Embeds a file in a visualization from a stream.
		/// </summary>
		/// <param name="stream">The stream containing the file content.</param>
		/// <returns>The embedded resource.</returns>
		internal static EmbeddedResource? EmbedFromStream(Stream stream)
		{
			log.Debug("Embedding stream.");
			EmbeddedResource embeddedResource = new EmbeddedResource();
			Stream toStream = embeddedResource.OpenWrite();
			bool success = CopyContent(stream, toStream, String.Empty, String.Empty);
			toStream.Close();
			// Returns null when the copy did not reach the stream's full length. The written
			// resource is then discarded.
			return success ? embeddedResource : null;
		}

		/// <summary>
		/// Copies content from one stream to another.
		/// </summary>
		/// <param name="fromStream">Source stream.</param>
		/// <param name="toStream">Target stream.</param>
		/// <param name="title">The title for the operation.</param>
		/// <param name="progress">
		/// Progress message to display; can contain {0} for bytes copied, {1} for total bytes and
		/// {2} for percentage completed.
		/// </param>
		private static bool CopyContent(Stream fromStream, Stream toStream,
			string title, string progress)
		{
			Robustness.ValidateArgumentNotNull("fromStream", fromStream);
			Robustness.ValidateArgumentNotNull("toStream", toStream);
			int tot = 0;
			ProgressService.CurrentProgress.ExecuteSubtask(
				title, fromStream.Length, new BytesPercentageProgressFormatter(progress),
				delegate
				{
					byte[] buff = new byte[8192];
					// Starts at 1 so the loop runs at least once. A zero-byte read ends it after
					// writing nothing.
					int b = 1;
					while (b > 0)
					{
						b = fromStream.Read(buff, 0, buff.Length);
						toStream.Write(buff, 0, b);
						tot += b;

						ProgressService.CurrentProgress.TryReportProgress(b);
						try
						{
							ProgressService.CurrentProgress.CheckCancel();
						}
						catch (CanceledException)
						{
							break;
						}
					}
				});
			return tot == fromStream.Length;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(EmbeddingUtilities));
	}
}
