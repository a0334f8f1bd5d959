using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;


namespace Elteno.Dxp.Data.Access.Modeling 
{

/// <summary>
/// Represents a view on top of data coming from a data source. 
/// </summary>
[Serializable]
[Immutable]
sealed class VirtualJoinView : XmlSerializableObject, ISerializable
{
	private readonly string baseTableName;
	private readonly Guid id;
	private readonly ImmutableList<VirtualJoinViewRelationPath> relationPaths;
	private readonly ImmutableList<ColumnRename> columnRenames;
	private readonly ImmutableList<ColumnHide> columnsHidden;
	private readonly ImmutableList<ColumnDataTypeChange> columnDataTypeChanges;
	private readonly ImmutableList<ColumnRename> hierarchyRenames;
	private readonly ImmutableList<string> hiddenHierarchies;
	private readonly ImmutableList<string> partialHierarchies;
	private readonly ImmutableList<ColumnPath> primaryKeyColumns;
	private readonly ImmutableList<PromptDefinition> promptDefinitions;
	private readonly ImmutableList<NamedValues> namedParameterValues;
	private readonly string name;
	private readonly LimitModel staticFilter;
	private readonly AllowedImportModes allowedImportModes;
	private readonly ImmutableDictionary<string, ReadOnlyAttributes> userDefinedColumnAttributes;
	private readonly ImmutableDictionary<string, ReadOnlyAttributes> userDefinedNamedParameterAttributes;
	
	/// <summary>Attribute name used for storing the original column name in <see cref="MutableDataColumnSchema.Attributes"/>.</summary>
	public const string OriginColumnAttributeName = "VirtualJoinView.OriginColumn";
	
	/// <summary>Attribute name used for storing the original system-wide data type in <see cref="MutableDataColumnSchema.Attributes"/>.</summary>
	public const string OriginalDataTypeAttributeName = "VirtualJoinView.OriginalDataType";
	
	/// <summary>Attribute name used for storing full identifier of the relation path taken to a given column in <see cref="MutableDataColumnSchema.Attributes"/>.</summary>
	public const string RelationPathAttributeName = "VirtualJoinView.RelationPath";
	
	/// <summary>Character used to separate relation ids stored in <see cref="RelationPathAttributeName"/> attributes.</summary>
	public const char RelationPathAttributeSeparatorChar = '\t';
	
	const string XmlLocalName = "VirtualJoinView";
	const string BaseTableXmlName = "BaseTableName";
	const string AllowedImportModesXmlName = "AllowedImportModes";
	const string RelationPathsXmlName = "RelationPaths";
	const string StaticFilterXmlElementName = "StaticFilter";
	
	/// <summary>Attribute name used for storing the original table name in <see cref="MutableDataColumnSchema.Attributes"/>.</summary>
	public const string OriginTableAttributeName = "VirtualJoinView.OriginDimension";
	
	const string HierarchyXmlElement = "HierarchyColumn";
	const string IdXmlElement = "Id";
	const string NameXmlElement = "Name";
	const string PrimaryKeyColumnsXmlElements = "PrimaryKeyColumns";
	const string HiddenHierarchiesXmlElements = "HiddenHierarchies";
	const string PartialHierarchiesXmlElements = "PartialHierarchies";
	const string HiddenHierarchyXmlElement = "Hidden";
	const string PartialHierarchyXmlElement = "Partial";
	const string PromptDefinitionsXmlElement = "PromptDefinitions";
	const string NamedParameterValuesXmlElement = "NamedParameterValues";
    const string AdditionalQueryParametersXmlElement = "AdditionalQueryParameters";
	const string UserDefinedColumnAttributesXml = "UserDefinedColumnAttributes";
	const string UserDefinedNamedParameterAttributesXml = "UserDefinedNamedParameterAttributes";
    
