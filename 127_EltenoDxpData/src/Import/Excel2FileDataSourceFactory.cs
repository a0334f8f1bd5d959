using Syncfusion.XlsIO.Parser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Factory class for <see cref="Excel2FileDataSource"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class Excel2FileDataSourceFactory : FileDataSourceFactory<Excel2FileDataSource>
	{
		public Excel2FileDataSourceFactory()
			: base(DataSourceTypeIdentifiers.ExcelFileDataSource,
			       LicensedFeatures.OpenFileData)
		{ }

		/// <summary>
		/// The list is rebuilt on every read, so callers may change it without affecting the
		/// factory.
		/// </summary>
		internal override IList<SupportedFileExtension> SupportedFileExtensions
		{
			get { return new List<SupportedFileExtension> { new SupportedFileExtension(Resources.FileTypeDescription_Excel, new[] { "xls", "xlsx", "xlsm" }), }; }
		}

		protected override int GetFileFormatMatchCore(string fileName)
		{
			// Only the overload that takes a stream opener is supported, because a name alone is
			// not enough to check the file signature.
			throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
		}

		/// <summary>
		/// Returns a match score for the factory relative to this file.
		/// A higher score indicates that the factory will be better suited to import this file than other associated file import factories.
		/// A zero score indicates that the file cannot successfully be imported by this factory.
		/// </summary>
		/// <param name="fileName">The name of the excel file to test.</param>
		/// <returns>A match score for this factory relative to the file in question.</returns>
		internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
		{
			Robustness.ValidateArgumentNotNull("fileName", fileName);

			// Old .xls workbooks are judged by their BIFF version: below 8 scores 0, 8 or later
			// scores 90.
			if (fileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
			{
				// The stream is made seekable before the BIFF version is read.
				using (var stream = SeekableStream.MakeSeekable(read(), "sst"))
				{
					try
					{
						return BiffReader.DetermineBiffVersion(stream) < 8 ? 0 : 90;
					}
					catch (COMException)
					{
						return 0;
					}
					catch (ExternalException)
					{
						return 0;
					}
				}
			}
			if (fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ||
			    fileName.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase))
			{
				// An .xlsx or .xlsm file must start with the ZIP local file header signature; a
				// match scores 90.
				int score = GetFileFormatMatch(fileName, PkZipIdentifyingBytes, read);
				if (score == 0)
				{
					// It might be a mislabeled 2003 only format.
					score = GetFileFormatMatch(fileName, Excel2003IdentifyingBytes, read);
					// A compound-document signature under an .xlsx or .xlsm name still scores 50,
					// lower than a correctly named file, so a better-suited factory can win.
					if (score == 90)
						return 50;
				}
				else
				{
					return score;
				}
			}
			// Any other extension, or an .xlsx or .xlsm file matching neither signature, scores 0.
			return 0;
		}

		/// <returns>The created data source.</returns>
		internal override DataSource Create()
		{
			return new Excel2FileDataSource();
		}

		internal override FileDataSource Create(IFileHandle fileHandle)
		{
			return FileDataSourceFactory.CreateFromTempFile(fileHandle, filePath => new Excel2FileDataSource(filePath));
		}

		/// <summary>
		/// See <see cref="FileDataSourceFactory{T}.CanCreateDataSourceInWebClient"/>.
		/// </summary>
		internal override bool CanCreateDataSourceInWebClient()
		{
			return true;
		}

		private static int GetFileFormatMatch(string fileName, byte[] identifyingBytes, Func<Stream> read)
		{
			// Each call opens a fresh stream, so both signature checks in GetFileFormatMatchCore
			// start at byte 0.
			using (var file = read())
			{
				// read the first few bytes
				var bytes = new byte[identifyingBytes.Length];
				// A single Read may return fewer bytes than asked for; the unread tail stays zero
				// and then fails the comparison.
				file.Read(bytes, 0, bytes.Length);
				file.Close();
				// match particular file format and assign a score
				bool matched = true;
				// The buffer is sized from identifyingBytes, so this check always holds.
				if (bytes.Length == identifyingBytes.Length)
				{
					for (int i = 0; i < identifyingBytes.Length; ++i)
					{
						if (bytes[i] != identifyingBytes[i])
						{
							matched = false;
							break;
						}
					}
					if (matched)
					{
						return 90;
					}
				}

				return 0;
			}
		}

		private static readonly byte[] Excel2003IdentifyingBytes = new byte[] { 208, 207, 17, 224, 161, 177, 26, 225, 0 };
		private static readonly byte[] PkZipIdentifyingBytes = new byte[] { 80, 75, 3, 4 };
	}
}
