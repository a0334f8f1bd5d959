/*
 * Creates data tables from shape files and reads a table's stored geometry type.
 * CreateMapDataTable pairs the given path with same-named .dbf and .prj files. GetShapeFileType
 * returns NullShape unless the data manager defines the MapChart.GeometryType table property, the
 * table has a value for it, and that value parses as a ShapeFileType.
 */
using System;
using System.IO;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	[DoNotUseOutsideAssembly]
	internal static class ShapeFile
	{
		internal static DataTable CreateMapDataTable(string filePath, DataManager dataManager)
		{
			var dbfPath = Path.ChangeExtension(filePath, "dbf");
			var prjPath = Path.ChangeExtension(filePath, "prj");

			DataSource dataSource = new ShapeFileDataSource(filePath, dbfPath, prjPath);

			var tableName = dataManager.Tables.CreateUniqueName(dataSource.DocumentTitle);
			return dataManager.Tables.Add(tableName, dataSource);
		}

		internal static ShapeFileType GetShapeFileType(DataTable featureTable)
		{
			if (featureTable.Context.GetAncestor<DataManager>().Properties.ContainsProperty(
					DataPropertyClass.Table, "MapChart.GeometryType")
				&& featureTable.Properties.HasPropertyValue("MapChart.GeometryType")
				&& Enum.TryParse(featureTable.Properties.GetProperty("MapChart.GeometryType").ToString(),
					out ShapeFileType shapeFileType))
			{
				return shapeFileType;
			}

			return ShapeFileType.NullShape;
		}
	}
}
