/*
 * Turns a GeoJSON stream into rows for a map chart table. The constructor finds the root "type"
 * and samples up to 100 features to discover property columns and guess their data types, then
 * builds one setter per column. MoveNextCore produces each row by running the setters in array
 * order. The FeatureSetter goes first: it deserializes the next JSON object and keeps its geometry
 * and properties, which the property setters and the bounding-box and center setters then read.
 * Reset rewinds the shared stream, builds a fresh JsonTextReader, moves it to the first feature
 * for feature collections, and hands the new reader to the FeatureSetter.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoJson
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Interfaces;
    using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model;
    using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Model.Geometries;
    using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson.Types;
    using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    /// <summary>
    /// Contains all the geo data from file to be read and set as rows for the mapchart row table representation.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class GeoJsonFileDataRowReader : DataRowReader
    {
        /// <summary>
        /// Columns in output order: geometry first, then one column per discovered property, then
        /// XMin, XMax, YMin, YMax, XCenter and YCenter.
        /// </summary>
        private readonly List<DataRowReaderColumn> readerColumns;
        /// <summary>
        /// Setters run in this order for each row. The FeatureSetter is at index 0, so the current
        /// feature is read before any setter that depends on it.
        /// </summary>
        private readonly GeoJsonFileCursorSetter[] setters;
        /// <summary>
        /// Returned as is by GetResultPropertiesCore; nothing in this class sets anything on it.
        /// </summary>
        private readonly ResultProperties resultProperties;
        /// <summary>
        /// Shared by every JsonTextReader this class creates; ResetCore rewinds it instead of
        /// opening a new one.
        /// </summary>
        private readonly StreamReader geoJsonStreamReader;
        /// <summary>
        /// Replaced on each reset because a JsonTextReader cannot be rewound. The FeatureSetter
        /// holds its own reference, which ResetCore updates.
        /// </summary>
        private JsonReader dataRowReader;
        /// <summary>
        /// Set once by FindGeoJsonRootType from the root object's "type" value. It decides whether
        /// to seek to "features" and which model the FeatureSetter deserializes.
        /// </summary>
        private GeoJsonType rootGeoJsonType;
        /// <summary>
        /// Initializes a new instance of the <see cref="GeoJsonFileDataRowReader"/> class.
        /// </summary>
        /// <param name="geoJsonFileStream">The geo json file stream.</param>
        /// <param name="origin">The origin of the data.</param>
        public GeoJsonFileDataRowReader(Stream geoJsonFileStream, DataOrigin origin)
        {
            this.resultProperties = new ResultProperties();
            // Wrapped with SeekableStream.MakeSeekable because ResetCore seeks the base stream
            // back to position zero.
            this.geoJsonStreamReader = new StreamReader(SeekableStream.MakeSeekable(geoJsonFileStream, "sst"));
            this.dataRowReader = new JsonTextReader(this.geoJsonStreamReader);
            // The type search consumes tokens from the reader, so Reset below rewinds before
            // sampling.
            if (!this.FindGeoJsonRootType())
            {
                throw new ImportException("Type property is not present in geojson file.");
            }

            // For a FeatureCollection this leaves the reader on the start of the "features" array;
            // otherwise it is at the beginning of the file. Setters are still null here, so
            // ResetCore returns before touching any FeatureSetter.
            this.Reset();
            var columnList = new List<string>();
            JsonSerializer serializer = new JsonSerializer();
            var features = new List<GeoJsonFeature>();
            // Only feature roots carry properties. For bare geometry roots columnList stays empty,
            // and the table gets the geometry and localization columns only.
            if (this.rootGeoJsonType == GeoJsonType.Feature || this.rootGeoJsonType == GeoJsonType.FeatureCollection)
            {
                // Each Read lands on the next feature's StartObject and Deserialize consumes the
                // whole object. The loop ends at the array's EndArray, at end of input, or once
                // 100 features with properties are sampled. A single Feature root is itself the
                // one sample. Properties that appear only after the sample never become columns.
                while (this.dataRowReader.Read() && this.dataRowReader.TokenType == JsonToken.StartObject && features.Count < 100)
                {
                    GeoJsonFeature feature = serializer.Deserialize<GeoJsonFeature>(this.dataRowReader);
                    // Features without properties are read but neither counted toward the limit
                    // nor used for type guessing.
                    if (feature.Properties != null)
                    {
                        features.Add(feature);
                        foreach (var value in feature.Properties.Select(entry => entry.Key))
                        {
                            // Keeps first-seen order and drops duplicates; for example, features
                            // {a,b} then {b,c} give columns a, b, c.
                            if (!columnList.Contains(value))
                            {
                                columnList.Add(value);
                            }
                        }
                    }
                }

                // Rewinds again so that row reading starts at the first feature, not after the
                // sample.
                this.Reset();
            }

            this.readerColumns = new List<DataRowReaderColumn>();
            // The localization columns are created here but added to readerColumns only after the
            // property columns, which keeps the column order.
            DataRowReaderColumn geometryRowReaderColumn = CreateRowReaderColumn(MapDataSourceColumn.Geometry, origin);
            this.readerColumns.Add(geometryRowReaderColumn);
            DataRowReaderColumn xMinRowReaderCursor = CreateRowReaderColumn(MapDataSourceColumn.XMin, origin);
            DataRowReaderColumn xMaxRowReaderCursor = CreateRowReaderColumn(MapDataSourceColumn.XMax, origin);
            DataRowReaderColumn yMinRowReaderCursor = CreateRowReaderColumn(MapDataSourceColumn.YMin, origin);
            DataRowReaderColumn yMaxRowReaderCursor = CreateRowReaderColumn(MapDataSourceColumn.YMax, origin);
            DataRowReaderColumn xCenterRowReaderCursor = CreateRowReaderColumn(MapDataSourceColumn.XCenter, origin);
            DataRowReaderColumn yCenterRowReaderCursor = CreateRowReaderColumn(MapDataSourceColumn.YCenter, origin);

            var columnSetters = new List<GeoJsonFileCursorSetter>();
            // Must be the first setter: the property and localization setters read its
            // CurrentGeometry and Properties, which it updates in its own MoveNext.
            FeatureSetter geometrySetter = new FeatureSetter(geometryRowReaderColumn, this.dataRowReader, this.rootGeoJsonType);
            columnSetters.Add(geometrySetter);
            foreach (var columnValue in columnList)
            {
                // columnList is non-empty only when some sampled feature had properties, so
                // features holds at least one element here.
                DataType columnDataType = GuessColumnType(features, columnValue);
                // Property columns get a mutable cursor of the guessed type and an origin with an
                // empty external id, unlike the fixed map columns.
                DataRowReaderColumn propertyRowReaderColumn = new DataRowReaderColumn(columnValue, columnDataType, new DataColumnProperties(), DataValueCursor.CreateMutableCursor(columnDataType), ColumnOrigin.SourceColumn(columnValue, String.Empty, origin));
                this.readerColumns.Add(propertyRowReaderColumn);
                // The generic argument must match the cursor's data type, because
                // GeoJsonFileCursorSetter<T> casts the column cursor to MutableValueCursor<T>.
                if (columnDataType == DataType.String)
                {
                    columnSetters.Add(new PropertySetter<string>(propertyRowReaderColumn, geometrySetter));
                }
                else if (columnDataType == DataType.Real)
                {
                    columnSetters.Add(new PropertySetter<double>(propertyRowReaderColumn, geometrySetter));
                }
                else if (columnDataType == DataType.DateTime)
                {
                    columnSetters.Add(new PropertySetter<DateTime>(propertyRowReaderColumn, geometrySetter));
                }
                else if (columnDataType == DataType.Boolean)
                {
                    columnSetters.Add(new PropertySetter<bool>(propertyRowReaderColumn, geometrySetter));
                }
                else if (columnDataType == DataType.LongInteger)
                {
                    columnSetters.Add(new PropertySetter<long>(propertyRowReaderColumn, geometrySetter));
                }
                else
                {
                    throw new ImportException("Data type not supported!");
                }
            }

            // Each localization setter reads one number from the FeatureSetter's current WKB
            // geometry: the low or high end of the bounding box on X or Y, or a coordinate of the
            // center point.
            columnSetters.Add(new GeometryLocalizationSetter(xMinRowReaderCursor, geometrySetter, geometry => geometry.BoundingBox.X.Low));
            columnSetters.Add(new GeometryLocalizationSetter(xMaxRowReaderCursor, geometrySetter, geometry => geometry.BoundingBox.X.High));
            columnSetters.Add(new GeometryLocalizationSetter(yMinRowReaderCursor, geometrySetter, geometry => geometry.BoundingBox.Y.Low));
            columnSetters.Add(new GeometryLocalizationSetter(yMaxRowReaderCursor, geometrySetter, geometry => geometry.BoundingBox.Y.High));
            columnSetters.Add(new GeometryLocalizationSetter(xCenterRowReaderCursor, geometrySetter, geometry => geometry.CenterPoint.X));
            columnSetters.Add(new GeometryLocalizationSetter(yCenterRowReaderCursor, geometrySetter, geometry => geometry.CenterPoint.Y));
            this.readerColumns.Add(xMinRowReaderCursor);
            this.readerColumns.Add(xMaxRowReaderCursor);
            this.readerColumns.Add(yMinRowReaderCursor);
            this.readerColumns.Add(yMaxRowReaderCursor);
            this.readerColumns.Add(xCenterRowReaderCursor);
            this.readerColumns.Add(yCenterRowReaderCursor);
            // Setter order is now geometry, then properties, then the six localization setters.
            this.setters = columnSetters.ToArray();
        }

        /// <inheritdoc />
        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            // Returns the list itself, in the order the constructor built.
            return this.readerColumns;
        }

        /// <inheritdoc />
        protected override ResultProperties GetResultPropertiesCore()
        {
            return this.resultProperties;
        }

        /// <inheritdoc />
        protected override bool MoveNextCore()
        {
            // Aggregate calls the setters in array order. The non-short-circuit & makes every
            // setter run even after one returns false. Only the FeatureSetter ever returns false,
            // at end of data; the others always return true after writing their value.
            return this.setters.Aggregate(true, (current, t) => current & t.MoveNext());
        }

        /// <inheritdoc />
        protected override void ResetCore()
        {
            // StreamReader keeps already decoded characters in its buffer. They must be discarded,
            // or the new reader would continue from stale text instead of the start.
            this.geoJsonStreamReader.DiscardBufferedData();
            this.geoJsonStreamReader.BaseStream.Seek(0, SeekOrigin.Begin);
            // Keeps the old reader from closing the shared StreamReader if it is closed.
            this.dataRowReader.CloseInput = false;
            this.dataRowReader = new JsonTextReader(this.geoJsonStreamReader);
            // A Feature root or bare geometry root is read from the first token, so no seeking is
            // needed.
            if (this.rootGeoJsonType == GeoJsonType.FeatureCollection)
            {
                this.SeekToFirstFeature();
            }

            // setters is null only during the constructor's own Reset calls. Afterwards the
            // FeatureSetter is handed the new reader, since it keeps its own reference and would
            // otherwise continue on the old one.
            if (this.setters == null)
            {
                return;
            }

            (this.setters.FirstOrDefault(s => s is FeatureSetter) as FeatureSetter)?.UpdateDataRowReader(this.dataRowReader);
        }

        internal override void DisableReset()
        {
            base.DisableReset();
            // Turns off seeking on the wrapped stream along with the base class's reset support.
            SeekableStream.DisableSeek(this.geoJsonStreamReader.BaseStream);
        }

        private bool FindGeoJsonRootType()
        {
            // Walks the root object's tokens only. Anything at depth 2 or more, such as the
            // contents of "features" or "geometry", is skipped, so a nested "type" is never
            // matched.
            while (this.dataRowReader.Read())
            {
                if (this.dataRowReader.Depth > 1)
                {
                    this.dataRowReader.Skip();
                    continue;
                }

                // A property name token carries the name in Value, so this matches the root's
                // "type" key.
                if (this.dataRowReader.Value != null && this.dataRowReader.Value.ToString() == "type")
                {
                    this.dataRowReader.Read();
                    // Parsing ignores case, so "featurecollection" and "FeatureCollection" both
                    // match. A value that is not a GeoJsonType name aborts the import.
                    if (Enum.TryParse(this.dataRowReader.Value.ToString(), true, out GeoJsonType geoJsonType))
                    {
                        this.rootGeoJsonType = geoJsonType;
                    }
                    else
                    {
                        throw new ImportException("The imported geojson file does not contains a valid geojson type.");
                    }

                    return true;
                }
            }

            // Returning false makes the constructor throw, for example on an empty file or a root
            // without "type".
            return false;
        }

        private void SeekToFirstFeature()
        {
            // Uses the same depth rule as FindGeoJsonRootType, so only the root-level "features"
            // key is found.
            while (this.dataRowReader.Read())
            {
                if (this.dataRowReader.Depth > 1)
                {
                    this.dataRowReader.Skip();
                    continue;
                }

                if (this.dataRowReader.Value != null && this.dataRowReader.Value.ToString() == "features")
                {
                    // Moves onto the StartArray, so the next Read in the sampling loop or in
                    // FeatureSetter.MoveNext lands on the first feature object. If "features" is
                    // missing, the loop runs to end of input and no rows follow.
                    this.dataRowReader.Read();
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one of the fixed map columns. Name and data type come from the
        /// MapDataSourceColumn, and the "MapChart.ColumnTypeId" property tags the column with that
        /// name.
        /// </summary>
        private static DataRowReaderColumn CreateRowReaderColumn(MapDataSourceColumn column, DataOrigin origin)
        {
            DataColumnProperties properties = new DataColumnProperties();
            properties.SetProperty("MapChart.ColumnTypeId", column.Name);
            if (column.Name == MapDataSourceColumn.Geometry.Name)
            {
                // Marks the geometry column's blobs as well-known binary, which matches the
                // BinaryLargeObject the FeatureSetter writes.
                properties.ContentType = "application/x-wkb";
            }

            return new DataRowReaderColumn(column.Name, column.DataType, properties, DataValueCursor.CreateMutableCursor(column.DataType), ColumnOrigin.SourceColumn(column.Name, ColumnOrigin.TryGetExternalId(properties), origin));
        }

        /// <summary>
        /// Starts from the type of the first sampled feature's value and folds in the others. If
        /// the current type casts without loss of range to the new one, the new one is taken; if
        /// neither casts to the other, the result is String and the scan stops. A missing or null
        /// first value starts the fold from String. Example: values 3 then 2.5 give LongInteger
        /// then Real, and the column becomes Real if LongInteger casts to Real without loss.
        /// </summary>
        private static DataType GuessColumnType(IEnumerable<GeoJsonFeature> features, string columnName)
        {
            GeoJsonFeature[] propertyFeatures = features.ToArray();
            object obj = null;
            if (propertyFeatures[0].Properties.ContainsKey(columnName))
            {
                obj = propertyFeatures[0].Properties[columnName];
            }

            DataType dataType = ConvertJsonDataTypeToDataType(obj);
            // Starts at 1 because the first feature already seeded dataType; later features
            // lacking the property are skipped.
            for (int i = 1; i < propertyFeatures.Length; i++)
            {
                if (!propertyFeatures[i].Properties.ContainsKey(columnName))
                {
                    continue;
                }

                obj = propertyFeatures[i].Properties[columnName];
                DataType guessedDataType = ConvertJsonDataTypeToDataType(obj);
                if (dataType.CastsWithoutLossOfRange.Contains(guessedDataType))
                {
                    dataType = guessedDataType;
                }
                else if (!guessedDataType.CastsWithoutLossOfRange.Contains(dataType))
                {
                    dataType = DataType.String;
                    break;
                }
            }

            return dataType;
        }

        /// <summary>
        /// Json.NET yields long for integers and double for other numbers when the target is
        /// object. A string that parses as a date and time in the invariant culture maps to
        /// DateTime; anything unmatched, null included, maps to String.
        /// </summary>
        private static DataType ConvertJsonDataTypeToDataType(object obj)
        {
            switch (obj)
            {
                case string _:
                    if (!DateTime.TryParse(obj.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                    {
                        return DataType.String;
                    }

                    return DataType.DateTime;

                case bool _:
                    return DataType.Boolean;

                case double _:
                    return DataType.Real;

                case long _:
                    return DataType.LongInteger;

                default:
                    return DataType.String;
            }
        }

        /// <summary>
        /// Fills one of the six localization columns from the FeatureSetter's current geometry, or
        /// null when the row has none. It always returns true, so it never ends the rows.
        /// </summary>
        private class GeometryLocalizationSetter : GeoJsonFileCursorSetter<double>
        {
            private readonly GeometryLocalizationValue getLocalizationValue;
            private readonly FeatureSetter featureSetter;
            public GeometryLocalizationSetter(DataRowReaderColumn column, FeatureSetter featureSetter, GeometryLocalizationValue getLocalizationValue)
                : base(column)
            {
                this.featureSetter = featureSetter;
                this.getLocalizationValue = getLocalizationValue;
            }

            public override bool MoveNext()
            {
                if (this.featureSetter.CurrentGeometry == null)
                {
                    this.Result.SetNullValue();
                    return true;
                }

                // The delegate picks the number, for example geometry.BoundingBox.X.Low for XMin.
                this.Result.ValidValue = this.getLocalizationValue(this.featureSetter.CurrentGeometry);
                return true;
            }
        }

        /// <summary>
        /// Fills one property column from the FeatureSetter's current Properties and converts the
        /// raw JSON value to the column's type. Values that cannot be converted become null instead
        /// of failing the row.
        /// </summary>
        private class PropertySetter<T> : GeoJsonFileCursorSetter<T>
        {
            private readonly DataRowReaderColumn column;
            private readonly FeatureSetter featureSetter;

            public PropertySetter(DataRowReaderColumn column, FeatureSetter featureSetter)
                : base(column)
            {
                this.column = column;
                this.featureSetter = featureSetter;
            }

            public override bool MoveNext()
            {
                // Properties is null when the current feature has no properties, so the column
                // is null then.
                if (this.featureSetter.Properties == null)
                {
                    this.Result.SetNullValue();
                    return true;
                }

                // A key missing from this feature leaves value null, so the cell is null.
                this.featureSetter.Properties.TryGetValue(this.column.Name, out object value);
                if (value == null)
                {
                    this.Result.SetNullValue();
                    return true;
                }

                if (this.Cursor.DataType == DataType.DateTime)
                {
                    // Parses the value's text with the invariant culture; text that does not parse
                    // gives null.
                    if (DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTimeValue))
                    {
                        this.Result.SetBoxedValue(dateTimeValue);
                    }
                    else
                    {
                        this.Result.SetNullValue();
                    }
                }
                else if (this.Cursor.DataType == DataType.String)
                {
                    // Strings, including empty ones, are stored as they are. Other values such as
                    // 12 or true are stored as their text, and only an empty text becomes null.
                    if (value is string)
                    {
                        this.Result.SetBoxedValue(value);
                    }
                    else
                    {
                        string stringValue = value.ToString();
                        if (!String.IsNullOrEmpty(stringValue))
                        {
                            this.Result.SetBoxedValue(stringValue);
                        }
                        else
                        {
                            this.Result.SetNullValue();
                        }
                    }
                }
                else if (this.Cursor.DataType == DataType.LongInteger)
                {
                    // Integers from Json.NET arrive as long and are stored directly. Other values
                    // are parsed with NumberStyles.None, which allows digits only: "42" gives 42,
                    // while "-42", " 42" or "4.2" give null.
                    if (value is long)
                    {
                        this.Result.SetBoxedValue(value);
                    }
                    else if (long.TryParse(value.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out long longValue))
                    {
                        this.Result.SetBoxedValue(longValue);
                    }
                    else
                    {
                        this.Result.SetNullValue();
                    }
                }
                else if (this.Cursor.DataType == DataType.Real)
                {
                    // NumberStyles.Any accepts signs, decimals, exponents, thousands separators
                    // and currency symbols in the invariant culture. For example, "1,234.5" gives
                    // 1234.5, and a long 7 from the JSON gives 7.0 through its text.
                    if (value is double)
                    {
                        this.Result.SetBoxedValue(value);
                    }
                    else if (double.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue))
                    {
                        this.Result.SetBoxedValue(doubleValue);
                    }
                    else
                    {
                        this.Result.SetNullValue();
                    }
                }
                else if (this.Cursor.DataType == DataType.Boolean)
                {
                    // bool.TryParse accepts "true" or "false" in any case, with surrounding
                    // whitespace allowed; anything else, such as "yes" or 1, gives null.
                    if (value is bool)
                    {
                        this.Result.SetBoxedValue(value);
                    }
                    else if (bool.TryParse(value.ToString(), out bool boolValue))
                    {
                        this.Result.SetBoxedValue(boolValue);
                    }
                    else
                    {
                        this.Result.SetNullValue();
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the next JSON object and writes its geometry as a WKB blob. It is the only setter
        /// that moves through the input; the others copy from its CurrentGeometry and Properties.
        /// It returns false when no further object starts, which ends the rows.
        /// </summary>
        private class FeatureSetter : GeoJsonFileCursorSetter<BinaryLargeObject>
        {
            private JsonReader dataRowReader;
            /// <summary>
            /// Index of the next geometry to emit from currentGeometryCollection.
            /// </summary>
            private int geometryCollectionCurrentRow;
            /// <summary>
            /// Non-null while a GeometryCollection is being emitted one geometry per row; while it
            /// is set, MoveNext reads nothing from the JSON.
            /// </summary>
            private GeoJsonGeometryCollectionObject currentGeometryCollection;
            /// <summary>
            /// The current object's "bbox" when it has exactly four numbers, otherwise null. It is
            /// passed to the multi-geometry and polygon constructors and kept for every geometry of
            /// a collection.
            /// </summary>
            private BoundingBox boundingBox;
            private readonly GeoJsonType rootGeoJsonType;

            public FeatureSetter(DataRowReaderColumn column, JsonReader dataRowReader, GeoJsonType rootGeoJsonType) : base(column)
            {
                this.dataRowReader = dataRowReader;
                this.geometryCollectionCurrentRow = 0;
                this.rootGeoJsonType = rootGeoJsonType;
            }

            public WKBGeometry CurrentGeometry { get; private set; }
            public Dictionary<string, object> Properties { get; private set; }

            /// <summary>
            /// Called by ResetCore with the fresh reader. Clearing the collection state makes the
            /// next MoveNext read from the new reader instead of resuming a half-emitted
            /// collection.
            /// </summary>
            public void UpdateDataRowReader(JsonReader dataRowReader)
            {
                this.dataRowReader = dataRowReader;
                this.currentGeometryCollection = null;
                this.geometryCollectionCurrentRow = 0;
            }

            public override bool MoveNext()
            {
                GeoJsonObject geoJsonObject = this.currentGeometryCollection;
                if (geoJsonObject == null)
                {
                    // The reader sits just before the next object, so any other token, such as the
                    // EndArray closing "features", or end of input means no more rows.
                    if (!this.dataRowReader.Read() || this.dataRowReader.TokenType != JsonToken.StartObject)
                    {
                        return false;
                    }

                    // Deserialize consumes the whole object and leaves the reader on its
                    // EndObject, so the next Read reaches the following object.
                    geoJsonObject = this.DeserializeGeoJsonObject(this.dataRowReader);
                    this.boundingBox = geoJsonObject.BoundingBox != null && geoJsonObject.BoundingBox.Length == 4 ? new BoundingBox(geoJsonObject.BoundingBox[0], geoJsonObject.BoundingBox[1], geoJsonObject.BoundingBox[2], geoJsonObject.BoundingBox[3]) : null;
                }

                Geometry geometry = null;
                if (geoJsonObject is GeoJsonGeometryCollectionObject geometryCollectionObject)
                {
                    // After the last geometry, the state is cleared so a later call reads the next
                    // token from the JSON. Example with two geometries: calls one and two emit
                    // geometries 0 and 1, and call three clears the state.
                    if (this.geometryCollectionCurrentRow == geometryCollectionObject.Geometries.Count)
                    {
                        this.geometryCollectionCurrentRow = 0;
                        this.currentGeometryCollection = null;
                    }
                    else
                    {
                        geometry = this.CreateGeometry(geometryCollectionObject.Geometries[this.geometryCollectionCurrentRow++]);
                        // Keeps the collection so the next call continues at the next index
                        // instead of reading JSON.
                        this.currentGeometryCollection = geometryCollectionObject;
                    }
                }
                else if (geoJsonObject is GeoJsonFeature feature)
                {
                    if (feature.Geometry != null)
                    {
                        geometry = this.CreateGeometry(feature.Geometry);
                    }

                    // A feature without properties clears the previous feature's values.
                    if (feature.Properties != null)
                    {
                        // PropertySetters run after this setter in the same row, so they see this
                        // feature's dictionary.
                        this.Properties = feature.Properties;
                    }
                    else
                    {
                        this.Properties = null;
                    }
                }
                else if (geoJsonObject is IGeoJsonGeometryObject<object> geoJsonGeometry)
                {
                    // A bare geometry root such as Point or Polygon is a single object, so it
                    // yields one row.
                    geometry = this.CreateGeometry(geoJsonGeometry);
                }

                // A feature with a null geometry still yields a row, with null geometry and null
                // localization values; its properties are still filled.
                if (geometry == null)
                {
                    this.Result.SetNullValue();
                    this.CurrentGeometry = null;
                    return true;
                }

                // CurrentGeometry is assigned before the null check, so the localization setters
                // see the same value, null included.
                this.CurrentGeometry = WKBGeometry.Create(geometry);
                WKBGeometry wkbGeometry = this.CurrentGeometry;
                if (wkbGeometry == null)
                {
                    this.Result.SetNullValue();
                    return true;
                }

                this.Result.ValidValue = wkbGeometry.GetBinaryLargeObject();
                return true;
            }

            /// <summary>
            /// Chooses the model from the root type, not from each object's own "type", so every
            /// element of a FeatureCollection is read as a GeoJsonFeature.
            /// </summary>
            private GeoJsonObject DeserializeGeoJsonObject(JsonReader geoJsonReader)
            {
                var serializer = new JsonSerializer();
                switch (this.rootGeoJsonType)
                {
                    case GeoJsonType.Feature:
                    case GeoJsonType.FeatureCollection:
                        return serializer.Deserialize<GeoJsonFeature>(geoJsonReader);
                    case GeoJsonType.Point:
                        return serializer.Deserialize<GeoJsonPointObject>(geoJsonReader);
                    case GeoJsonType.MultiPoint:
                        return serializer.Deserialize<GeoJsonMultiPointObject>(geoJsonReader);
                    case GeoJsonType.LineString:
                        return serializer.Deserialize<GeoJsonLineStringObject>(geoJsonReader);
                    case GeoJsonType.MultiLineString:
                        return serializer.Deserialize<GeoJsonMultiLineStringObject>(geoJsonReader);
                    case GeoJsonType.Polygon:
                        return serializer.Deserialize<GeoJsonPolygonObject>(geoJsonReader);
                    case GeoJsonType.MultiPolygon:
                        return serializer.Deserialize<GeoJsonMultiPolygonObject>(geoJsonReader);
                    case GeoJsonType.GeometryCollection:
                        return serializer.Deserialize<GeoJsonGeometryCollectionObject>(geoJsonReader);
                    default: return null;
                }
            }

            /// <summary>
            /// Switches on the geometry's own Type and casts to the coordinate shape of its model.
            /// An unlisted type, such as GeometryCollection, gives null and so a null geometry.
            /// </summary>
            private Geometry CreateGeometry(IGeoJsonGeometryObject<object> geoJsonGeometry)
            {
                switch (geoJsonGeometry.Type)
                {
                    case GeoJsonType.Point:
                        var position = (IGeoJsonGeometryObject<IGeoJsonPosition>)geoJsonGeometry;
                        // GeoJSON positions list longitude first, so longitude becomes X and
                        // latitude becomes Y.
                        return new PointGeometry(position.Coordinates.Longitude, position.Coordinates.Latitude);
                    case GeoJsonType.MultiPoint:
                        var pointArray = (IGeoJsonGeometryObject<IEnumerable<PointGeometry>>)geoJsonGeometry;
                        return new MultiPointGeometry(pointArray.Coordinates, this.boundingBox);
                    case GeoJsonType.LineString:
                        var linePositions = (IGeoJsonGeometryObject<Pair<double, double>[]>)geoJsonGeometry;
                        return new LineGeometry(linePositions.Coordinates);
                    case GeoJsonType.MultiLineString:
                        var linePositionList = (IGeoJsonGeometryObject<IList<LineGeometry>>)geoJsonGeometry;
                        return new PolyLineGeometry(linePositionList.Coordinates, this.boundingBox);
                    case GeoJsonType.Polygon:
                        var polygonPath = (IGeoJsonGeometryObject<List<Pair<double, double>[]>>)geoJsonGeometry;
                        return new PolygonGeometry(polygonPath.Coordinates, this.boundingBox);
                    case GeoJsonType.MultiPolygon:
                        var polygonLinearRings = (IGeoJsonGeometryObject<IList<List<Pair<double, double>[]>>>)geoJsonGeometry;
                        return new MultiPolygonGeometry(polygonLinearRings.Coordinates.ToList(), this.boundingBox);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Picks one number out of a WKB geometry for a GeometryLocalizationSetter.
        /// </summary>
        private delegate double GeometryLocalizationValue(WKBGeometry geometry);

        /// <summary>
        /// The non-generic base lets setters of different value types share one array, so
        /// MoveNextCore can call MoveNext on each. MoveNext returns whether a row was produced.
        /// </summary>
        private abstract class GeoJsonFileCursorSetter
        {
            public abstract bool MoveNext();
        }

        /// <summary>
        /// Sets the value for a contained data value and cursor.
        /// </summary>
        /// <typeparam name="T">The data value type.</typeparam>
        private abstract class GeoJsonFileCursorSetter<T> : GeoJsonFileCursorSetter
        {
            internal readonly DataValue<T> Result;
            internal readonly DataValueCursor Cursor;

            /// <summary>Initializes a new instance of the <see cref="GeoJsonFileCursorSetter{T}"/> class.</summary>
            /// <param name="column">The column.</param>
            protected GeoJsonFileCursorSetter(DataRowReaderColumn column)
            {
                // The cast requires the column's cursor to be a MutableValueCursor<T>. That is why
                // the constructor picks T from the same data type the cursor was created with.
                this.Result = ((MutableValueCursor<T>)column.Cursor).MutableDataValue;
                this.Cursor = column.Cursor;
            }
        }
    }
}