	/// <summary>
	/// Initializes a new instance of the <see cref="VirtualJoinView"/> class.
	/// </summary>
	/// <param name="name">Name of the virtual join view.</param>
	/// <param name="id">The id of the virtual join view.</param>
	/// <param name="baseTableName">The base table name of the virtual join view.</param>
	public VirtualJoinView(string name, Guid id, string baseTableName)
		: this(name, id, baseTableName, AllowedImportModes.All, null, null, null, null, null, null, null, null, null, null, null, null, null, null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="VirtualJoinView"/> class.
	/// </summary>
	/// <param name="name">Name of the virtual join view.</param>
	/// <param name="id">The id of the virtual join view.</param>
	/// <param name="baseTableName">The base table name of the virtual join view.</param>
	/// <param name="allowedImportModes">The allowed import modes for the virtual join view.</param>
	/// <param name="staticFilter">The static filter for the virtual join view.</param>
	/// <param name="relationPaths">The relation paths comprising the virtual join view.</param>
	/// <param name="columnRenames">Renames of columns of the virtual join view.</param>
	/// <param name="columnsHidden">Columns of the virtual join view to hide.</param>
	/// <param name="columnDataTypeChanges">Data type changes of columns of the virtual join view.</param>
	/// <param name="hierarchyRenames">Renames of hierarchies of the virtual join view.</param>
	/// <param name="hiddenHierarchies">Hierarchies of the virtual join view to hide.</param>
	/// <param name="partialHierarchies">Hierarchies of the virtual join view that should be marked as partial.</param>
	/// <param name="primaryKeyColumns">The primary keys for the table made visible by the virtual join view.</param>
	/// <param name="promptDefinitions">Additional query parameters for the virtual join view.</param>
	/// <param name="namedParameterValues">Parameter values used in this virtual view.</param>
    /// <param name="additionalQueryParameters">
    /// Dictionary of which queryParameters should be deselected
    /// by default and are not defined in database
    /// </param>
	public VirtualJoinView(
		string name,
		Guid id,
		string baseTableName,
		AllowedImportModes allowedImportModes,
		LimitModel staticFilter,
		IEnumerable<VirtualJoinViewRelationPath> relationPaths,
		IEnumerable<ColumnRename> columnRenames,
		IEnumerable<ColumnHide> columnsHidden,
		IEnumerable<ColumnDataTypeChange> columnDataTypeChanges,
		IEnumerable<ColumnRename> hierarchyRenames,
		IEnumerable<string> hiddenHierarchies,
		IEnumerable<string> partialHierarchies,
		IEnumerable<ColumnPath> primaryKeyColumns,
		IEnumerable<PromptDefinition> promptDefinitions,
		IEnumerable<NamedValues> namedParameterValues,
        IDictionary<string, string> additionalQueryParameters,
		IDictionary<string, ReadOnlyAttributes> userDefinedColumnAttributes,
		IDictionary<string, ReadOnlyAttributes> userDefinedNamedParameterAttributes)
	{
		this.name = name;
		this.id = id;
		this.baseTableName = baseTableName;
		this.allowedImportModes = allowedImportModes;

		this.relationPaths = EmptyIfNull(relationPaths);
		this.columnRenames = EmptyIfNull(columnRenames);
		this.columnsHidden = EmptyIfNull(columnsHidden);
		this.columnDataTypeChanges = EmptyIfNull(columnDataTypeChanges);
		this.hierarchyRenames = EmptyIfNull(hierarchyRenames);
		this.hiddenHierarchies = EmptyIfNull(hiddenHierarchies);
		this.partialHierarchies = EmptyIfNull(partialHierarchies);
		this.primaryKeyColumns = EmptyIfNull(primaryKeyColumns);
		this.promptDefinitions = EmptyIfNull(promptDefinitions);
		this.staticFilter = staticFilter;
		this.namedParameterValues = EmptyIfNull(namedParameterValues);

		// The stored maps are always non-null, so lookups never need a null check.
		AdditionalQueryParameters = new ReadOnlyAttributes(additionalQueryParameters ?? new ImmutableDictionary<string, string>());
		this.userDefinedColumnAttributes = new ImmutableDictionary<string, ReadOnlyAttributes>(userDefinedColumnAttributes ?? new Dictionary<string, ReadOnlyAttributes>());
		this.userDefinedNamedParameterAttributes = new ImmutableDictionary<string, ReadOnlyAttributes>(userDefinedNamedParameterAttributes ?? new Dictionary<string, ReadOnlyAttributes>());
	}

	/// <summary>
	/// Reads the layout written by WriteToXmlCore. Missing collection elements become empty lists,
	/// and a missing base table name becomes an empty string.
	/// </summary>
	public VirtualJoinView(XmlElement element)
	{
		id = element.ReadElementGuid(IdXmlElement);
		baseTableName = element.ReadElementString(BaseTableXmlName, string.Empty);
		allowedImportModes = element.ReadElementEnum(AllowedImportModesXmlName, AllowedImportModes.All);
		IEnumerable<VirtualJoinViewRelationPath> relationPathElements = element.SelectElements($"{RelationPathsXmlName}/RelationPath").Select(e => new VirtualJoinViewRelationPath(e));
		relationPaths = new ImmutableList<VirtualJoinViewRelationPath>(relationPathElements);
		IEnumerable<ColumnRename> columnRenameElements = element.SelectElements("ColumnRenames/ColumnRename").Select(cr => new ColumnRename(cr));
		columnRenames = new ImmutableList<ColumnRename>(columnRenameElements);
		IEnumerable<ColumnHide> columnHideElements = element.SelectElements("ColumnsHidden/ColumnHide").Select(ch => new ColumnHide(ch));
		columnsHidden = new ImmutableList<ColumnHide>(columnHideElements);
		IEnumerable<ColumnRename> hierarchyRenameElements = element.SelectElements("HierarchyRenames/ColumnRename").Select(hr => new ColumnRename(hr));
		hierarchyRenames = new ImmutableList<ColumnRename>(hierarchyRenameElements);
		List<string> hiddenHierarchyElements = element.SelectElements($"{HiddenHierarchiesXmlElements}/{HiddenHierarchyXmlElement}").Select(ch => ch.ReadElementString(HierarchyXmlElement, null)).ToList();
		hiddenHierarchies = new ImmutableList<string>(hiddenHierarchyElements);
		List<string> partialHierarchyElements = element.SelectElements($"{PartialHierarchiesXmlElements}/{PartialHierarchyXmlElement}").Select(ch => ch.ReadElementString(HierarchyXmlElement, null)).ToList();
		partialHierarchies = new ImmutableList<string>(partialHierarchyElements);
		IEnumerable<ColumnPath> pkCollumnPathElements = element.SelectElements($"{PrimaryKeyColumnsXmlElements}/ColumnPath").Select(ch => new ColumnPath(ch));
		primaryKeyColumns = new ImmutableList<ColumnPath>(pkCollumnPathElements);
		IEnumerable<PromptDefinition> promptDefinitionsElements = element.SelectElements($"{PromptDefinitionsXmlElement}/PromptDefinition").Select(ch => new PromptDefinition(ch));
		promptDefinitions = new ImmutableList<PromptDefinition>(promptDefinitionsElements);
		IEnumerable<NamedValues> namedParameterValuesElements = element.SelectElements($"{NamedParameterValuesXmlElement}/NamedValues").Select(ch => new NamedValues(ch));
		namedParameterValues = new ImmutableList<NamedValues>(namedParameterValuesElements);
        
		var additionalQueryParametersElement = element.SelectSingleNode($"{AdditionalQueryParametersXmlElement}/ReadOnlyAttributes") as XmlElement;
		AdditionalQueryParameters = additionalQueryParametersElement != null ?
			new ReadOnlyAttributes(additionalQueryParametersElement) :
			new ReadOnlyAttributes(new ImmutableDictionary<string, string>());
		IEnumerable<ColumnDataTypeChange> columnDataTypeChangeElements = element.SelectElements("ColumnDataTypeChanges/ColumnDataTypeChange").Select(ch => new ColumnDataTypeChange(ch));
		columnDataTypeChanges = new ImmutableList<ColumnDataTypeChange>(columnDataTypeChangeElements);
		var staticFilterElements = element.SelectElements(StaticFilterXmlElementName).ToList();
		// Zero elements means no filter. More than one is rejected as corrupt input rather than
		// quietly taking the first.
		if (staticFilterElements.Count == 1)
		{
			staticFilter = staticFilterElements.Select(x => new LimitModel(x)).Single();
		}
		else if (staticFilterElements.Count > 1)
		{
			throw new SerializationException("Too many static filters: " + staticFilterElements.Count);
		}
		else
		{
			staticFilter = null;
		}

		var version = ReadVersionNumber(element);
		name = version >= 1 ? element.ReadElementString(NameXmlElement, string.Empty) : null;
		userDefinedColumnAttributes = CreateImmutableMap(element, UserDefinedColumnAttributesXml);
		userDefinedNamedParameterAttributes = CreateImmutableMap(element, UserDefinedNamedParameterAttributesXml);
	}

	/// <summary>
	/// Binary serialization goes through the XML form, stored under the key "XML" by GetObjectData.
	/// </summary>
	private VirtualJoinView(SerializationInfo info, StreamingContext context)
		: this(ReadXmlFromString(info.GetString("XML")).SelectRequiredElement(XmlLocalName))
	{
	}

	/// <summary>
	/// Gets the name of the base table of the virtual join view.
	/// </summary>
	public string BaseTableName 
	{ 
		get
		{
			return baseTableName;
		}
	}

	/// <summary>
	/// Gets the name of the virtual join view.
	/// </summary>
	public string Name
	{
		get
		{
			return name;
		}
	}

	/// <summary>
	/// Gets the id of the virtual join view.
	/// </summary>
	public Guid Id
	{
		get
		{
			return id;
		}
	}

	/// <summary>
	/// Gets the relation paths included in the virtual join view.
	/// </summary>
	public ImmutableList<VirtualJoinViewRelationPath> RelationPaths
	{
		get
		{
			return relationPaths;
		}
	}

	/// <summary>
	/// Gets a list of the prompt definitions for the virtual join view.
	/// </summary>
	public ImmutableList<PromptDefinition> PromptDefinitions 
	{ 
		get
		{
			return promptDefinitions;
		}
	}

	/// <summary>
	/// Gets a list of column renames for the virtual join view.
	/// </summary>
	public ImmutableList<ColumnRename> ColumnRenames
	{
		get
		{
			return columnRenames;
		}
	}

	/// <summary>
	/// Gets a list of columns to hide for the virtual join view.
	/// </summary>
	public ImmutableList<ColumnHide> ColumnsHidden
	{
		get
		{
			return columnsHidden;
		}
	}

	/// <summary>
	/// Gets list of column data type changes for the virtual join view.
	/// </summary>
	public ImmutableList<ColumnDataTypeChange> ColumnDataTypeChanges
	{
		get
		{
			return columnDataTypeChanges;
		}
	}

	/// <summary>
	/// Gets a list of hierarchy renames for the virtual join view.
	/// </summary>
	public ImmutableList<ColumnRename> HierarchyRenames
	{
		get
		{
			return hierarchyRenames;
		}
	}

	/// <summary>
	/// Gets a list of hierarchies to hide for the virtual join view.
	/// </summary>
	public ImmutableList<string> HiddenHierarchies
	{
		get
		{
			return hiddenHierarchies;
		}
	}

	/// <summary>
	/// Gets a list of hierarchies that must be partial for the virtual join view.
	/// </summary>
	public ImmutableList<string> PartialHierarchies
	{
		get
		{
			return partialHierarchies;
		}
	}

	/// <summary>
	/// List of primary key column references in base table.
	/// </summary>
	public ImmutableList<ColumnPath> PrimaryKeyColumns
	{
		get
		{
			return primaryKeyColumns;
		}
	}

	/// <summary>
	/// Parameter values used in this virtual view.
	/// </summary>
	public ImmutableList<NamedValues> NamedParameterValues 
	{ 
		get
		{
			return namedParameterValues;
		}
	}

	/// <summary>
	/// Additional query parameters for this virtual view.
	/// </summary>
	public ReadOnlyAttributes AdditionalQueryParameters { get; }

	/// <summary>
	/// Property used to store what limits the view.
	/// </summary>
	public LimitModel StaticFilter 
	{ 
		get
		{
			return staticFilter;
		}
	}

	/// <summary>
	/// Gets the allowed import modes for the virtual join view.
	/// </summary>
	public AllowedImportModes AllowedImportModes
	{
		get
		{
			return allowedImportModes;
		}
	}

	/// <summary>
	/// Gets the user defined attributes for the columns of the virtual join view.
	/// </summary>
	public ImmutableDictionary<string, ReadOnlyAttributes> UserDefinedColumnAttributes
	{
		get
		{
			return userDefinedColumnAttributes;
		}
	}

	/// <summary>
	/// Gets the user defined attributes for the named parameters of the virtual join view.
	/// </summary>
	public ImmutableDictionary<string, ReadOnlyAttributes> UserDefinedNamedParameterAttributes
	{
		get
		{
			return userDefinedNamedParameterAttributes;
		}
	}

	/// <summary>
	/// Values from the user map overwrite existing attributes with the same key. Other existing
	/// attributes stay as they are.
	/// </summary>
	private static void UpdateUserDefinedAttributes(
		IDictionary<string, string> attributes,
		IDictionary<string, ReadOnlyAttributes> userDefinedAttributesMap,
		string key)
	{
		if (userDefinedAttributesMap.TryGetValue(key, out var userDefinedAttributes))
		{
			foreach (var keyValuePair in userDefinedAttributes)
			{
				attributes[keyValuePair.Key] = keyValuePair.Value;
			}
		}
	}

	/// <summary>
	/// ToDictionary throws if the XML holds duplicate keys.
	/// </summary>
	static ImmutableDictionary<string, ReadOnlyAttributes> CreateImmutableMap(XmlElement element, string localName)
	{
		return new ImmutableDictionary<string, ReadOnlyAttributes>(
			element.ReadElementKeyValuePairs(localName, e => new ReadOnlyAttributes(e))
				.ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value));
	}

