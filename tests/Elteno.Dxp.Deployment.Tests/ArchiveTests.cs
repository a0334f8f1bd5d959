/*
 * Round-trips files through the deployment archive writers and back. A cabinet written by
 * CabCreator at two compression levels is unpacked by Cabinet.Extract, and a zip written by
 * ZipCreator is read with System.IO.Compression. A Package saved with two files is loaded again,
 * and its files are read through PackagedFile.CopyContentsTo. One test parses an Assembly element
 * into AssemblyMetadata. xUnit builds a new instance for each test, so each test gets its own
 * temporary folder: the constructor creates it and Dispose deletes it with all its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Elteno.Dxp.Deployment;
using Elteno.Dxp.SetupLauncher;
using Xunit;

namespace Elteno.Dxp.Deployment.Tests
{
	/// <summary>
	/// Packages as the deployment part writes them (cabinets and zip files) and the setup
	/// launcher unpacks them, and the package metadata they carry.
	/// </summary>
	public sealed class ArchiveTests : IDisposable
	{
		/// <summary>
		/// A folder named with a GUID written without hyphens, so that separate runs do not share
		/// files.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));

		public ArchiveTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			// The recursive delete also removes what the tests unpack, such as the installed
			// folder and its docs subfolder.
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Writes the text into the test folder and returns the full path, which the tests use as a
		/// source file for the archives.
		/// </summary>
		private string WriteFile(string name, string text)
		{
			string path = Path.Combine(folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PackedCabinetUnpacksToTheSameFilesAndFolders(bool compress)
		{
			CabCompressionLevel level = compress ? CabCompressionLevel.Max : CabCompressionLevel.None;
			// More than one 32 KiB block, so the data runs across blocks.
			string big = string.Concat(Enumerable.Range(0, 9000).Select(i => i.ToString("D5") + ";"));
			string[] sources = { WriteFile("a.dll", "assembly bytes"), WriteFile("b.txt", big) };
			string cab = Path.Combine(folder, "module.cab");

			using (var creator = new CabCreator(level))
			{
				// Create, AddFiles and Close are called in this order. AddFiles pairs each source
				// path with the archive name at the same index, and the second name carries a
				// backslash folder.
				creator.Create(cab);
				creator.AddFiles(sources, new[] { "a.dll", @"docs\b.txt" });
				creator.Close();
			}
			string target = Path.Combine(folder, "installed");
			// Extract recreates the docs folder from the backslash in the archive name, and the
			// second assertion reads the file from that folder.
			Cabinet.Extract(cab, target);

			Assert.Equal("assembly bytes", File.ReadAllText(Path.Combine(target, "a.dll")));
			Assert.Equal(big, File.ReadAllText(Path.Combine(target, "docs", "b.txt")));
		}

		[Fact]
		public void ZipPackageHoldsEachFileUnderItsArchivePath()
		{
			string source = WriteFile("c.xml", "<module/>");
			string zip = Path.Combine(folder, "module.zip");

			using (var creator = new ZipCreator(CompressionLevel.Fastest))
			{
				creator.Create(zip);
				creator.AddFiles(new[] { source }, new[] { @"meta\c.xml" });
				creator.Close();
			}

			using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zip))
			{
				ZipArchiveEntry entry = archive.Entries.Single();
				// Backslashes are turned into slashes before comparing, so the check holds
				// whichever separator the writer stored.
				Assert.Equal("meta/c.xml", entry.FullName.Replace('\\', '/'));
				using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
				{
					Assert.Equal("<module/>", reader.ReadToEnd());
				}
			}
		}

		[Fact]
		public void ZipPackageSavedAndLoadedBackKeepsItsModuleAndFiles()
		{
			string moduleXml = WriteFile("module.xml", "<module><id>6f1f7d1a-3b1e-4c2a-9d55-0a7e4f8b2c11</id><name>ZipModule</name><version>2.1.0.0</version><intendedClient>Forms</intendedClient></module>");
			string data = WriteFile("data.txt", "module data");
			string saved = Path.Combine(folder, "ZipModule.package");
			// The package gets both a cabinet level and a zip level; the assertions after loading
			// show which format the archive was written in.
			using (var package = new Package("ZipModule", "2.1", true, CabCompressionLevel.Normal, CompressionLevel.Fastest))
			{
				package.AddFile(moduleXml, "module.xml");
				package.AddFile(data, @"docs\data.txt");
				package.Save(saved);
			}

			using (Package loaded = Package.Load(saved))
			{
				Assert.True(loaded.Metadata.ArchiveIsZip);
				Assert.Equal("ZipModule.zip", loaded.Metadata.ArchiveName);
				Assert.NotNull(loaded.Metadata.ClientModule);
				Assert.Equal(File.ReadAllText(moduleXml), Contents(loaded, "module.xml"));
				Assert.Equal("module data", Contents(loaded, "docs/data.txt"));
			}
		}

		/// <summary>
		/// Finds the one packaged file whose target path matches once backslashes become slashes,
		/// copies its contents into memory and decodes them as UTF-8. Single throws if no file
		/// matches or if more than one does.
		/// </summary>
		private static string Contents(Package package, string path)
		{
			PackagedFile file = package.GetFiles().Single(f => f.Metadata.TargetRelativePath.Replace('\\', '/') == path);
			using (var copy = new MemoryStream())
			{
				file.CopyContentsTo(copy);
				return Encoding.UTF8.GetString(copy.ToArray());
			}
		}

		[Fact]
		public void AssemblyMetadataReadsOptionalAttributesWithTheirDefaults()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Assembly TargetRelativePath=\"bin/a.dll\" LastModifiedDate=\"2020-01-02T03:04:05Z\" AssemblyFullName=\"A, Version=1.0.0.0\" NoValidation=\"true\" />");

			var metadata = new AssemblyMetadata(doc.DocumentElement);

			Assert.Equal("A, Version=1.0.0.0", metadata.AssemblyFullName);
			Assert.True(metadata.NoValidation);
			// LoadOnStartup and AssemblyCompatibilityMaxVersion are absent from the element, so
			// they come back as false and null.
			Assert.False(metadata.LoadOnStartup);
			Assert.Null(metadata.AssemblyCompatibilityMaxVersion);
			// The date ends in Z. Converting the parsed value to UTC makes the check independent
			// of the machine's time zone.
			Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), metadata.LastModifiedDate.ToUniversalTime());

			// A second element that lacks the path and the assembly name, and whose NoValidation
			// is not a boolean, must fail with FormatException.
			doc.LoadXml("<Assembly LastModifiedDate=\"2020-01-02T03:04:05Z\" NoValidation=\"maybe\" />");
			Assert.Throws<FormatException>(() => new AssemblyMetadata(doc.DocumentElement));
		}
	}
}
