/*
 * Connects the SBDF file format to the import framework. It lists the offered file extensions,
 * creates empty or handle-backed SbdfFileDataSource instances, and scores a candidate file by
 * trying to read an SBDF header from it. The gzip variant is listed and probed only when the
 * DataImport_SbdfGzip setting, read once at type initialization, is on.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// A class that acts as a factory for <see cref="SbdfFileDataSource"/> data sources.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SbdfFileDataSourceFactory : FileDataSourceFactory<SbdfFileDataSource>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SbdfFileDataSourceFactory"/> class.
		/// </summary>
		public SbdfFileDataSourceFactory()
			: base(DataSourceTypeIdentifiers.SbdfFileDataSource, LicensedFeatures.OpenFileData)
		{
		}

		static readonly bool GzipSupportEnabled = Settings.Default.DataImport_SbdfGzip;

		internal override IList<SupportedFileExtension> SupportedFileExtensions
		{
			get
			{
				var supportedFileExtensions = new List<SupportedFileExtension>();
				supportedFileExtensions.Add(new SupportedFileExtension(Resources.FileTypeDescription_EltenoBinaryDataFormat, "sbdf"));
				// The list therefore has one entry, or two when gzip support is enabled.
				if (GzipSupportEnabled)
				{
					supportedFileExtensions.Add(new SupportedFileExtension(Resources.FileTypeDescription_EltenoBinaryDataFormat, "sbdf.gz"));
				}
				return supportedFileExtensions;
			}
		}

		internal override DataSource Create()
		{
			return new SbdfFileDataSource();
		}

		internal override FileDataSource Create(IFileHandle fileHandle)
		{
			return new SbdfFileDataSource(fileHandle);
		}

		internal override bool CanCreateDataSourceInWebClient()
		{
			return true;
		}

		protected override int GetFileFormatMatchCore(string fileName)
		{
			// This overload always throws, so matching has to go through the overload that is also
			// given a stream opener.
			throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
		}

		internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
		{
			try
			{
				// A gzip file is decompressed before the header check and scores 0 if that check
				// fails, with no retry as an uncompressed file.
				if (GzipSupportEnabled && fileName.EndsWith("sbdf.gz", StringComparison.OrdinalIgnoreCase))
				{
					using (var str = read())
					using (var gz = new GZipStream(str, CompressionMode.Decompress))
					using (var br = new BinaryReader(gz))
					{
						SbdfFileHeader h;
						if (SbdfFileHeader.TryRead(br, out h))
						{
							return 90;
						}
					}
					return 0;
				}

				using (var str = read())
				using (var br = new BinaryReader(str))
				{
					SbdfFileHeader h;
					if (SbdfFileHeader.TryRead(br, out h))
					{
						return 90;
					}
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}

			// Also reached after an IOException or UnauthorizedAccessException, so an unreadable
			// file scores 0 instead of throwing.
			return 0;
		}
	}
}
