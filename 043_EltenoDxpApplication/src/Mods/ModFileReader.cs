using System;
using Elteno.Dxp.Application.Extension.CustomLicense;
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
			// Any file ending in ".mod", in any letter case, scores 90; every other name scores 0,
			// so this reader never claims files by content.
			if (fileHandle.FileName.EndsWith(".mod", StringComparison.OrdinalIgnoreCase))
			{
				return 90;
			}
			return 0;
		}

		public SupportedFileExtension[] SupportedFileExtensions()
		{
			return supported;
		}

		public DocumentTypes DocumentType
		{
			get { return DocumentTypes.Mod; }
		}

		/// <summary>
		/// Opening a local package file needs the local-file mods license, which
		/// DisableModsIfOldServer may switch off.
		/// </summary>
		public bool IsLicensed(LicenseManager licenseManager)
		{
			return licenseManager.IsEnabled(Functions.ModsLocalFile);
		}

		public bool IsAvailableInWebClient()
		{
			return true;
		}
	}
}
