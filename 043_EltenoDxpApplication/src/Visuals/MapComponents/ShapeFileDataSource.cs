/*
 * Describes a shape file and its companion files as a file data source, and builds the row reader
 * when a connection is made. CreateReader looks for the .dbf and .prj files among the additional
 * files and falls back to same-named files beside the main path. It then hands the main stream,
 * the optional .dbf stream and the .prj text to a ShapeFileDataRowReader.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	[Serializable]
	[PersistenceVersion(5, 0)]
	[DoNotUseOutsideAssembly]
	internal class ShapeFileDataSource : FileDataSource
	{
		public static readonly Encoding DefaultEncoding = Encoding.UTF8;

		public ShapeFileDataSource()
		{
		}

		public ShapeFileDataSource(string shapeFilePath) : base(shapeFilePath, Array.Empty<string>())
		{
		}

		public ShapeFileDataSource(string shapeFilePath, params string[] addtionalFiles) : base(shapeFilePath,
			addtionalFiles)
		{
		}

		public ShapeFileDataSource(IFileHandle fileHandle) : base(fileHandle)
		{
		}

		private ShapeFileDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		internal override string FileTypeDescription => Resources.FileTypeDescription_ESRIShapeFiles;

		internal override bool PassWordRequired => false;

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider,
			DataSourcePromptMode promptMode)
		{
			return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider);
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			if (IsDataFromClipboard)
			{
				return DataSourceNode.Create("Clipboard.svg", Elteno.Dxp.Data.Properties.Resources.Clipboard);
			}

			return DataSourceNode.TodoFileDataSource(GetDisplayName());
		}

		private DataRowReader CreateReader(IServiceProvider serviceProvider)
		{
			// Extensions are compared lower-cased, so .DBF and .Prj also match; with no match the
			// path is null.
			var filePath = AdditionalFilePaths.FirstOrDefault(s => Path.GetExtension(s)?.ToLower() == ".dbf");
			var prjPath = AdditionalFilePaths.FirstOrDefault(s => Path.GetExtension(s)?.ToLower() == ".prj");

			var prjContent = string.Empty;

			// The fallback to files beside the main path applies only when that path is set and
			// the listed file is missing or not given.
			if (FilePathInternal != null)
			{
				if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
				{
					filePath = Path.ChangeExtension(FilePathInternal, "dbf");
				}
				
				if (string.IsNullOrEmpty(prjPath) || !File.Exists(prjPath))
				{
					prjPath = Path.ChangeExtension(FilePathInternal, "prj");
				}
			}

			// Stays null when no .dbf file exists, and the reader then receives null.
			FileStream dbfStream = null;
			if (File.Exists(filePath))
			{
				dbfStream = OpenFileStream(filePath, false);
			}

			if (File.Exists(prjPath))
			{
				// An unreadable .prj file only adds a warning to the load report; prjContent stays
				// empty and the reader is still built.
				try
				{
					prjContent = File.ReadAllText(prjPath);
				}
				catch (Exception)
				{
					LoadReport.AddWarning($"The prj file at \"{prjPath}\" could not be read.");
				}
			}

			return new ShapeFileDataRowReader(OpenStream(), dbfStream, prjContent, LoadReport, serviceProvider,
				CreateOrigin());
		}
	}
}
