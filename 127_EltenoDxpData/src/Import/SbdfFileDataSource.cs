using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// A FileDataSource that returns data from a SBDF file.
	/// </summary>
	[Serializable]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(6, 0)]
	public sealed class SbdfFileDataSource : FileDataSource
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SbdfFileDataSource"/> class.
		/// </summary>
		/// <param name="filePath">The path to the file containing the data that is to be imported.</param>
		[ApiVersion("3.1.0")]
		public SbdfFileDataSource(string filePath) :
			base(filePath)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SbdfFileDataSource"/> class.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> containing the data that is to be imported.</param>
		[ApiVersion("3.1.0")]
		public SbdfFileDataSource(Stream stream) :
			base(stream)
		{
		}

		internal SbdfFileDataSource(IFileHandle fileHandle)
			: base(fileHandle)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SbdfFileDataSource"/> class. Should only be used for serialization.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal SbdfFileDataSource()
		{
		}

		private SbdfFileDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// The description of the file type this data source uses.
		/// </summary>
		internal override string FileTypeDescription
		{
			get { return Resources.FileTypeDescription_EltenoBinaryDataFormat; }
		}

		/// <summary>
		/// Read once per process. When the setting is off, a .sbdf.gz file is opened as a plain
		/// SBDF stream.
		/// </summary>
		static readonly bool GzipSupportEnabled = Settings.Default.DataImport_SbdfGzip;

		/// <summary>
		/// Populates the serialization info with the data needed to serialize this data source.
		/// </summary>
		/// <param name="info">The target object.</param>
		/// <param name="context">The target context.</param>
		[ApiVersion("3.1.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Gets a representation of this data source to be displayed in a data overview.
		/// </summary>
		/// <returns>The created data source node.</returns>
		internal override Data.DataOverview.DataSourceNode GetDataOverviewDataSourceNode()
		{
			if (this.IsDataFromClipboard)
			{
				return Elteno.Dxp.Data.DataOverview.DataSourceNode.Create("Clipboard.svg", Properties.Resources.Clipboard);
			}

			return Elteno.Dxp.Data.DataOverview.DataSourceNode.Create("Sbdf.svg", this.GetDisplayName());
		}

		internal override bool PassWordRequired
		{
			get { return false; }
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(this.CreateDataRowReader), serviceProvider);
		}

		private DataRowReader CreateDataRowReader(IServiceProvider serviceProvider)
		{
			// Selected only by file name; the content is not checked for gzip here.
			if (GzipSupportEnabled && this.FileName.EndsWith("sbdf.gz", StringComparison.InvariantCultureIgnoreCase))
			{
				// The GZip stream does not support seeking, so it is wrapped to be seekable.
				return new SbdfDataRowReader(SeekableStream.MakeSeekable(new GZipStream(OpenStream(), CompressionMode.Decompress), "sst"), LoadReport, CreateOrigin(), false);
			}

			// Wrapped to be seekable so that Reset and the direct native load can rewind the
			// stream.
			return new SbdfDataRowReader(SeekableStream.MakeSeekable(OpenStream(), "sst"), LoadReport, CreateOrigin(), false);
		}

		private void ExecuteQueryOutOfProcess(Elteno.Dxp.Data.Access.Adapters.QueryResultWriter wr, int maxRows)
		{
			// int.MaxValue is the value that means "no limit"; any smaller row count is rejected.
			if (maxRows < int.MaxValue)
			{
				throw ExceptionHelper.InvalidOperation("The sbdf datasource does not support limiting number of rows.");
			}

			using (Stream stm = this.OpenStream())
			{
				using (BinaryReader br = new BinaryReader(stm))
				{
					SbdfFileHeader.Read(br);
					var tableMetaData = StdfTableMetadata.Read(br);

					using (var tableWriter = wr.AcquireSbdfTableWriter(tableMetaData))
					{
						using (var tableReader = new SbdfTableReader(br, tableMetaData))
						{
							while (true)
							{
								// A null value marks the end of the table.
								var next = tableReader.ReadValue();
								if (next == null)
								{
									break;
								}
								tableWriter.AddValue(next);
							}
						}
					}
				}
			}
		}
	}
}
