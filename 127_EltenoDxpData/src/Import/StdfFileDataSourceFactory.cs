/*
 * Builds the data source for STDF files: it declares the file extensions, ties creation to the
 * OpenFileData licensed feature, and scores a file by parsing its format header from a stream.
 * Only the stream-based detection overload does any work.
 */
namespace Elteno.Dxp.Data.Import
{
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class StdfFileDataSourceFactory : FileDataSourceFactory<StdfFileDataSource>
	{
		public StdfFileDataSourceFactory()
			: base(
				DataSourceTypeIdentifiers.StdfFileDataSource,
				new Elteno.Dxp.Framework.License.ILicensedFeature[] { Elteno.Dxp.Framework.Licenses.LicensedFeatures.OpenFileData })
		{
		}

		/// <summary>
		/// A new array is built on every read, with one entry that pairs the resource description
		/// with both "stdf" and "txt".
		/// </summary>
		internal override System.Collections.Generic.IList<Elteno.Dxp.Framework.Persistence.SupportedFileExtension> SupportedFileExtensions
		{
			get
			{
				return new Elteno.Dxp.Framework.Persistence.SupportedFileExtension[]
				{
					new Elteno.Dxp.Framework.Persistence.SupportedFileExtension(
						Elteno.Dxp.Data.Properties.Resources.FileTypeDescription_EltenoTextDataFormat,
						new string[] { "stdf", "txt" })
				};
			}
		}

		internal override Elteno.Dxp.Data.DataSource Create()
		{
			return new StdfFileDataSource();
		}

		internal override Elteno.Dxp.Data.Import.FileDataSource Create(Elteno.Dxp.Internal.Utilities.IFileHandle fileHandle)
		{
			return new StdfFileDataSource(fileHandle);
		}

		internal override bool CanCreateDataSourceInWebClient()
		{
			return true;
		}

		/// <summary>
		/// The file-name-only overload is not supported here and throws, so callers must use the
		/// overload that takes a stream opener.
		/// </summary>
		protected override int GetFileFormatMatchCore(string fileName)
		{
			throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
		}

		/// <summary>
		/// Returns 110 when StdfTableReader accepts the header and 0 otherwise, so a plain .txt
		/// file without the header scores 0.
		/// </summary>
		internal override int GetFileFormatMatchCore(string fileName, System.Func<System.IO.Stream> read)
		{
			try
			{
				using (System.IO.Stream stream = read())
				{
					using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
					{
						return Elteno.Dxp.Data.Formats.Stdf.StdfTableReader.TryParseFormatHeader(reader) ? 110 : 0;
					}
				}
			}
			catch (System.IO.IOException)
			{
			}
			catch (System.UnauthorizedAccessException)
			{
			}

			return 0;
		}
	}
}