	static ImmutableList<T> EmptyIfNull<T>(IEnumerable<T> elements)
	{
		return new ImmutableList<T>(elements ?? Array.Empty<T>());
	}

	/// <summary>
	/// Creates a new data table schema representing the virtual join view.
	/// </summary>
	/// <param name="baseTableName">The base table name.</param>
	/// <param name="allowedImportModes">The import modes this view is allowed to use.</param>
	/// <param name="schema">The data schema containing all table schemas in the data source.</param>
	/// <param name="relationPaths">The relation paths making up the virtual view.</param>
	/// <param name="columnRenames">Renames of columns of the join view.</param>
	/// <param name="columnsHidden">Columns of the join view to hide.</param>
	/// <param name="typeChanges">Data type changes of columns of the join view.</param>
	/// <param name="primaryKeyColumns">Primary key columns for the join view.</param>
	/// <param name="hierarchyRenames">Renames of hierarchies of the join view.</param>
	/// <param name="hiddenHierarchies">Hierarchies of the join view to hide.</param>
	/// <param name="partialHierarchies">Hierarchies of the join view that should be marked as partial.</param>
	/// <param name="promptDefinitions">Additional query parameters for the join view.</param>
	/// <param name="userDefinedColumnAttributes">User defined attributes for columns of the join view.</param>
	/// <param name="userDefinedNamedParameterAttributes">User defined attributes for named parameters of the join view.</param>
	/// <param name="doPromptDefCleanUp">Whether to do a 'clean up' of prompt definitions that are no longer needed, e.g when a prompt references an unavailable column or not all named parameters are covered.</param>
	/// <param name="emptyOnCorrupt">Whether to return empty to signalize that the schema was corrupt.</param>
	/// <returns>A new data table schema representing the virtual join view.</returns>
	public static MutableDataTableSchema CreateSchema(	
		string baseTableName,
		AllowedImportModes allowedImportModes,
		DataSchema schema,
		IList<VirtualJoinViewRelationPath> relationPaths,
		IList<ColumnRename> columnRenames,
		IList<ColumnHide> columnsHidden,
		IList<ColumnDataTypeChange> typeChanges,
		IList<ColumnPath> primaryKeyColumns,
		IList<ColumnRename> hierarchyRenames,
		IList<string> hiddenHierarchies,
		IList<string> partialHierarchies,
		IList<PromptDefinition> promptDefinitions,
		IDictionary<string, ReadOnlyAttributes> userDefinedColumnAttributes,
		IDictionary<string, ReadOnlyAttributes> userDefinedNamedParameterAttributes,
		bool doPromptDefCleanUp = true,
		bool emptyOnCorrupt = true)
	{
		// SingleOrDefault throws if two tables share the base table name, so table names in the
		// schema are expected to be unique.
		var baseTableSchema = schema.Tables.SingleOrDefault(t => t.Name == baseTableName);
		if (baseTableSchema == null)
		{
			//The base table may not be within scope, in which case an empty result is returned.
			return new MutableDataTableSchema(baseTableName, null) { AllowedImportModes = allowedImportModes };
		}
		
		// Renames and hides may be null here, but relationPaths, hierarchyRenames,
		// hiddenHierarchies, partialHierarchies, primaryKeyColumns and promptDefinitions are
		// dereferenced without a check and must be non-null.
		columnRenames = columnRenames ?? Array.Empty<ColumnRename>();
		columnsHidden = columnsHidden ?? Array.Empty<ColumnHide>();

		var columnsToRemove = new HashSet<string>(columnsHidden.Select(c => c.ColumnName));

		var virtualJoinViewSchema = baseTableSchema.AsMutable();

		//Keep track of names of columns and dimensions to make sure that there are no name clashes.
		HashSet<string> displayNamesToAvoid = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// All renamed names are reserved before any column gets its name. This way an unrenamed
		// column whose own name equals some rename target is pushed to a unique name, and the
		// rename keeps its exact text.
		displayNamesToAvoid.AddRange(columnRenames.Select(x => x.RenamedColumnName));
		displayNamesToAvoid.AddRange(relationPaths.SelectMany(rp => rp.ColumnRenames.Select(ren => ren.RenamedColumnName)));
		displayNamesToAvoid.AddRange(hierarchyRenames.Select(x => x.RenamedColumnName));
		displayNamesToAvoid.AddRange(relationPaths.SelectMany(rp => rp.HierarchyRenames.Select(ren => ren.RenamedColumnName)));

		//Display names used for columns of additional tables added by the relation paths, to make sure that their corresponding hierarchies don't collide.
		var duplicateDisplayNamesOfAdditionalColumns = GetDuplicateDisplayNames(virtualJoinViewSchema, schema, relationPaths).ToArray();

		List<MutableDataColumnSchema> columnsToRemoveMarkedOnly = new List<MutableDataColumnSchema>();

		//Populate the list of columns.
		foreach (var column in virtualJoinViewSchema.Columns)
		{
			// Caption and UniqueDisplayName are filled from the display name before it is changed,
			// so they keep the pre-rename name.
			column.Caption = column.Caption ?? column.GetDisplayName();
			column.UniqueDisplayName = column.UniqueDisplayName ?? column.GetDisplayName();
			column.DisplayName = GetDisplayName(column.Name, column.DisplayName, column.UniqueDisplayName, columnRenames, displayNamesToAvoid);
			// Each name is reserved as soon as it is assigned, so a later base column or hierarchy
			// with the same display name gets a unique variant. The comparer ignores case, so
			// "Sales" and "sales" collide.
			displayNamesToAvoid.Add(column.DisplayName);
			column.RelationPath = Array.Empty<string>();
			// Hidden columns are only marked here and removed after the loop, because removing
			// from Columns while enumerating it would break the enumeration. They still reserve
			// their display name.
			if (columnsToRemove.Contains(column.Name))
			{
				columnsToRemoveMarkedOnly.Add(column);
			}

            //Apply data type changes
		    if (typeChanges != null)
			{
			    ApplyColumnDataTypeChange(column, typeChanges);
			}

			//Set end user defined attributes
			UpdateUserDefinedAttributes(column.UserDefinedAttributes, userDefinedColumnAttributes, column.Name);
		}

		//Set user defined attributes for named parameters
		foreach (var namedParameter in virtualJoinViewSchema.NamedParameters)
		{
			UpdateUserDefinedAttributes(namedParameter.UserDefinedAttributes, userDefinedNamedParameterAttributes, namedParameter.Name);
		}

		//Remove the marked columns
		foreach (var oneColumnToRemove in columnsToRemoveMarkedOnly)
		{
            // Removal happens before the hierarchy pass so that hierarchies using a hidden column
            // are dropped by the Columns.Contains check below.
            virtualJoinViewSchema.Columns.Remove(oneColumnToRemove);
		}

		//Remove hierarchies that speficied to be removed.
		var hierarchiesToRemove = new List<MutableDataHierarchySchema>(hiddenHierarchies.Count);
		foreach (var hierarchy in virtualJoinViewSchema.Hierarchies)
		{
			hierarchy.IsPartial = partialHierarchies.Contains(hierarchy.Name);
			hierarchy.UniqueDisplayName = hierarchy.UniqueDisplayName ?? hierarchy.GetDisplayName();
			hierarchy.DisplayName = GetDisplayName(hierarchy.Name, hierarchy.DisplayName, hierarchy.UniqueDisplayName, hierarchyRenames, displayNamesToAvoid);
			displayNamesToAvoid.Add(hierarchy.DisplayName);
			hierarchy.RelationPath = Array.Empty<string>();
			// A hierarchy is dropped when it is listed as hidden or when any of its columns was
			// removed above. This keeps hierarchies from pointing at columns that no longer exist.
			if (hiddenHierarchies.Any(s => s == hierarchy.Name) ||
			    !hierarchy.Columns.All(c => virtualJoinViewSchema.Columns.Contains(c.Name)))
			{
				hierarchiesToRemove.Add(hierarchy);
			}
		}

		foreach (var hierarchyToRemove in hierarchiesToRemove)
		{
			virtualJoinViewSchema.Hierarchies.Remove(hierarchyToRemove);
		}

		displayNamesToAvoid.AddRange(duplicateDisplayNamesOfAdditionalColumns);

		if (primaryKeyColumns.Any())
		{
			//The new PK is defined on the columns.
			//Add the PKs provided by the user if the base table has no primary key.
			if (baseTableSchema.Constraints.All(c => c.ConstraintType != DataTableConstraintType.PrimaryKey))
			{
				var newPKs = primaryKeyColumns.Select(pkPath => virtualJoinViewSchema.Columns.SingleOrDefault(pkPath.Equals)).ToList();
				if (newPKs.All(c => c != null))
				{
					// Example: key columns "A" and "B" give the constraint name "PK_A+B".
					string newPKName = "PK_" + string.Join("+", newPKs.Select(c => c.Name));
					virtualJoinViewSchema.AddConstraint(newPKName, DataTableConstraintType.PrimaryKey, newPKs.ToArray());
				}
			}
		}

		//Apply supported import modes filter
		virtualJoinViewSchema.AllowedImportModes = allowedImportModes;

		foreach (var oldPromptDefinition in promptDefinitions)
		{
			var promptDefinition = oldPromptDefinition.AsMutable();

			//Apply data type changes
			if (typeChanges != null)
			{
				ApplyPromptDefinitionDataTypeChange(promptDefinition, typeChanges);
			}

			virtualJoinViewSchema.PromptDefinitions.Add(promptDefinition);
		}

		//Apply relation paths.
		ApplyRelationPaths(virtualJoinViewSchema, schema, relationPaths, displayNamesToAvoid);

		//Clean up prompt definitions
		if (!IsPromptDefinitionsCorrect(virtualJoinViewSchema, doPromptDefCleanUp) && emptyOnCorrupt)
		{
			//Signal a corrupt schema by returning it empty
			virtualJoinViewSchema.Columns.Clear();
			virtualJoinViewSchema.Hierarchies.Clear();
			virtualJoinViewSchema.PromptDefinitions.Clear();
		}

		return virtualJoinViewSchema;
	}

