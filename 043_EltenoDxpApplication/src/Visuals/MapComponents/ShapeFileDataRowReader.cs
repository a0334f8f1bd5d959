/*
 * Turns a shapefile's geometry stream and its optional DBF attribute stream into rows of a data
 * row reader. Each row has a WKB geometry, its bounding box and center, plus one column per DBF
 * field whose type is known. The constructor parses both headers, builds the columns and builds a
 * list of setters that write into those columns' mutable cursors. Each MoveNextCore call reads one
 * DBF record into a shared buffer and then runs every setter. The geometry setter runs first, so
 * the bounding box and center setters read the geometry of the current record. ResetCore seeks
 * both streams back to their first record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using log4net;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.MapComponents.Attributes;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Application.Visuals.MapComponents.Readers;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.MapComponents.Util;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Columns are ordered geometry, then DBF attributes, then the bounding box and center columns.
	/// Setters run in a different order: geometry, then bounding box and center, then attributes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ShapeFileDataRowReader : DataRowReader
	{
		internal override bool CanDisposeDataValues
		{
			get { return true; }
		}

		[DoNotUseOutsideAssembly]
		internal static GeometryReader CreateGeometryReader(ShapeFileType geometryType)
		{
			GeometryReader geometryReader = null;
			switch (geometryType)
			{
				case ShapeFileType.NullShape:
					geometryReader = new NullGeometryReader();
					break;
				case ShapeFileType.Point:
					geometryReader = new PointGeometryReader();
					break;
				case ShapeFileType.PolyLine:
					geometryReader = new PolyLineGeometryReader();
					break;
				case ShapeFileType.Polygon:
					geometryReader = new PolygonGeometryReader();
					break;
				case ShapeFileType.MultiPoint:
					geometryReader = new MultiPointGeometryReader();
					break;
				case ShapeFileType.PointZ:
					geometryReader = new PointZGeometryReader();
					break;
				case ShapeFileType.PolyLineZ:
					geometryReader = new PolyLineZGeometryReader();
					break;
				case ShapeFileType.PolygonZ:
					geometryReader = new PolygonZGeometryReader();
					break;
				case ShapeFileType.MultiPointZ:
					geometryReader = new MultiPointZGeometryReader();
					break;
				case ShapeFileType.PointM:
					geometryReader = new PointMGeometryReader();
					break;
				case ShapeFileType.PolyLineM:
					geometryReader = new PolyLineMGeometryReader();
					break;
				case ShapeFileType.PolygonM:
					geometryReader = new PolygonMGeometryReader();
					break;
				case ShapeFileType.MultiPointM:
					geometryReader = new MultiPointMGeometryReader();
					break;
				case ShapeFileType.MultiPatch:
					geometryReader = new MultiPatchGeometryReader();
					break;
			}
			return geometryReader;
		}

		[DoNotUseOutsideAssembly]
		internal static int ReadIntBig(BinaryReader binaryReader)
		{
			var result = binaryReader.ReadBytes(4);
			Array.Reverse(result);
			return BitConverter.ToInt32(result, 0);
		}

		public ShapeFileDataRowReader(Stream shapeFileStream, FileStream attributeStream, string projText, PartialDataLoadReport loadReport, IServiceProvider serviceProvider, DataOrigin origin)
		{
			logger = LogManager.GetLogger(typeof (ShapeFileDataSource));
			// Wrapping the stream lets the constructor and ResetCore seek back to the first record
			// even when the source stream cannot seek.
			this.shapeBinaryReader = new BinaryReader(SeekableStream.MakeSeekable(shapeFileStream, "sst"));
			var geometryType = ShapeFileType.NullShape;
			// Leaves the stream just after the header bounding box, so the seek below is still
			// needed to reach the first record.
			ParseShapeFileHeader(shapeBinaryReader, out geometryType);

			// The shapefile main header is 100 bytes long, so offset 100 is the header of the
			// first record.
			shapeBinaryReader.BaseStream.Seek(100, SeekOrigin.Begin);

			// Either service or preference may be missing; in that case the data source's default
			// encoding is used for DBF text.
			var preferences = serviceProvider.GetService<InternalPreferenceManager>()?.GetPreference<MapChartPreferences>();
			var defaultEncoding = preferences?.DefaultShapeFileEncoding ?? ShapeFileDataSource.DefaultEncoding;

			List<ColumnInfo> columns;
			if (attributeStream != null)
			{
				attributeBinaryReader = new BinaryReader(attributeStream);
				// Also sets the encoding field from the DBF language driver byte, which
				// AddAttributeColumns reads later, so this call must come before it.
				columns = ParseDbfHeader(attributeBinaryReader, defaultEncoding, out attributeNumberOfRecords, out attributeRecordLength);
				// Right after the header terminator byte, which is where the first record starts;
				// ResetCore seeks back here.
				attributeStartPosition = attributeBinaryReader.BaseStream.Position;
				// One buffer is shared by every attribute setter, and MoveNextCore refills it once
				// per row.
				attributeRecord = new byte[attributeRecordLength];
			}
			else
			{
				// With no DBF stream, attributeRecord stays null; no attribute setter is created,
				// so nothing reads it.
				columns = new List<ColumnInfo>();
			}

			resultProperties = new ResultProperties();
			resultProperties.SetProperty("MapChart.GeometryType", Enum.GetName(typeof (ShapeFileType), geometryType));
			if (FeatureToggles.EnableShapefileProjectionDetectionService)
				TrySetProjectionAuthorityCode(projText, loadReport, serviceProvider);

			readerColumns = new List<DataRowReaderColumn>();
			var geometryColumn = CreateRowReaderColumn(MapDataSourceColumn.Geometry, origin);
			readerColumns.Add(geometryColumn);
			var boundingBoxXMinColumn = CreateRowReaderColumn(MapDataSourceColumn.XMin, origin);
			var boundingBoxXMaxColumn = CreateRowReaderColumn(MapDataSourceColumn.XMax, origin);
			var boundingBoxYMinColumn = CreateRowReaderColumn(MapDataSourceColumn.YMin, origin);
			var boundingBoxYMaxColumn = CreateRowReaderColumn(MapDataSourceColumn.YMax, origin);
			var centerXColumn = CreateRowReaderColumn(MapDataSourceColumn.XCenter, origin);
			var centerYColumn = CreateRowReaderColumn(MapDataSourceColumn.YCenter, origin);

			var settersBuilder = new List<ShapeFileCursorSetter>();
			// The geometry setter and the file-header parse share one geometry type, so every
			// record is parsed as the type named in the main header.
			var geometrySetter = new GeometrySetter(geometryColumn, shapeBinaryReader, CreateGeometryReader(geometryType), loadReport);
			settersBuilder.Add(geometrySetter);
			settersBuilder.Add(new GemetrySetter<double>(boundingBoxXMinColumn, geometrySetter, delegate(WKBGeometry g) { return g.BoundingBox.X.Low; }));
			settersBuilder.Add(new GemetrySetter<double>(boundingBoxXMaxColumn, geometrySetter, delegate(WKBGeometry g) { return g.BoundingBox.X.High; }));
			settersBuilder.Add(new GemetrySetter<double>(boundingBoxYMinColumn, geometrySetter, delegate(WKBGeometry g) { return g.BoundingBox.Y.Low; }));
			settersBuilder.Add(new GemetrySetter<double>(boundingBoxYMaxColumn, geometrySetter, delegate(WKBGeometry g) { return g.BoundingBox.Y.High; }));
			settersBuilder.Add(new GemetrySetter<double>(centerXColumn, geometrySetter, delegate(WKBGeometry g) { return g.CenterPoint.X; }));
			settersBuilder.Add(new GemetrySetter<double>(centerYColumn, geometrySetter, delegate(WKBGeometry g) { return g.CenterPoint.Y; }));

			// Appends the attribute columns to readerColumns before the bounding box columns,
			// which fixes the column order callers see.
			AddAttributeColumns(columns, settersBuilder, attributeRecord, origin);

			readerColumns.Add(boundingBoxXMinColumn);
			readerColumns.Add(boundingBoxXMaxColumn);
			readerColumns.Add(boundingBoxYMinColumn);
			readerColumns.Add(boundingBoxYMaxColumn);
			readerColumns.Add(centerXColumn);
			readerColumns.Add(centerYColumn);

			setters = settersBuilder.ToArray();
		}

		private readonly ILog logger;
		private BinaryReader attributeBinaryReader;
		private int attributeNumberOfRecords;
		private byte[] attributeRecord;
		private int attributeRecordLength;
		private long attributeStartPosition;
		private Encoding encoding;
		private List<DataRowReaderColumn> readerColumns;
		private ResultProperties resultProperties;
		private ShapeFileCursorSetter[] setters;
		private BinaryReader shapeBinaryReader;
		private int rowNumber;

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				if (shapeBinaryReader != null)
				{
					shapeBinaryReader.Close();
					shapeBinaryReader = null;
				}

				if (attributeBinaryReader != null)
				{
					attributeBinaryReader.Close();
					attributeBinaryReader = null;
				}
			}
		}

		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			return readerColumns;
		}

		protected override ResultProperties GetResultPropertiesCore()
		{
			return resultProperties;
		}

		protected override bool MoveNextCore()
		{
			// PeekChar is negative at end of stream, which marks the end of the data.
			var peek = shapeBinaryReader.PeekChar();

			if (peek < 0)
			{
				return false;
			}

			rowNumber++;

			if (attributeBinaryReader != null)
			{
				// The DBF record is read before the setters run, so attribute setters parse this
				// row's bytes, not the previous row's.
				attributeBinaryReader.Read(attributeRecord, 0, attributeRecordLength);
			}	
			
			var result = true;
			// The & keeps every setter running even after one returns false. The row reports false
			// when the geometry record header is invalid, which ends iteration.
			for (var i = 0; i < setters.Length; i++)
			{
				result &= setters[i].MoveNext();
			}

			return result;
		}
		
		/// <summary>
		/// Resets the state of the reader so that it can iterate the same data again.
		/// </summary>
		protected override void ResetCore()
		{
			// Goes back to the first shape record after the 100-byte main header.
			shapeBinaryReader.BaseStream.Seek(100, SeekOrigin.Begin);

			if (attributeBinaryReader != null)
			{
				attributeBinaryReader.BaseStream.Seek(attributeStartPosition, SeekOrigin.Begin);
			}
		}

		internal override void DisableReset()
		{ 
			base.DisableReset();
			// Passes null through when there is no attribute stream.
			SeekableStream.DisableSeek(attributeBinaryReader?.BaseStream);
		}

		private static Encoding ConvertLanguageDriverToEncoding(byte languageDriver, Encoding defaultEncoding)
		{
			// Falls back to the default for any byte that GetEncoding has no case for, e.g. 201
			// maps to CP1251 and code page 1251, while an unlisted byte keeps defaultEncoding.
			var result = defaultEncoding;
			ShapeFileCodepageCode code;
			// Enum.TryParse accepts any numeric string, even one with no named member, so
			// undefined bytes reach GetEncoding and hit its default return.
			if (Enum.TryParse(Convert.ToString(languageDriver, CultureInfo.InvariantCulture), out code))
			{
				result = GetEncoding(code, defaultEncoding);
			}
			return result;
		}

		private static DataRowReaderColumn CreateRowReaderColumn(MapDataSourceColumn column, DataOrigin origin)
		{
			var properties = new DataColumnProperties();
			properties.SetProperty("MapChart.ColumnTypeId", column.Name);
			// Only the geometry column is tagged as WKB content; the bounding box and center
			// columns keep default properties.
			if (column.Name == MapDataSourceColumn.Geometry.Name)
			{
				properties.ContentType = "application/x-wkb";
			}
			return new DataRowReaderColumn(column.Name, column.DataType, properties, DataValueCursor.CreateMutableCursor(column.DataType), ColumnOrigin.SourceColumn(column.Name, ColumnOrigin.TryGetExternalId(properties), origin));
		}

		private static Encoding GetEncoding(ShapeFileCodepageCode languageDriver, Encoding defaultEncoding)
		{
			switch (languageDriver)
			{
				case ShapeFileCodepageCode.OEM:
					return defaultEncoding;
				case ShapeFileCodepageCode.CP437:
					return EncodingExtension.GetEncoding(437);
				case ShapeFileCodepageCode.CP850:
					return EncodingExtension.GetEncoding(850);
				case ShapeFileCodepageCode.CP1252:
					return EncodingExtension.GetEncoding(1252);
				case ShapeFileCodepageCode.ANSI:
					return EncodingExtension.GetEncoding(1252);
				case ShapeFileCodepageCode.CP737:
					return EncodingExtension.GetEncoding(737);
				case ShapeFileCodepageCode.CP852:
					return EncodingExtension.GetEncoding(852);
				case ShapeFileCodepageCode.CP857:
					return EncodingExtension.GetEncoding(857);
				case ShapeFileCodepageCode.CP861:
					return EncodingExtension.GetEncoding(861);
				case ShapeFileCodepageCode.CP865:
					return EncodingExtension.GetEncoding(865);
				case ShapeFileCodepageCode.CP866:
					return EncodingExtension.GetEncoding(866);
				case ShapeFileCodepageCode.CP950:
					return EncodingExtension.GetEncoding(950);
				case ShapeFileCodepageCode.CP936:
					return EncodingExtension.GetEncoding(936);
				case ShapeFileCodepageCode.CP932:
					return EncodingExtension.GetEncoding(932);
				case ShapeFileCodepageCode.CP1255:
					return EncodingExtension.GetEncoding(1255);
				case ShapeFileCodepageCode.CP1256:
					return EncodingExtension.GetEncoding(1256);
				case ShapeFileCodepageCode.CP1250:
					return EncodingExtension.GetEncoding(1250);
				case ShapeFileCodepageCode.CP1251:
					return EncodingExtension.GetEncoding(1251);
				case ShapeFileCodepageCode.CP1254:
					return EncodingExtension.GetEncoding(1254);
				case ShapeFileCodepageCode.CP1253:
					return EncodingExtension.GetEncoding(1253);
			}
			return defaultEncoding;
		}

		private List<ColumnInfo> ParseDbfHeader(BinaryReader binaryReader, Encoding defaultEncoding, out int numberOfRecords, out int recordLength)
		{
			var columns = new List<ColumnInfo>();

			// The first header byte must be exactly this value; any other DBF variant makes the
			// constructor throw.
			if (binaryReader.ReadByte() != 0x03)
			{
				throw new NotSupportedException("Unsupported DBF Type. Only supports files without DBT");
			}

			// These three bytes and the skipped fields below fill out the fixed 32-byte header;
			// only the record count, header size, record length and language driver are kept.
			binaryReader.ReadByte();
			binaryReader.ReadByte();
			binaryReader.ReadByte();

			numberOfRecords = binaryReader.ReadInt32();
			var headerSize = binaryReader.ReadInt16();
			recordLength = binaryReader.ReadUInt16();
			binaryReader.ReadBytes(2);
			binaryReader.ReadByte();
			binaryReader.ReadByte();
			binaryReader.ReadInt32();
			binaryReader.ReadBytes(8);
			binaryReader.ReadByte();

			var languageDriver = binaryReader.ReadByte();
			encoding = ConvertLanguageDriverToEncoding(languageDriver, defaultEncoding);

			binaryReader.ReadBytes(2);

			// The header is 32 bytes, plus 32 bytes per field descriptor, plus one terminator
			// byte. A header size of 97 gives (97 - 31) / 32 = 2 fields, and integer division
			// drops the leftover byte.
			var numberOfFields = (headerSize - 31)/32;
			// Offset 1 skips the deletion flag byte that starts every record, so the first field
			// reads bytes 1 to fieldLength.
			var recordOffset = 1;
			for (var i = 0; i < numberOfFields; i++)
			{
				// Each descriptor is 32 bytes: an 11-byte name, a type code, 4 skipped bytes,
				// length, decimal count and 14 skipped bytes.
				var nameBuffer = binaryReader.ReadBytes(11);
				for (var j = 0; j < nameBuffer.Length; j++)
				{
					// Replace zeros (that may exists since name fields could be longer than the name) with space
					if (nameBuffer[j] == 0)
						nameBuffer[j] = 32;
				}
				var name = encoding.GetString(nameBuffer).Trim();
				var code = (char) binaryReader.ReadByte();
				binaryReader.ReadBytes(4);
				var fieldLength = binaryReader.ReadByte();
				var decimalCount = binaryReader.ReadByte();
				binaryReader.ReadBytes(14);

				var column = ColumnInfo.Create(i, recordOffset, name, code, fieldLength, decimalCount);
				columns.Add(column);

				// Fields lie back to back, so lengths 10 and 5 give offsets 1 and 11.
				recordOffset += fieldLength;
			}

			// Consumes the header terminator, so the stream is at the first record when the
			// constructor records its position.
			binaryReader.ReadByte();

			return columns;
		}

		private static Components.BoundingBox ParseShapeFileHeader(BinaryReader binaryReader, out ShapeFileType geometryType)
		{
			// The shape type is stored at byte 32 of the main header, and the file bounding box
			// follows it.
			binaryReader.BaseStream.Seek(32, SeekOrigin.Begin);

			geometryType = (ShapeFileType) binaryReader.ReadInt32();
			var geometryReader = CreateGeometryReader(geometryType);
			geometryReader.BinaryReader = binaryReader;
			var result = geometryReader.ReadBoundingBox();

			return result;
		}

		/// <summary>
		/// Fields whose DataType is Undefined get neither a column nor a setter. Each known type
		/// casts its ColumnInfo to the matching generic form, so ColumnInfo.Create must produce
		/// that form for the type it reports.
		/// </summary>
		private void AddAttributeColumns(List<ColumnInfo> columns, List<ShapeFileCursorSetter> settersBuilder, byte[] record, DataOrigin origin)
		{
			foreach (var column in columns)
			{
				var dataType = column.DataType;
				if (dataType != DataType.Undefined)
				{
					var readerColumn = new DataRowReaderColumn(column.Name, dataType, new DataColumnProperties(), DataValueCursor.CreateMutableCursor(dataType), ColumnOrigin.SourceColumn(column.Name, String.Empty, origin));
					readerColumns.Add(readerColumn);

					if (dataType == DataType.Integer)
					{
						settersBuilder.Add(new AttributeCursorSetter<int>(readerColumn, (ColumnInfo<int>) column, record, encoding));
					}
					else if (dataType == DataType.DateTime)
					{
						settersBuilder.Add(new AttributeCursorSetter<DateTime>(readerColumn, (ColumnInfo<DateTime>) column, record, encoding));
					}
					else if (dataType == DataType.Real)
					{
						settersBuilder.Add(new AttributeCursorSetter<double>(readerColumn, (ColumnInfo<double>) column, record, encoding));
					}
					else if (dataType == DataType.String)
					{
						settersBuilder.Add(new AttributeCursorSetter<string>(readerColumn, (ColumnInfo<string>) column, record, encoding));
					}
				}
			}
		}
		
		private void TrySetProjectionAuthorityCode(string projText, PartialDataLoadReport loadReport, IServiceProvider serviceProvider)
		{
			// Only exceptions thrown inside the try below become load warnings; the service URL
			// lookup happens before it.
			var url = serviceProvider.GetService<DefaultMapServiceUriService>().DefaultMapServiceListUri;
			try
			{
				var result = serviceProvider.GetService<MapProjectionServiceJsonRest>().GetCrsCodeOrProj4DefinitionFromWKt(projText, url);
				// A blank answer sets no projection property.
				if (string.IsNullOrWhiteSpace(result))
					return;
				// A result starting with "EPSG:" is stored as a CRS code; anything else is stored
				// as a proj4 definition.
				resultProperties.SetProperty(result.StartsWith("EPSG:") ? "MapChart.ExternalGeographicCrs" : "MapChart.ExternalGeographicProj4Def", result);
			}
			catch (System.Exception x)
			{
				// The failure is kept as a warning in the load report and the log, so the load
				// continues without projection properties.
				loadReport.AddWarning("There were problems while trying to identify the projection EPSG code");
                this.logger.Warn((object)"There were problems while trying to identify the projection EPSG code", x);
			}
		}

		private delegate T CursorSetter<T>(WKBGeometry geometry);

		private class AttributeCursorSetter<T> : ShapeFileCursorSetter<T>
		{
			private readonly ColumnInfo<T> columnInfo;
			private readonly Encoding encoding;
			private readonly byte[] record;

			public AttributeCursorSetter(DataRowReaderColumn column, ColumnInfo<T> columnInfo, byte[] record, Encoding encoding)
				: base(column)
			{
				this.columnInfo = columnInfo;
				this.record = record;
				this.encoding = encoding;
			}

			public override bool MoveNext()
			{
				var str = string.Empty;
				var offset = columnInfo.RecordOffset;
				// An offset outside the buffer leaves str empty, and TryParse then decides whether
				// that becomes a value or null.
				if (offset >= 0 && offset < record.Length)
				{
					// Clamps the read to the buffer end, e.g. offset 1, field length 10 and an
					// 8-byte record read 7 bytes.
					var length = Math.Min(columnInfo.FieldLength, record.Length - offset);
					// NUL padding becomes spaces so that Trim removes it along with space padding.
					str = encoding.GetString(record, offset, length).Replace('\0', ' ').Trim();
				}
				
				T val;
				if (columnInfo.TryParse(str, out val))
				{
					result.ValidValue = val;
				}
				else
				{
					result.SetNullValue();
				}

				// Attribute setters never end iteration; a field that cannot be parsed only
				// becomes null for that row.
				return true;
			}
		}

		private class GemetrySetter<T> : ShapeFileCursorSetter<T>
		{
			private CursorSetter<T> cursorSetter;
			private GeometrySetter geometrySetter;

			public GemetrySetter(DataRowReaderColumn column, GeometrySetter geometrySetter, CursorSetter<T> cursorSetter)
				: base(column)
			{
				this.geometrySetter = geometrySetter;
				this.cursorSetter = cursorSetter;
			}

			public override bool MoveNext()
			{
				// The geometry is null when the record had no parsable shape or an invalid header,
				// and then every derived column is null too.
				if (geometrySetter.CurrentGeometry == null)
				{
					result.SetNullValue();
					return true;
				}

				result.ValidValue = cursorSetter(geometrySetter.CurrentGeometry);
				return true;
			}
		}

		private class GeometrySetter : ShapeFileCursorSetter<BinaryLargeObject>
		{
			private BinaryReader binaryReader;
			private WKBGeometry geometry;
			private GeometryReader geometryReader;
			private PartialDataLoadReport loadReport;

			public GeometrySetter(DataRowReaderColumn column, BinaryReader binaryReader, GeometryReader geometryReader, PartialDataLoadReport loadReport)
				: base(column)
			{
				this.geometryReader = geometryReader;
				this.geometryReader.BinaryReader = binaryReader;
				this.binaryReader = binaryReader;
				this.loadReport = loadReport;
			}

			public WKBGeometry CurrentGeometry
			{
				get { return geometry; }
			}

			public override bool MoveNext()
			{
				// Each record starts with a big-endian record number and a content length; a
				// number below 1 is treated as corrupt data.
				var recordNumber = ReadIntBig(binaryReader);
				if (recordNumber < 1)
				{
					if (loadReport != null)
					{
						loadReport.AddWarning("Invalid record number found: " + recordNumber);
					}
					geometry = null;
					// Returning false makes MoveNextCore report no row, which stops reading at
					// this record.
					return false;
				}

				var recordLength = ReadIntBig(binaryReader);
				if (recordLength < 0)
				{
					if (loadReport != null)
					{
						loadReport.AddWarning("Invalid record length found: " + recordLength);
					}
					geometry = null;
					return false;
				}

				// The content length is counted in 16-bit words, so 10 words means 20 bytes for
				// the geometry reader.
				var g = geometryReader.Parse(recordLength*2);
				if (g == null)
				{
					// A record the reader cannot turn into a geometry gives a null value, but
					// reading continues with the next record.
					result.SetNullValue();
					geometry = null;
					return true;
				}

				geometry = WKBGeometry.Create(g);
				// CurrentGeometry is set before the derived setters run, which is why the geometry
				// setter must come first in the setter list.
				result.ValidValue = geometry.GetBinaryLargeObject();

				return true;
			}
		}

		private abstract class ShapeFileCursorSetter
		{
			public abstract bool MoveNext();
		}

		private abstract class ShapeFileCursorSetter<T> : ShapeFileCursorSetter
		{
			protected DataRowReaderColumn column;
			protected DataValue<T> result;

			protected ShapeFileCursorSetter(DataRowReaderColumn column)
			{
				this.column = column;
				// The cast needs a cursor made by DataValueCursor.CreateMutableCursor. Writing to
				// result changes the column's current value directly, so no copy step is needed
				// per row.
				result = ((MutableValueCursor<T>) column.Cursor).MutableDataValue;
			}
		}

		private enum ShapeFileCodepageCode : byte
		{
			/// <summary>
			/// Values are the language driver byte from the DBF header; zero maps to the caller's
			/// default encoding.
			/// </summary>
			OEM = 0,
			CP437 = 1,
			CP850 = 2,
			CP1252 = 3,
			ANSI = 87,
			CP737 = 106,
			CP852 = 100,
			CP857 = 107,
			CP861 = 103,
			CP865 = 102,
			/// <summary>
			/// Русский DOS
			/// </summary>
			CP866 = 101,
			/// <summary>
			/// Traditional Chinese (Taiwan, Hong Kong) 
			/// </summary>
			CP950 = 120,
			/// <summary>
			/// Simplified Chinese (Mainland China)
			/// </summary>
			CP936 = 122,
			/// <summary>
			/// Japanese (Shift Jis)
			/// </summary>
			CP932 = 123,
			CP1255 = 125,
			CP1256 = 126,
			/// <summary>
			/// Восточноевропейский Windows CP1250
			/// </summary>
			CP1250 = 200,
			/// <summary>
			/// Русский Windows CP1251
			/// </summary>
			CP1251 = 201,
			/// <summary>
			/// Windows CP1254
			/// </summary>
			CP1254 = 202,
			/// <summary>
			/// Греческий Windows CP1253
			/// </summary>
			CP1253 = 203
		}
	}
}
