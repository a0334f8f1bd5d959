/*
 * Checks two behaviours of the deployment types. Saving a Distribution over an existing, larger
 * file must leave that file exactly as long as a save to a new file. A ZipFile built over an
 * in-memory zip, whose metadata lists one path twice, must yield a single file. Each test works in
 * its own temporary folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace Elteno.Dxp.Deployment.Tests
{
	/// <summary>
	/// A distribution saved over an older file holds only the new bytes, and a package whose
	/// metadata lists a path twice still unpacks.
	/// </summary>
	public sealed class DistributionSaveAndArchiveExpandTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "deploy-save-" + Guid.NewGuid().ToString("N"));

		public DistributionSaveAndArchiveExpandTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void DistributionSavedOverALongerFileHasTheLengthOfAFreshSave()
		{
			string fresh = Path.Combine(folder, "fresh.sdn");
			string overwritten = Path.Combine(folder, "old.sdn");
			// The old file is 200,000 zero bytes. If the save wrote over it without cutting it to
			// the new length, the old tail would remain and the two lengths would differ.
			File.WriteAllBytes(overwritten, new byte[200000]);

			using (var distribution = new Distribution("Sales", "Sales tools", "1.0"))
			{
				distribution.Save(fresh);
				distribution.Save(overwritten);
			}

			Assert.Equal(new FileInfo(fresh).Length, new FileInfo(overwritten).Length);
		}

		[Fact]
		public void PathListedTwiceInTheMetadataUnpacksOnce()
		{
			var zipBytes = new MemoryStream();
			// leaveOpen is true, so disposing the archive writes the zip directory but keeps the
			// stream open for the ZipFile below. The stream is then rewound to position 0.
			using (var archive = new ZipArchive(zipBytes, ZipArchiveMode.Create, true))
			using (var writer = new StreamWriter(archive.CreateEntry("notes.txt").Open(), new UTF8Encoding(false)))
			{
				writer.Write("notes");
			}
			zipBytes.Position = 0;
			var metadata = new List<FileMetadata> { new FileMetadata { TargetRelativePath = "notes.txt" }, new FileMetadata { TargetRelativePath = "notes.txt" } };

			using (var zip = new Elteno.Dxp.Deployment.ZipFile("notes.zip", zipBytes, metadata))
			{
				PackagedFile file = zip.Files.Single();
				// With two metadata entries for the same path, the one attached to the single file
				// is the later one, metadata[1].
				Assert.Same(metadata[1], file.Metadata);
				Assert.Equal("notes", File.ReadAllText(file.FilePath));
			}
		}
	}
}