	static void ApplyColumnDataTypeChange(
		MutableDataColumnSchema column,
		IEnumerable<ColumnDataTypeChange> typeChanges)
	{
		// Joined columns carry their source column name in an attribute, so type changes match on
		// the source name rather than the mangled "col#rel" name.
		if (!column.Attributes.TryGetValue(OriginColumnAttributeName, out var externalName))
		{
			externalName = column.Name;
		}
		// A change applies only when the current type equals the recorded original type. If the
		// source type has changed since, the change is silently ignored. The first match wins.
		var typeChange = typeChanges.FirstOrDefault(c => c.ColumnName == externalName && c.OriginalType == column.ValueType);
		if (typeChange != null)
		{
			// The original type name is stored before it is overwritten, so the type change can be
			// seen later.
			column.Attributes[OriginalDataTypeAttributeName] = column.ValueType.TypeName;
			column.ValueType = typeChange.NewType;
		}
	}

	static void ApplyPromptDefinitionDataTypeChange(
		MutablePromptDefinition promptDefinition,
		IEnumerable<ColumnDataTypeChange> typeChanges)
	{
		var typeChange = typeChanges.FirstOrDefault(c => c.ColumnName == promptDefinition.Name && c.OriginalType == promptDefinition.ValueType);
		if (typeChange != null)
		{
			promptDefinition.ValueType = typeChange.NewType;
		}				
	}

	/// <summary>
	/// Determines whether the given view import modes are allowed by the supported import capabilities.
	/// </summary>
	public static bool IsAllowed(AllowedImportModes allowedModesForView, SupportedImportCapabilities supportedModes)
	{
		// Nonzero when the flag sets overlap, so one shared mode is enough.
		return (AddDataCapabilities.ToAllowedImportModes(supportedModes) & allowedModesForView) != 0;
	}

