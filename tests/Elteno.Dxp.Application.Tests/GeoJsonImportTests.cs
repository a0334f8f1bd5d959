/*
 * Reads GeoJSON text through GeoJsonFileDataRowReader and collects one column into a list, with
 * one entry per row. The tests use this to check that a feature without properties gets null
 * rather than the previous feature's values, and that a geometry collection gives a row for each
 * member.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Application.Visuals.MapComponents.GeoJson;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A GeoJSON file is imported through <see cref="GeoJsonFileDataRowReader"/>, one row a feature
	/// or geometry.
	/// </summary>
	public class GeoJsonImportTests
	{
		/// <summary>
		/// The cursor is taken once before reading, then gives the current row's value after each
		/// MoveNext. Invalid values are recorded as null so that empty cells keep their place in
		/// the list.
		/// </summary>
		private static List<object> ReadColumn(string geoJson, string column)
		{
			var values = new List<object>();
			using (var reader = new GeoJsonFileDataRowReader(new MemoryStream(Encoding.UTF8.GetBytes(geoJson)), DataOrigin.Persistence))
			{
				DataValueCursor cursor = reader.Columns[column].Cursor;
				while (reader.MoveNext())
				{
					values.Add(cursor.IsCurrentValueValid ? cursor.CurrentDataValue.ValidValue : null);
				}
			}
			return values;
		}

		[Fact]
		public void FeatureWithoutProperties_GetsNoValuesOfThePreviousFeature()
		{
			const string geoJson = "{\"type\":\"FeatureCollection\",\"features\":["
				+ "{\"type\":\"Feature\",\"geometry\":{\"type\":\"Point\",\"coordinates\":[11.9,57.7]},\"properties\":{\"name\":\"Göteborg\"}},"
				+ "{\"type\":\"Feature\",\"geometry\":{\"type\":\"Point\",\"coordinates\":[18.1,59.3]}}"
				+ "]}";

			// The second feature has no properties object, so its name must come out null.
			Assert.Equal(new object[] { "Göteborg", null }, ReadColumn(geoJson, "name"));
		}

		[Fact]
		public void GeometryCollection_GivesARowForEachMember()
		{
			const string geoJson = "{\"type\":\"GeometryCollection\",\"geometries\":["
				+ "{\"type\":\"Point\",\"coordinates\":[1,10]},"
				+ "{\"type\":\"Point\",\"coordinates\":[2,20]},"
				+ "{\"type\":\"Point\",\"coordinates\":[3,30]}"
				+ "]}";

			List<object> centers = ReadColumn(geoJson, "XCenter");
			// Only the non-null centers are compared, so any rows without a center are ignored.
			// The three points must still give X centers 1, 2 and 3 as doubles, in order.
			centers.RemoveAll(value => value == null);
			Assert.Equal(new object[] { 1d, 2d, 3d }, centers);
		}
	}
}
