/*
 * Represents one column of a data source, located by catalog, schema and either a table or a table
 * alias. It converts between that location and the service's DataSourceElementPath. It can be
 * built from such a path, or from a parent table or table alias plus a service element, in which
 * case the location parts come from the parent. It becomes an information model column through
 * TryCreateElementReference, and building a default model for it directly throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using DataSourceElement = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElement;
using DataSourceElementPath = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElementPath;
using IMElement = Elteno.Dxp.Services.ZalviniaSoapServices.IMElement;

namespace Elteno.Dxp.Data.InformationModel
{
	[DoNotUseOutsideAssembly]
	internal sealed class DataSourceColumn : DataSourceIColumn
	{
		private readonly string catalog;

		private readonly string schema;

		private readonly string table;

		private readonly string tableAlias;

		/// <summary>
		/// Both table and tableAlias are copied from the path as given, whichever of them is set.
		/// </summary>
		public DataSourceColumn(DataSourceElementPath path)
			: base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.column, DataSourceItemType.DataSourceColumn, BuildPath(path))
		{
			catalog = path.catalog;
			schema = path.schema;
			table = path.table;
			tableAlias = path.tableAlias;
		}

		/// <summary>
		/// Only table is set here and tableAlias stays null; the alias constructor below does the
		/// reverse.
		/// </summary>
		public DataSourceColumn(DataSourceTable table, DataSourceElement element)
			: base(table.DataSourceId, table.DataSourceName, element, DataSourceItemType.DataSourceColumn, BuildPath(table, element))
		{
			catalog = table.Catalog;
			schema = table.Schema;
			this.table = table.Name;
		}

		public DataSourceColumn(DataSourceTableAlias tableAlias, DataSourceElement element)
			: base(tableAlias.DataSourceId, tableAlias.DataSourceName, element, DataSourceItemType.DataSourceColumn, BuildPath(tableAlias, element))
		{
			catalog = tableAlias.Catalog;
			schema = tableAlias.Schema;
			this.tableAlias = tableAlias.Name;
		}

		private static string BuildPath(DataSourceElementPath path)
		{
			var pathBuilder = new StringBuilder();
			// Catalog and schema are skipped when null. For catalog "C", no schema, table "T" and
			// column "X", the path is PathSeparator C PathSeparator T PathSeparator X.
			if (path.catalog != null)
			{
				pathBuilder.Append(PathSeparator + path.catalog);
			}

			if (path.schema != null)
			{
				pathBuilder.Append(PathSeparator + path.schema);
			}

			// The table name takes precedence over the alias when both are set.
			pathBuilder.Append(PathSeparator + (path.table ?? path.tableAlias));
			pathBuilder.Append(PathSeparator + path.column);
			return pathBuilder.ToString();
		}

		private static string BuildPath(DataSourceItem parent, DataSourceElement element)
		{
			// A child's path is the parent's relative path plus this column's label name.
			return parent.RelativePath + PathSeparator + element.label.name;
		}

		public override DataSourceElementPath ToDataSourceElementPath()
		{
			var retval = ToParentDataSourceElementPath();
			retval.column = Name;
			return retval;
		}

		public override DataSourceElementPath ToParentDataSourceElementPath()
		{
			return new DataSourceElementPath
			{
				dataSourceId = GuidConverter.Convert(DataSourceId),
				dataSourceName = DataSourceName,
				catalog = catalog,
				schema = schema,
				table = table,
				tableAlias = tableAlias
			};
		}

		protected override string BuildSearchExpression()
		{
			var retval = new StringBuilder();
			AddDataSourceDependency(retval);
			AddToSearchExpression(retval, SearchTermCatalog, catalog);
			AddToSearchExpression(retval, SearchTermSchema, schema);
			// Only the table name is added to the search expression; tableAlias is not part of it.
			AddToSearchExpression(retval, SearchTermTable, table);
			AddToSearchExpression(retval, SearchTermColumn, Name);
			return retval.ToString();
		}

		internal override bool CanCreateElementReference
		{
			get { return true; }
		}

		internal override bool TryCreateElementReference(Guid parentId, InternalInformationModelManager manager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy, out ElementReference elementReference)
		{
			InformationModelElement element;
			// The manager resolves name conflicts according to conflictStrategy and calls the
			// factory with the final name and id. The new column's calculation is built from this
			// column, with a null filter, no aggregations and drillable false.
			if (!manager.TryAddElementWithNameResolution(
				Name,
				(name, id) => new ColumnElement(new SourceColumnExpression(this), null, new List<SourceColumnExpression>(), DataTypes.ConvertToColumnElementDataType(DataType), false, id, name, settings.Description, properties, parentId),
				false, conflictStrategy,
				out element))
			{
				// On failure the out reference is null and the caller gets false, with no element
				// added.
				elementReference = null;
				return false;
			}

			elementReference = new ElementReference(element.Id);
			return true;
		}

		protected override void CreateDefaultModelCore(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
		{
			throw new InvalidOperationException("DataSourceColumns should only be default created through TryCreateElementReference");
		}
	}
}