	/// <summary>
	/// Gets the display name of the given allowed import modes.
	/// </summary>
	public static string GetDisplayName(AllowedImportModes allowedImportModes)
	{
		switch (allowedImportModes)
		{
			case AllowedImportModes.All:
				return Resources.AllowedImportModes_All;
			case AllowedImportModes.Import:
				return Resources.AllowedImportModes_Import;
			case AllowedImportModes.InDatabase:
				return Resources.AllowedImportModes_InDatabase;
			default:
				throw new EnumNotImplementedException<AllowedImportModes>(allowedImportModes);
		}
	}

	/// <summary>
	/// Creates a JSON representation of the virtual join view.
	/// </summary>
	public JsonBundle ToJsonBundle()
	{
		var bundle = new JsonBundle
		{
			[IdXmlElement] = Id,
			[BaseTableXmlName] = BaseTableName,
			[NameXmlElement] = Name
		};

		var renames = new List<JsonBundle>();
		foreach (var columnRename in ColumnRenames)
		{
			var renameBundle = new JsonBundle
			{
				["OriginalName"] = columnRename.OriginalColumnName,
				["RenamedName"] = columnRename.RenamedColumnName
			};
			renames.Add(renameBundle);
		}

		bundle["ColumnRenames"] = renames;
		bundle["ColumnsHidden"] = ColumnsHidden.Select(h => h.ColumnName).ToList();
		bundle["Prompts"] = PromptDefinitions.Select(p => p.ToJsonBundle());
		return bundle;
	}

	/// <summary>
	/// Creates a data table schema representing this virtual join view.
	/// </summary>
	public DataTableSchema CreateSchema(DataSchema extendedSchema, bool doPromptDefCleanUp = true, bool emptyResultOnCorrupt = true)
	{
		return CreateSchema(
			BaseTableName,
			AllowedImportModes,
			extendedSchema,
			RelationPaths,
			ColumnRenames,
			ColumnsHidden,
			ColumnDataTypeChanges,
			PrimaryKeyColumns,
			HierarchyRenames,
			HiddenHierarchies,
			PartialHierarchies,
			PromptDefinitions,
			userDefinedColumnAttributes,
			userDefinedNamedParameterAttributes,
			doPromptDefCleanUp,
			emptyResultOnCorrupt).AsImmutable();
	}

	/// <summary>
	/// Matches original views against updated views.
	/// </summary>
	public static void Match(
		IReadOnlyCollection<VirtualJoinView> originalViews,
		IReadOnlyCollection<VirtualJoinView> updatedViews,
		out Dictionary<VirtualJoinView, VirtualJoinView> matchingViews,
		out List<VirtualJoinView> removedViews,
		out List<VirtualJoinView> addedViews)
	{
		// Views are matched through column-signature matching, with the name used as both name and
		// display name and the id as the external id.
		var originalSignatures = originalViews.Select(v => new DataColumnSignature(v.Name, v.Name, v.Id.ToString(), DataType.Undefined));
		var updatedSignatures = updatedViews.Select(v => new DataColumnSignature(v.Name, v.Name, v.Id.ToString(), DataType.Undefined));

		DataColumnSignature.Match(originalSignatures, updatedSignatures, DataColumnSignature.MatchBehavior.Default, out var matchedSignatures, out var removedSignatures, out var addedSignatures);

		// ToDictionary throws on duplicate view names, so names must be unique within each
		// collection.
		var originalNameToView = originalViews.ToDictionary(vjv => vjv.Name);
		var updatedNameToView = updatedViews.ToDictionary(vjv => vjv.Name);

		matchingViews = matchedSignatures.ToDictionary(kvp => originalNameToView[kvp.Key.Name], kvp => updatedNameToView[kvp.Value.Name]);
		removedViews = removedSignatures.Select(s => originalNameToView[s.Name]).ToList();
		addedViews = addedSignatures.Select(s => updatedNameToView[s.Name]).ToList();
	}

	/// <summary>
	/// Creates the default producer for loading data through this virtual join view.
	/// </summary>
	public DataColumnProducer CreateDefaultProducer(ManagedDataConnection dataConnection, DataDestination destination)
	{
		var viewSchema = CreateSchema(dataConnection.ManagedDataConnectionLink.ExtendedDataSchema, true, true);
		bool supportsInDb = dataConnection.ConsolidatedCapabilities.SupportsInDb;
		// In-database is used only for AddData, when the connection supports it and the view
		// allows it. Every other case falls back to import, which must be allowed.
		if (destination == DataDestination.AddData && supportsInDb && AllowedImportModes.HasFlag(AllowedImportModes.InDatabase))
		{
			return new DataAccessColumnProducer(dataConnection, Id, viewSchema);
		}

		if (!AllowedImportModes.HasFlag(AllowedImportModes.Import))
		{
			throw ExceptionHelper.InvalidOperation("At least import or in-db must be allowed.");
		}

		return new ConnectorImportColumnProducer(dataConnection, Id, viewSchema, new List<DataTransformation>(), null, null);
	}

	/// <summary>
	/// Determines whether this view is allowed by the supported import capabilities.
	/// </summary>
	public bool IsAllowed(SupportedImportCapabilities supportedModes)
	{
		return IsAllowed(allowedImportModes, supportedModes);
	}

	/// <summary>
	/// Appends the default values of named parameters and the additional query parameters to the query.
	/// </summary>
	public SqlQuery AppendNamedParametersDefaultValues(SqlQuery query, ISet<string> assignedNamedParameters = null)
	{
		// Parameters already on the query take precedence. Named defaults fill only names that are
		// neither present nor in assignedNamedParameters. Additional parameters are added after
		// that, as strings, and only where the name is still free.
		var parameters = query.Parameters.ToDictionary(k => k.Key, v => v.Value);
		assignedNamedParameters = assignedNamedParameters ?? new HashSet<string>();

		foreach (var namedValues in namedParameterValues)
		{
			if (!parameters.ContainsKey(namedValues.Name) && !assignedNamedParameters.Contains(namedValues.Name))
			{
				parameters[namedValues.Name] = namedValues.AsSqlParameterValue();
			}
		}

		foreach (var additionalParameter in AdditionalQueryParameters)
		{
			if (!parameters.ContainsKey(additionalParameter.Key))
			{
				parameters[additionalParameter.Key] = SqlQueryFactory.CreateParameterValue(DataValueType.String, null, additionalParameter.Value);
			}
		}

		return SqlQueryFactory.CreateQuery(query, SqlQueryFactory.CreateParameterCollection(parameters));
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("XML", WriteToXmlString());
	}

	/// <summary>
	/// Adds the state of this view to the hash value.
	/// </summary>
	public void AddToHashValue(HashValueBuilder hashValueBuilder, DataSchema extendedSchema)
	{
		// The hash covers the generated schema XML and each relation path, so a change in the
		// extended schema changes the hash even when the view itself is unchanged.
		var viewSchema = CreateSchema(extendedSchema, true, true);
		hashValueBuilder.Add(XmlSerializableObject.WriteToXmlString(viewSchema));
		foreach (var relationPath in relationPaths)
		{
			relationPath.AddToHashValue(hashValueBuilder, extendedSchema);
		}
	}

	/// <summary>
	/// Equality uses only the base table, id and relation paths. Views that differ only in renames,
	/// hides, prompts or name compare equal.
	/// </summary>
	public override bool Equals(object obj)
	{
		var other = obj as VirtualJoinView;
		return other != null &&
			other.BaseTableName == BaseTableName &&
			other.Id == Id &&
			other.RelationPaths.SequenceEqual(RelationPaths);
	}

