/*
 * Models one node of a data source's tree (catalog, schema, table, table alias, column, procedure
 * or procedure column), plus the public path type used to address one. Each item keeps two paths
 * built from the same relative path: Path starts with the data source id and DisplayPath with its
 * name. Its search expression is fixed once, in the constructor, by the subclass. Static Create
 * overloads pick the concrete subclass from a service element, from a parent item plus an element,
 * or from an element path. CreateDefaultModel wraps the subclass's model building in a progress
 * subtask and checks for cancellation after it.
 */
using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using System.Text;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Represents a data source item
	/// </summary>
	internal abstract class DataSourceItem
	{
		#region Private

		private readonly Guid dataSourceId;
		private readonly string dataSourceName;
		private readonly string name; // the local part of the path
		private readonly DataSourceItemType itemType;
		private readonly string path; // the absolute path, including the data source (e.g. /28c923e6-436e-4abe-a1cd-2b69c97f06ac/TestCatalog/TestSchema/AD_ACCTS)
		private readonly string relativePath;
		/// <summary>
		/// Fixed at construction from the name passed then; BuildDisplayPath gives the same form
		/// for another name.
		/// </summary>
		private readonly string displayPath;
		/// <summary>
		/// Path, DisplayPath, Parentpath and BuildDisplayPath all use this single slash.
		/// </summary>
		private const string pathSeparator = "/";
		/// <summary>
		/// The only mutable field. It is set by the element constructor or through
		/// AttributesAreLoaded, and checked by VerifyLoaded.
		/// </summary>
		private bool attributesAreLoaded;
		private readonly string searchExpression;

		#endregion

		#region Constructor

		/// <summary>
		/// Items built from names alone start unloaded, so VerifyLoaded throws until the flag is
		/// set.
		/// </summary>
		protected DataSourceItem(Guid dataSourceId, string dataSourceName, string name, DataSourceItemType itemType, string relativePath)
			: this(dataSourceId, dataSourceName, name, itemType, relativePath, false)
		{
		}

		protected DataSourceItem(Guid dataSourceId, string dataSourceName, string name, DataSourceItemType itemType, string relativePath, bool attributesAreLoaded)
		{
			this.dataSourceId = dataSourceId;
			this.dataSourceName = dataSourceName;
			// With dataSourceName "Sales" and relativePath "/Cat/Sch", DisplayPath is
			// "/Sales/Cat/Sch"; Path below uses the id in place of the name. The relative path is
			// appended as is.
			displayPath = PathSeparator + dataSourceName + relativePath;
			this.name = name;
			this.itemType = itemType;
			path = PathSeparator + dataSourceId + relativePath;
			this.relativePath = relativePath;
			this.attributesAreLoaded = attributesAreLoaded;
			// This abstract method is called from the constructor, so overrides run before any
			// derived constructor body and can rely only on the state set above.
			searchExpression = BuildSearchExpression();
		}

		/// <summary>
		/// Items built from a service element take their name from its label and count as loaded.
		/// </summary>
		protected DataSourceItem(Guid dataSourceId, string dataSourceName, DataSourceElement element, DataSourceItemType itemType, string relativePath)
			:this(dataSourceId, dataSourceName, element.label.name, itemType, relativePath, true)
		{
		}

		#endregion

		/// <summary>
		/// Guard for members that need attributes; it throws InvalidOperation unless the loaded
		/// flag is set.
		/// </summary>
		protected void VerifyLoaded()
		{
			if (!AttributesAreLoaded)
			{
				throw ExceptionHelper.InvalidOperation("This item has not loaded its attributes. Use InternalInformationModelManager.LoadDataSourceItem to get them");
			}
		}

		#region Search

		protected const string SearchTermCatalog = "Catalog";
		protected const string SearchTermSchema = "Schema";
		protected const string SearchTermTable = "Table";
		protected const string SearchTermColumn = "Column";
		protected const string SearchTermTableAlias = "TableAlias";
		protected const string SearchTermProcedure = "Procedure";
		protected const string SearchTermProcedureColumn = "ProcedureColumn";
		
		protected abstract string BuildSearchExpression();

		/// <summary>
		/// Appends depends_on(id::{data source id}), separated from earlier text by a space. Items
		/// with an empty data source id get no dependency term.
		/// </summary>
		protected void AddDataSourceDependency(StringBuilder sb)
		{
			if (dataSourceId != Guid.Empty)
			{
				if (sb.Length > 0)
				{
					sb.Append(" ");
				}

				sb.Append("depends_on(id::");
				sb.Append(dataSourceId);
				sb.Append(')');
			}
		}

		/// <summary>
		/// Appends term::"item", preceded by a space if the builder is not empty; a null or empty
		/// item adds nothing. For the term Table and the item ORDERS, it appends Table::"ORDERS".
		/// </summary>
		protected static void AddToSearchExpression(StringBuilder sb, string term, string item)
		{
			if (!string.IsNullOrEmpty(item))
			{
				if (sb.Length > 0)
				{
					sb.Append(" ");
				}

				sb.Append(term);
				sb.Append("::");
				sb.Append("\"");
				sb.Append(item);
				sb.Append("\"");
			}
		}

		#endregion

		public bool AttributesAreLoaded
		{
			get { return attributesAreLoaded; }
			set { attributesAreLoaded = value; }
		}

		#region methods used by data source connectors
		/// <summary>
		/// Loads this item
		/// </summary>
		/// <param name="dataSourceId"></param>
		/// <param name="dataSourceName"></param>
		/// <param name="element"></param>
		/// <returns></returns>
		public static DataSourceItem Create(Guid dataSourceId, string dataSourceName, DataSourceElement element)
		{
			// Used for items directly under a data source. Catalogs, schemas, tables, table
			// aliases and procedures are allowed, while a nested data source, a column or a
			// procedure column throws.
			switch (element.label.type)
			{
			
			case DataSourceElementType.DataSource:
				throw new InformationModelException(InformationModelExceptionFaultCode.InternalError, "Data bases should not be nested.");
			case DataSourceElementType.Schema:
				return new DataSourceSchema(dataSourceId, dataSourceName, element);
			case DataSourceElementType.Table:
				return new DataSourceTable(dataSourceId, dataSourceName, element);
			case DataSourceElementType.Catalog:
				return new DataSourceCatalog(dataSourceId, dataSourceName, element);
			case DataSourceElementType.Column:
				throw new InformationModelException(InformationModelExceptionFaultCode.InternalError, "Unexpected column directly under database.");
			case DataSourceElementType.Procedure:
				return new DataSourceProcedure(dataSourceId, dataSourceName, element);
			case DataSourceElementType.TableAlias:
				return new DataSourceTableAlias(dataSourceId, dataSourceName, element);
			case DataSourceElementType.ProcedureColumn:
				throw new InformationModelException(InformationModelExceptionFaultCode.InternalError, "Unexpected procedure column directly under database.");
			default:
				throw ExceptionHelper.InvalidOperation("Unexpected data source item type");
			}
		}

		// used from InternalInformationModelManager.ListDataSourceItemChildren
		/// <summary>
		/// Creates an item
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="element"></param>
		/// <returns></returns>
		internal static DataSourceItem Create(DataSourceItem parent, DataSourceElement element)
		{
			// The parent is cast according to the element kind and the parent's own type, so a
			// parent of any other type fails with InvalidCastException at the cast. Catalog
			// elements throw here, and the message points to the data-source-level listing.
			switch (element.label.type)
			{
			case DataSourceElementType.Schema:
				return new DataSourceSchema((DataSourceCatalog) parent, element);
			case DataSourceElementType.Table:
				// Any parent that is not a catalog is taken to be a schema; the same holds for
				// table aliases below.
				if (parent.ElementType == DataSourceItemType.DataSourceCatalog)
				{
					return new DataSourceTable((DataSourceCatalog) parent, element);
				}
				else
				{
					return new DataSourceTable((DataSourceSchema)parent, element);
				}
			case DataSourceElementType.Catalog:
                throw ExceptionHelper.InvalidOperation("A catalog should not be created this way. Use InternalInformationModelManager.ListDataSourceItemChildren(string dataSourceId) instead.");
			case DataSourceElementType.TableAlias:
				if (parent.ElementType == DataSourceItemType.DataSourceCatalog)
				{
					return new DataSourceTableAlias((DataSourceCatalog)parent, element);
				}
				else
				{
					return new DataSourceTableAlias((DataSourceSchema)parent, element);
				}
			case DataSourceElementType.Column:
				// Any parent that is not a table is taken to be a table alias.
				if (parent.ElementType == DataSourceItemType.DataSourceTable)
				{
					return new DataSourceColumn((DataSourceTable) parent, element);
				}
				else
				{
					return new DataSourceColumn((DataSourceTableAlias)parent, element);
				}
			case DataSourceElementType.Procedure:
				// Procedures may sit under a catalog, under another procedure or, otherwise, under
				// a schema.
				if (parent.ElementType == DataSourceItemType.DataSourceCatalog)
				{
					return new DataSourceProcedure((DataSourceCatalog)parent, element);
				}
				else if (parent.ElementType == DataSourceItemType.DataSourceProcedure)
				{
					return new DataSourceProcedure((DataSourceProcedure)parent, element);
				}
				else
				{
					return new DataSourceProcedure((DataSourceSchema)parent, element);
				}
			case DataSourceElementType.ProcedureColumn:
				return new DataSourceProcedureColumn((DataSourceProcedure) parent, element);
			default:
				throw ExceptionHelper.NotSupported("{0} is not a supported elementtype", element.label.type);
			}
		}
		
		/// <summary>
		/// Copies only catalog, schema, table and procedure, so the result is a table, procedure,
		/// schema or catalog item. The id goes through GuidConverter into the service path form.
		/// </summary>
		internal static DataSourceItem Create(Guid dataSourceId, string dataSourceName, DataSourceItemPath itemPath)
		{
			return Create(new DataSourceElementPath() { dataSourceId = GuidConverter.Convert(dataSourceId), dataSourceName = dataSourceName, catalog = itemPath.Catalog, schema = itemPath.Schema, table = itemPath.Table, procedure = itemPath.Procedure});
		}

		internal static DataSourceItem Create(DataSourceElementPath path)
		{
			// Checks run from the most specific field down. A path with both table and column set
			// yields a column, and one with only catalog and schema yields a schema. A path with
			// none of these fields throws NotSupported.
			if (path.column != null)
			{
				return new DataSourceColumn(path);
			}
			if (path.tableAlias != null)
			{
				return new DataSourceTableAlias(path);
			}
			if (path.table != null)
			{
				return new DataSourceTable(path);
			}
			if (path.procedureColumn != null)
			{
				return new DataSourceProcedureColumn(path);
			}
			if (path.procedure != null)
			{
				return new DataSourceProcedure(path);
			}
			if (path.schema != null)
			{
				return new DataSourceSchema(path);
			}
			if (path.catalog != null)
			{
				return new DataSourceCatalog(path);
			}
			throw ExceptionHelper.NotSupported("This is not a known type of DataSourceItem");
		}

		/// <summary>
		/// Turns the element's key/value attributes into a dictionary. Null attributes give an
		/// empty dictionary, and a repeated key makes Dictionary.Add throw ArgumentException.
		/// </summary>
		protected static Dictionary<string, string> GetProperties(DataSourceElement element)
		{
			var properties = new Dictionary<string, string>();
			if (element.attributes != null)
			{
				foreach (DataSourceElementAttribute attribute in element.attributes)
				{
					properties.Add(attribute.key, attribute.value);
				}
			}
			return properties;
		}

		#endregion

		/// <summary>
		/// True of this is a root <see cref="DataSourceItem"/>
		/// </summary>
		public virtual bool IsRoot
		{
			// Returns false unless a subclass overrides it.
			get { return false; }
		}

		protected static string PathSeparator
		{
			get { return pathSeparator; }
		}

		public string SearchExpression
		{
			get { return searchExpression; }
		}

		/// <summary>
		/// Same form as DisplayPath but with the given name: "Hr" and relativePath "/Cat" give
		/// "/Hr/Cat". The stored DisplayPath is unchanged.
		/// </summary>
		public string BuildDisplayPath(string dataSourceName)
		{
			return pathSeparator + dataSourceName + relativePath;
		}

		public string DisplayPath
		{
			get { return displayPath; }
		}

		public string Path
		{
			get { return path; }
		}

		public string Parentpath
		{
			// Drops the last segment, so "/{id}/Cat/Sch" gives "/{id}/Cat". Path always starts
			// with the separator, so the search always finds one, and an item with an empty
			// relative path gets an empty parent path.
			get { return Path.Substring(0, Path.LastIndexOf(PathSeparator, StringComparison.Ordinal)); }
		}

		public string RelativePath
		{
			get { return relativePath; }
		}

		/// <summary>
		/// The type of this element
		/// </summary>
		public DataSourceItemType ElementType
		{
			get { return itemType; }
		}

		/// <summary>
		/// The id of the data source this element belongs to
		/// </summary>
		public Guid DataSourceId
		{
			get { return dataSourceId; }
		}

		/// <summary>
		/// The name of the data source this element belongs to
		/// </summary>
		public string DataSourceName
		{
			get { return dataSourceName; }
		}

		/// <summary>
		/// The name of this element
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Called by ElementResolver
		/// </summary>
		internal void CreateDefaultModel(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
		{
			// This item's own path is removed from extraItemPaths before its model is built;
			// DataSourceITable's core then removes its children's paths.
			extraItemPaths.Remove(Path);
			// The core step runs as a progress subtask labelled with DisplayPath, and CheckCancel
			// afterwards gives cancellation a chance between items.
			ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(Resources.IsCreatingDefaultModelFor, DisplayPath), () => CreateDefaultModelCore(saveFolder, extraItemPaths, libraryManager, internalInformationModelManager, settings, properties, conflictStrategy));
			ProgressService.CurrentProgress.CheckCancel();
		}

		protected abstract void CreateDefaultModelCore(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy);

		/// <summary>
		/// Creates a folder named after this item under parentFolder, with name clashes handled by
		/// conflictStrategy.
		/// </summary>
		protected LibraryItem CreateFolder(LibraryItem parentFolder, InternalLibraryManager libraryManager, LibraryItemMetadataSettings settings, NameConflictStrategy conflictStrategy)
		{
			return InternalInformationModelManager.CreateFolder(parentFolder, libraryManager, settings, conflictStrategy, Name);
		}

		/// <summary>
		/// Default for items that make no reference: it returns false with a null reference, and
		/// DataSourceITable then adds nothing for that child.
		/// </summary>
		internal virtual bool TryCreateElementReference(Guid parentId, InternalInformationModelManager manager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy, out ElementReference elementReference)
		{
			elementReference = null;
			return false;
		}

		/// <summary>
		/// False unless a subclass overrides it, matching the default TryCreateElementReference.
		/// </summary>
		internal virtual bool CanCreateElementReference
		{
			get { return false; }
		}

		#region Conversion

		public abstract DataSourceElementPath ToDataSourceElementPath();

        public abstract DataSourceElementPath ToParentDataSourceElementPath();

		#endregion
	}

    /// <summary>
    /// This class describes the path of a DataSourceItem.
    /// </summary>
    /// <remarks>
    /// Use the factory methods <see cref="CreateTable"/>, <see cref="CreateProcedure"/>, <see cref="CreateSchema"/> and <see cref="CreateCatalog"/> to create an instance of this type.
    /// </remarks>
    [ApiVersion("3.3.0")]
    public sealed class DataSourceItemPath
    {
        private readonly string catalog;
        private readonly string schema;
        private readonly string table;
        private readonly string procedure;

        private DataSourceItemPath(string catalog, string schema, string table, string procedure)
        {
            // These two rules hold for every factory: table and procedure are never both set, and
            // at least one of the four parts is non-empty.
            Robustness.Validate(string.IsNullOrEmpty(table) || string.IsNullOrEmpty(procedure), "Cannot set both table and procedure.");
            Robustness.Validate(!string.IsNullOrEmpty(catalog) || !string.IsNullOrEmpty(schema) || !string.IsNullOrEmpty(table) || !string.IsNullOrEmpty(procedure), "At least one argument needs to have a value");
            this.catalog = catalog;
            this.procedure = procedure;
            this.table = table;
            this.schema = schema;
        }

        /// <summary>
        /// Gets the Catalog component of the path, or <c>null</c> if not applicable
        /// </summary>
        public string Catalog { [ApiVersion("3.3.0")] get { return catalog; } }

        /// <summary>
        /// Gets the Schema component of the path, or <c>null</c> if not applicable
        /// </summary>
        public string Schema { [ApiVersion("3.3.0")] get { return schema;} }

        /// <summary>
        /// Gets the Table component of the path, or <c>null</c> if not applicable
        /// </summary>
        public string Table { [ApiVersion("3.3.0")] get { return table;} }

        /// <summary>
        /// Gets the Procedure component of the path, or <c>null</c> if not applicable
        /// </summary>
        public string Procedure { [ApiVersion("3.3.0")] get { return procedure;} }

        /// <summary>
        /// Creates a <see cref="DataSourceItemPath"/> pointing to the specified table.
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="schema"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        [ApiVersion("3.3.0")]
        public static DataSourceItemPath CreateTable(string catalog, string schema, string table)
        {
            // Only the table is required. Catalog and schema may be null, so CreateTable(null,
            // "dbo", "Orders") is accepted.
            Robustness.ValidateArgumentNotNullOrEmptyString("table", table);
            return new DataSourceItemPath(catalog, schema, table, null);
        }

        /// <summary>
        /// Creates a <see cref="DataSourceItemPath"/> pointing to the specified procedure.
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="schema"></param>
        /// <param name="procedure"></param>
        /// <returns></returns>
        [ApiVersion("3.3.0")]
        public static DataSourceItemPath CreateProcedure(string catalog, string schema, string procedure)
        {
            // As with CreateTable, only the procedure name is required.
            Robustness.ValidateArgumentNotNullOrEmptyString("procedure", procedure);
            return new DataSourceItemPath(catalog, schema, null, procedure);
        }

        /// <summary>
        /// Creates a <see cref="DataSourceItemPath"/> pointing to the specified schema.
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        [ApiVersion("3.3.0")]
        public static DataSourceItemPath CreateSchema(string catalog, string schema)
        {
            // Only the schema is required; catalog may be null.
            Robustness.ValidateArgumentNotNullOrEmptyString("schema", schema);
            return new DataSourceItemPath(catalog, schema, null, null);
        }

        /// <summary>
        /// Creates a <see cref="DataSourceItemPath"/> pointing to the specified catalog.
        /// </summary>
        /// <param name="catalog"></param>
        /// <returns></returns>
        [ApiVersion("3.3.0")]
        public static DataSourceItemPath CreateCatalog(string catalog)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("catalog", catalog);
            return new DataSourceItemPath(catalog, null, null, null);
        }
    }
}
