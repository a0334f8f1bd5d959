/*
 * Registers SFS files as a file data source under the open-file-data license feature, advertising
 * the "sfs" extension. It creates SfsFileDataSource instances either empty or from a file handle,
 * and detects the format from the file name alone.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Licenses;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	[DoNotUseOutsideAssembly]
	internal sealed class SfsFileDataSourceFactory : FileDataSourceFactory<SfsFileDataSource>
	{
		public SfsFileDataSourceFactory()
			: base(DataSourceTypeIdentifiers.SfsFileDataSource,
			LicensedFeatures.OpenFileData)
		{
		}

		internal override IList<SupportedFileExtension> SupportedFileExtensions
		{
			get
			{
				return new List<SupportedFileExtension>(new[]
				{
					new SupportedFileExtension(
						Resources.FileTypeDescription_SfsFile,
						"sfs")
				});
			}
		}

		internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
		{
			Robustness.ValidateArgumentNotNull("fileName", fileName);
			// Matching ignores case and never reads the stream, so "data.SFS" scores 90 and
			// "data.zip" scores 0.
			if (fileName.EndsWith(".sfs", StringComparison.OrdinalIgnoreCase))
			{
				return 90;
			}
			return 0;
		}

		protected override int GetFileFormatMatchCore(string fileName)
		{
			// Only the overload taking a stream factory is supported, and this one throws.
			throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
		}

		internal override DataSource Create()
		{
			return new SfsFileDataSource();
		}

		internal override FileDataSource Create(IFileHandle fileHandle)
		{
			return new SfsFileDataSource(fileHandle);
		}
	}
}