	public override int GetHashCode()
	{
		// The hash combines the same fields as Equals, so equal views get equal hashes. The
		// ordinal string hash assumes BaseTableName is not null.
		int hash = BaseTableName.GetHashCodeOrdinal() + Id.GetHashCode() * 31;
		foreach (var relationPath in RelationPaths)
		{
			hash = 31 * hash + relationPath.GetHashCode();
		}

		return hash;
	}

	internal static IEnumerable<VirtualJoinView> GetUsableViews(IEnumerable<VirtualJoinView> views, DataSchema extendedDataSchema)
	{
		return views.Where(vjv => vjv.GetStatus(extendedDataSchema) != VirtualJoinViewStatus.Broken);
	}

	internal static IEnumerable<VirtualJoinViewBuilder> GetUsableViews(IEnumerable<VirtualJoinViewBuilder> views, DataSchema extendedDataSchema)
	{
		return views.Where(vjv => vjv.Build().GetStatus(extendedDataSchema) != VirtualJoinViewStatus.Broken);
	}

	internal VirtualJoinViewStatus GetStatus(DataSchema extendedDataSchema)
	{
		// A missing base table makes the view Broken. Relation or prompt problems only give
		// warnings, so those views stay usable.
		if (!extendedDataSchema.Tables.TryGet(BaseTableName, out var baseTableSchema))
		{
			return VirtualJoinViewStatus.Broken;
		}

		foreach (var relationPath in RelationPaths)
		{
			var currentTable = baseTableSchema;
			foreach (var relationName in relationPath.RelationNames)
			{
				if (!extendedDataSchema.Relations.TryGet(relationName, out var relation))
				{
					return VirtualJoinViewStatus.HasWarnings;
				}

				// Each relation's right table must be the current table, and the walk then moves
				// on to the left table. Example: base T with relation R (right T, left U) leads to
				// U.
				if (relation.RightTable.Name != currentTable.Name)
				{
					return VirtualJoinViewStatus.HasWarnings;
				}

				currentTable = relation.LeftTable;
			}
		}

		if (!ArePromptDefinitionsValid(extendedDataSchema))
		{
			return VirtualJoinViewStatus.HasWarnings;
		}

		return VirtualJoinViewStatus.Valid;
	}

	internal bool HasRequiredParameters(DataSchema extendedSchema)
	{
		var viewSchema = CreateSchema(extendedSchema, true, true);
		// A required named parameter counts as covered if it has a prompt or a predefined value.
		// Returns true if any required parameter is left uncovered.
		var namedParameterPrompts = new HashSet<string>(viewSchema.PromptDefinitions.Where(p => p.IsNamedParameterType).Select(p => p.Name));
		var predefinedParameters = new HashSet<string>(namedParameterValues.Select(n => n.Name));
		return viewSchema.NamedParameters.Any(np => np.IsRequired && !namedParameterPrompts.Contains(np.Name) && !predefinedParameters.Contains(np.Name));
	}

