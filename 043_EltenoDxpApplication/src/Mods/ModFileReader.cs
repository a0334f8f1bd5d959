/*
 * Lets the document file framework recognize and open mod package files. A file name ending in
 * .mod scores 90. Opening returns a lightweight document file that reads the package only when its
 * document is requested. The read goes through ModDefinition.TryReadFromAsice on a fresh stream,
 * so the result carries either the mod or the issues found.
 */
using System;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods
{
	[DoNotUseOutsideAssembly]
	internal sealed partial class ModFileReader : IDocumentFileReader
	{
		private static readonly SupportedFileExtension[] supported =
		{
			new SupportedFileExtension(Resources.FileTypeDescription_ModFiles, new[] {"mod"}),
		};

		public int GetFileFormatMatch(IFileHandle fileHandle)
		{
			// The match is based only on the file name, ignoring case: "Pack.MOD" scores 90 and
			// any other name scores 0. The file content is not inspected here.
			if (fileHandle.FileName.EndsWith(".mod", StringComparison.OrdinalIgnoreCase))
			{
				return 90;
			}
			return 0;
		}

		/// <summary>
		/// Opens a mod package file; reading the document gives the <see cref="ModDefinition.ReadResult"/>
		/// of the package, with the mod or the issues that kept it from being read.
		/// </summary>
		public IDocumentFile Open(IFileHandle fileHandle)
		{
			Robustness.ValidateArgumentNotNull(nameof(fileHandle), fileHandle);
			return new ModDocumentFile(fileHandle, GetFileFormatMatch(fileHandle));
		}

		/// <summary>
		/// A mod package file opened by <see cref="ModFileReader"/>.
		/// </summary>
		private sealed class ModDocumentFile : IDocumentFile
		{
			public ModDocumentFile(IFileHandle fileHandle, int fileFormatMatch)
			{
				FileHandle = fileHandle;
				FileFormatMatch = fileFormatMatch;
			}

			public DocumentTypes DocumentType => DocumentTypes.Mod;

			public int FileFormatMatch { get; }

			public string DocumentTitle => FileHandle.FileName;

			public IFileHandle FileHandle { get; }

			public object GetDocument(IServiceProvider serviceProvider)
			{
				// A new stream is opened on each call and closed before returning, so nothing
				// stays open between calls and Dispose has nothing to release.
				using (var stream = FileHandle.OpenRead())
				{
					return ModDefinition.TryReadFromAsice(stream);
				}
			}

			public void Dispose()
			{
			}
		}

		public SupportedFileExtension[] SupportedFileExtensions()
		{
			return supported;
		}

		public DocumentTypes DocumentType
		{
			get { return DocumentTypes.Mod; }
		}

		public bool IsLicensed(LicenseManager licenseManager)
		{
			// Opening local mod files depends on the ModsLocalFile license function, which
			// ModManager.DisableModsIfOldServer can switch off.
			return licenseManager.IsEnabled(Functions.ModsLocalFile);
		}

		public bool IsAvailableInWebClient()
		{
			return true;
		}
	}
}