	protected override void WriteToXmlCore(XmlWriter writer)
	{
		writer.WriteStartElement(XmlLocalName);
		// Version 1 adds the Name element. The XML constructor reads Name only when the version is
		// at least 1, and older data leaves the name null.
		WriteVersionNumber(writer, 1);
		writer.WriteElementGuid(IdXmlElement, Id);
		writer.WriteElementStringEncoded(NameXmlElement, Name);
		writer.WriteElementStringEncoded(BaseTableXmlName, BaseTableName);
		writer.WriteElementString(AllowedImportModesXmlName, AllowedImportModes.ToString());
		writer.WriteElement(RelationPathsXmlName, RelationPaths);
		writer.WriteElement("ColumnRenames", ColumnRenames);
		writer.WriteElement("ColumnsHidden", ColumnsHidden);
		writer.WriteElement(PrimaryKeyColumnsXmlElements, primaryKeyColumns);
		writer.WriteElement(PromptDefinitionsXmlElement, PromptDefinitions);
		writer.WriteElement("HierarchyRenames", HierarchyRenames);

		writer.WriteStartElement(HiddenHierarchiesXmlElements);
		foreach (var hiddenHierarchy in HiddenHierarchies)
		{
			writer.WriteStartElement(HiddenHierarchyXmlElement);
			writer.WriteElementString(HierarchyXmlElement, hiddenHierarchy);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		writer.WriteStartElement(PartialHierarchiesXmlElements);
		foreach (var partialHierarchy in PartialHierarchies)
		{
			writer.WriteStartElement(PartialHierarchyXmlElement);
			writer.WriteElementString(HierarchyXmlElement, partialHierarchy);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		// The static filter is written as a list of one, which matches the reader's rule of zero
		// or exactly one StaticFilter element.
		if (staticFilter != null)
		{
			var staticFilters = new List<LimitModel> { staticFilter };
			writer.WriteElement(StaticFilterXmlElementName, staticFilters);
		}

		writer.WriteElement(NamedParameterValuesXmlElement, NamedParameterValues);

		if (AdditionalQueryParameters.Count > 0)
		{
			writer.WriteStartElement(AdditionalQueryParametersXmlElement);
			AdditionalQueryParameters.WriteToXml(writer);
			writer.WriteEndElement();
		}

		// Empty collections are skipped here. The reader then gets an empty list from the missing
		// element.
		if (columnDataTypeChanges.Any())
		{
			writer.WriteElement("ColumnDataTypeChanges", columnDataTypeChanges);
		}

		writer.WriteElement(UserDefinedColumnAttributesXml, userDefinedColumnAttributes);
		writer.WriteElement(UserDefinedNamedParameterAttributesXml, userDefinedNamedParameterAttributes);
		writer.WriteEndElement();
	}

	/// <summary>
	/// Checks the prompt definitions against the finished schema. A where-type prompt must name an
	/// existing column of the same value type, and a named-parameter prompt must name an existing
	/// named parameter of the same type. Returns false if any prompt breaks this rule after
	/// optional removal.
	/// </summary>
	static bool IsPromptDefinitionsCorrect(MutableDataTableSchema virtualJoinViewSchema, bool removeMissing)
	{
		bool missingAfterTheFilter = false;
		var promptDefinitions = virtualJoinViewSchema.PromptDefinitions;
		// RemoveAt(i--) steps the index back so the element that moves into slot i is checked on
		// the next pass. A foreach loop would throw, or skip that element, once the list changes.
		for (int i = 0; i < promptDefinitions.Count; i++) //i may be changed while iterating, hence don't convert to some nice iteration
		{
			var promptDefinition = promptDefinitions[i];
			if (promptDefinition.IsWhereParameterType)
			{
				if (!virtualJoinViewSchema.Columns.Contains(promptDefinition.Name))
				{
					if (removeMissing)
					{
						// A missing target is removed only when removeMissing is set. Otherwise it
						// counts as a fault and the prompt stays in place.
						promptDefinitions.RemoveAt(i--);
					}
					else
					{
						missingAfterTheFilter = true;
					}
				}
				else if (virtualJoinViewSchema.Columns[promptDefinition.Name].ValueType != promptDefinition.ValueType)
				{
					missingAfterTheFilter = true;
				}
			}
			else if (promptDefinition.IsNamedParameterType)
			{
				var promptedParam = virtualJoinViewSchema.NamedParameters.FirstOrDefault(p => p.Name == promptDefinition.Name);

				if (promptedParam == null)
				{
					if (removeMissing)
					{
						promptDefinitions.RemoveAt(i--);
					}
					else
					{
						missingAfterTheFilter = true;
					}
				}
				else if (promptedParam.ValueType != promptDefinition.ValueType)
				{
					missingAfterTheFilter = true;
				}
			}
		}

		return !missingAfterTheFilter;
	}

	static void ApplyRelationPaths(
		MutableDataTableSchema virtualJoinViewTable,
		DataSchema schema,
		IEnumerable<VirtualJoinViewRelationPath> relationPaths,
		HashSet<string> displayNamesToAvoid)
	{
		var usedNames = new HashSet<string>();
		usedNames.AddRange(virtualJoinViewTable.Columns.Select(c => c.Name));
		usedNames.AddRange(virtualJoinViewTable.Hierarchies.Select(c => c.Name));

		foreach (var relationPath in relationPaths)
		{
			//Keep track of replaced columns, for mapping prompt definitions.
			var destinationColumns = new Dictionary<string, MutableDataColumnSchema>();

			// The base table is looked up by the view table's name, which CreateSchema took from
			// the base table. Single throws if no table or several tables match.
			var baseTableSchema = schema.Tables.Single(t => t.Name == virtualJoinViewTable.Name);
			var relations = relationPath.RelationNames
				.SelectMany(relationName => schema.Relations.Where(r => r.Name == relationName))
				.ToList();
			// A relation name with no match, or with several matches, changes the count. The whole
			// path is then skipped, and no error is raised.
			if (relations.Count != relationPath.RelationNames.Count())
			{
				//Something is wrong with the relation path, ignore it.
				continue;
			}

			// The enumerator is shared across the recursion. Each step moves to whichever end of
			// the relation is not the current table.
			var targetTableSchema = GetRelationPathTargetTable(baseTableSchema, relations.GetEnumerator());

			var concatenatedPath = string.Join(RelationPathAttributeSeparatorChar.ToString(CultureInfo.InvariantCulture),
				relationPath.RelationNames);

			//Keep track of added columns, for adding to hierarchies.
			var newColumnFromColumn = new Dictionary<DataColumnSchema, MutableDataColumnSchema>();

			//Add new columns to table schema.
			foreach (var targetColumn in targetTableSchema.Columns)
			{
				// Example: column "Name" reached through relations R1 then R2 becomes
				// "Name#R1#R2". If that name is taken, CreateUniqueName makes it unique against
				// every name added so far.
				var columnName = targetColumn.Name + "#" + string.Join("#", relationPath.RelationNames);
				columnName = NameString.CreateUniqueName(columnName, usedNames);
				usedNames.Add(columnName);

				// Example: "City" through one relation keyed on column "CustId" gives "City
				// (CustId)". With several relations, the last relation is listed first.
				string uniqueDisplayName = CreateUniqueDisplayName(targetColumn.GetDisplayName(), relations);
				string displayName = GetDisplayName(targetColumn.Name, targetColumn.DisplayName, uniqueDisplayName, relationPath.ColumnRenames, displayNamesToAvoid);
				// The display name is reserved even for hidden columns, so revealing a column
				// later does not rename other columns.
				displayNamesToAvoid.Add(displayName);

				if (!relationPath.ColumnsHidden.Any(ch => ch.ColumnName == targetColumn.Name))
				{
					var columnSchema = virtualJoinViewTable.AddColumn(columnName, targetColumn.ValueType);

					columnSchema.DisplayName = displayName;
					columnSchema.Caption = targetColumn.Caption ?? targetColumn.GetDisplayName();
					columnSchema.UniqueDisplayName = uniqueDisplayName;
					columnSchema.RelationPath = relationPath.RelationNames.ToList();

					newColumnFromColumn.Add(targetColumn, columnSchema);

					//Copy attributes
					foreach (var attribute in targetColumn.Attributes)
					{
						// The source column may already have one of the three attributes added
						// next, which can happen when it comes from a nested view.
						columnSchema.Attributes.Add(attribute.Key, attribute.Value);
					}
					//Plus some special ones with the origin table and column, but leaves any attributes from below relations intact.
					if (!columnSchema.Attributes.ContainsKey(RelationPathAttributeName))
					{
						columnSchema.Attributes.Add(RelationPathAttributeName, concatenatedPath);
					}
					if (!columnSchema.Attributes.ContainsKey(OriginTableAttributeName))
					{
						columnSchema.Attributes.Add(OriginTableAttributeName, targetTableSchema.Name);
					}
					if (!columnSchema.Attributes.ContainsKey(OriginColumnAttributeName))
					{
						columnSchema.Attributes.Add(OriginColumnAttributeName, targetColumn.Name);
					}

					ApplyColumnDataTypeChange(columnSchema, relationPath.ColumnDataTypeChanges);

					destinationColumns[targetColumn.Name] = columnSchema;
				}
				else
				{
					//Clone the relation paths column as is
					MutableDataColumnSchema columnSchema = targetColumn.AsMutable();
					columnSchema.Name = columnName;
					columnSchema.DisplayName = displayName;
					destinationColumns[targetColumn.Name] = columnSchema;
				}
			}

			//Copy hierarchies.
			foreach (DataHierarchySchema targetHierarchy in targetTableSchema.Hierarchies)
			{
				var hierarchyName = targetHierarchy.Name + "#" + string.Join("#", relationPath.RelationNames);
				hierarchyName = NameString.CreateUniqueName(hierarchyName, usedNames);
				usedNames.Add(hierarchyName);

				string uniqueDisplayName = CreateUniqueDisplayName(targetHierarchy.GetDisplayName(), relations);
				string displayName = GetDisplayName(targetHierarchy.Name, targetHierarchy.DisplayName, uniqueDisplayName, relationPath.HierarchyRenames, displayNamesToAvoid);
				displayNamesToAvoid.Add(displayName);

				if (!relationPath.HiddenHierarchies.Contains(targetHierarchy.Name) &&
				    targetHierarchy.Columns.All(c => newColumnFromColumn.ContainsKey(c)))
				{
					var sourceHierarchySchema =
						virtualJoinViewTable.AddHierarchy(hierarchyName, targetHierarchy.HierarchyType);
					sourceHierarchySchema.DisplayName = displayName;
					sourceHierarchySchema.UniqueDisplayName = uniqueDisplayName;
					sourceHierarchySchema.RelationPath = relationPath.RelationNames.ToList();

					foreach (var sourceColumn in targetHierarchy.Columns)
					{
						// Hierarchies using a hidden column are skipped above, because hidden
						// columns are never added to newColumnFromColumn.
						var clonedColumn = newColumnFromColumn[sourceColumn];
						sourceHierarchySchema.Columns.Add(clonedColumn);
					}

					foreach (var sourceAttribute in targetHierarchy.Attributes)
					{
						sourceHierarchySchema.Attributes.Add(sourceAttribute.Key, sourceAttribute.Value);
					}

					//Plus some special ones with the origin table and column, but leaves any attributes from below relations intact.
					if (!sourceHierarchySchema.Attributes.ContainsKey(RelationPathAttributeName))
					{
						sourceHierarchySchema.Attributes.Add(RelationPathAttributeName, concatenatedPath);
					}
					if (!sourceHierarchySchema.Attributes.ContainsKey(OriginTableAttributeName))
					{
						sourceHierarchySchema.Attributes.Add(OriginTableAttributeName, targetTableSchema.Name);
					}
					if (!sourceHierarchySchema.Attributes.ContainsKey(OriginColumnAttributeName))
					{
						sourceHierarchySchema.Attributes.Add(OriginColumnAttributeName, targetHierarchy.Name);
					}
				}
			}

			var usedNamedParameterNames = new HashSet<string>(virtualJoinViewTable.NamedParameters.Select(p => p.Name));
			//Copy named parameters
			foreach (var namedParameter in targetTableSchema.NamedParameters)
			{
				//if a named parameter is already defined in virtual view, then not add it again
				//it's then up to the caller to loosen the virtual view from 
				//named parameters maybe already expanded by an underlying view
				if (usedNamedParameterNames.Add(namedParameter.Name))
				{
					var namedParameterClone = namedParameter.AsMutable();
					namedParameterClone.RelationPath = relationPath.RelationNames.ToList();
					virtualJoinViewTable.NamedParameters.Add(namedParameterClone);
				}
			}

			//Copy prompt definitions.
			foreach (var promptDefinition in relationPath.PromptDefinitions)
			{
				var clone = promptDefinition.AsMutable();

				if (promptDefinition.IsWhereParameterType)
				{
					clone.RelationPath = relationPath.RelationNames.ToList();
				}

				// Only where prompts are remapped, to the mangled column name. They take the
				// path's type changes, not the base-level changes.
				if (promptDefinition.IsWhereParameterType && destinationColumns.TryGetValue(promptDefinition.Name, out var targetColumn))
				{
				    var typeChanges = relationPath.ColumnDataTypeChanges;

				    ApplyPromptDefinitionDataTypeChange(clone, typeChanges);

                    clone.Name = targetColumn.Name;
					clone.DisplayName = targetColumn.DisplayName;
				}

				virtualJoinViewTable.PromptDefinitions.Add(clone);
			}
		}
	}

	/// <summary>
	/// Returns the display names that appear more than once across base columns, base hierarchies
	/// and the last table of each relation path. Base names are recorded first, so a joined name
	/// that equals a base name is counted as a duplicate.
	/// </summary>
	static IEnumerable<string> GetDuplicateDisplayNames(MutableDataTableSchema virtualJoinViewSchema, DataSchema schema, IEnumerable<VirtualJoinViewRelationPath> relationPaths)
	{
		var usedNames = new HashSet<string>();
		var columnDuplicates = GetDuplicateDisplayNames(virtualJoinViewSchema.Columns, usedNames, c => c.GetDisplayName());
		var hierarchyDuplicates = GetDuplicateDisplayNames(virtualJoinViewSchema.Hierarchies, usedNames, h => h.GetDisplayName());

		var relationDuplicates = Enumerable.Empty<string>();
		foreach (var relationPath in relationPaths)
		{
			// Only the last relation's left table is checked. That is taken to be the path's
			// target table.
			if (schema.Relations.TryGet(relationPath.RelationNames.Last(), out var relation))
			{
				var relationColumnDuplicates = GetDuplicateDisplayNames(relation.LeftTable.Columns, usedNames, c => c.GetDisplayName());
				var relationHierarchyDuplicates = GetDuplicateDisplayNames(relation.LeftTable.Hierarchies, usedNames, h => h.GetDisplayName());
				relationDuplicates = relationDuplicates.Concat(relationColumnDuplicates).Concat(relationHierarchyDuplicates);
			}
		}

		return columnDuplicates.Concat(hierarchyDuplicates).Concat(relationDuplicates);
	}

	static IEnumerable<string> GetDuplicateDisplayNames<T>(IEnumerable<T> items, ISet<string> usedNames, Func<T, string> nameGetter)
	{
		foreach (var item in items)
		{
			string itemName = nameGetter(item);
			if (!usedNames.Add(itemName))
			{
				yield return itemName;
			}
		}
	}

	/// <summary>
	/// An explicit rename always wins and skips the collision check. Otherwise the display name, or
	/// else the raw name, is used when it is free. Failing that, a unique variant is built from
	/// uniqueDisplayName. The caller must reserve the result.
	/// </summary>
	static string GetDisplayName(string name, string displayName, string uniqueDisplayName, IEnumerable<ColumnRename> columnRenames, HashSet<string> namesToAvoid)
	{
		// SingleOrDefault throws if two renames share the same original name.
		var rename = columnRenames.SingleOrDefault(ren => ren.OriginalColumnName == name);
		if (rename != null)
		{
			return rename.RenamedColumnName;
		}

		displayName = displayName ?? name;
		if (!namesToAvoid.Contains(displayName))
		{
			return displayName;
		}

		uniqueDisplayName = uniqueDisplayName ?? displayName;
		return NameString.CreateUniqueNameUsingSet(uniqueDisplayName, namesToAvoid, out _);
	}

	static string CreateUniqueDisplayName(string displayName, IEnumerable<DataRelationSchema> relations)
	{
		var relationDisplayNames = relations.Reverse().Select(r =>
			string.Join(" & ", r.ColumnPairs.Select(cp => cp.Item2.UniqueDisplayName ?? cp.Item2.GetDisplayName())));
		return displayName + " (" + string.Join(", ", relationDisplayNames) + ")";
	}

	static DataTableSchema GetRelationPathTargetTable(DataTableSchema fromTableSchema, IEnumerator<DataRelationSchema> relations)
	{
		if (!relations.MoveNext())
		{
			return fromTableSchema;
		}

		var relation = relations.Current;
		var nextTable = ReferenceEquals(relation.LeftTable, fromTableSchema) ? relation.RightTable : relation.LeftTable;
		return GetRelationPathTargetTable(nextTable, relations);
	}

	/// <summary>
	/// Builds the schema twice, with and without hides. A where prompt on a column that exists only
	/// because hides were dropped is allowed. Any other missing target, or any type mismatch, is
	/// invalid.
	/// </summary>
	bool ArePromptDefinitionsValid(DataSchema extendedSchema)
	{
		var viewSchema = CreateSchema(extendedSchema, false, false);
		// The path hides are stripped too, so columns hidden inside relation paths also count as
		// existing.
		var relationPathsWithoutHides = RelationPaths.Select(p => p.AsMutable().AsImmutableWithoutHides()).ToArray();
		var schemaWithoutHides = CreateSchema(
			BaseTableName,
			AllowedImportModes,
			extendedSchema,
			relationPathsWithoutHides,
			ColumnRenames,
			new List<ColumnHide>(),
			ColumnDataTypeChanges,
			PrimaryKeyColumns,
			HierarchyRenames,
			new List<string>(),
			PartialHierarchies,
			PromptDefinitions,
			userDefinedColumnAttributes,
			userDefinedNamedParameterAttributes,
			false,
			false).AsImmutable();

		foreach (var promptDefinition in schemaWithoutHides.PromptDefinitions)
		{
			if (promptDefinition.IsWhereParameterType)
			{
				if (!viewSchema.Columns.ContainsKey(promptDefinition.Name) && schemaWithoutHides.Columns.ContainsKey(promptDefinition.Name))
				{
					//The prompted column exists but is hidden.
					continue;
				}

				if (!viewSchema.Columns.TryGet(promptDefinition.Name, out var column) || column.ValueType != promptDefinition.ValueType)
				{
					return false;
				}
			}
			else if (!schemaWithoutHides.NamedParameters.TryGet(promptDefinition.Name, out var namedParameter) ||
			         promptDefinition.ValueType != namedParameter.ValueType)
			{
				return false;
			}
		}

		return true;
	}
}
}
