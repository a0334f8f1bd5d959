using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A mutable representation of the schema of a virtual data table.
	/// </summary>
	[DataAccessApi]
	public sealed class MutableDataTableSchema
	{
		private readonly IDictionary<string, string> attributes;
		private readonly MutableDataColumnSchemaCollection columns;
		private readonly MutableDataHierarchySchemaCollection hierarchies;
		private readonly IList<MutableDataTableConstraintSchema> constraints;
		private readonly IList<MutableDataTableNamedParameter> namedParameters;
		private readonly IList<MutablePromptDefinition> promptDefinitions;
		private string name;
		private string displayName;
		private AllowedImportModes allowedImportModes;

		/// <summary>
		/// Initializes a new instance of the <see cref="MutableDataTableSchema"/> class.
		/// </summary>
		/// <param name="name">The name of the data table schema. This should be a valid Elteno identifier.</param>
		/// <param name="displayName">The display name of the data table schema. This is the name which will be used in
		/// the UI when creating the data source.</param>
		public MutableDataTableSchema(string name, string displayName)
		{
			this.name = name;
			this.displayName = displayName;
			allowedImportModes = AllowedImportModes.All;
			attributes = new Dictionary<string, string>();
			columns = new MutableDataColumnSchemaCollection();
			hierarchies = new MutableDataHierarchySchemaCollection();
			constraints = new List<MutableDataTableConstraintSchema>();
			namedParameters = new List<MutableDataTableNamedParameter>();
			promptDefinitions = new List<MutablePromptDefinition>();	
		}

		/// <summary>
		/// Gets or sets the name of this table schema. This name will be used internally, and should be a valid Elteno identifier.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets the display name of this table schema. This is the name which will be used in the UI when creating the datasource.
		/// </summary>
		public string DisplayName
		{
			get { return displayName; }
			set { displayName = value; }
		}

		/// <summary>
		/// Gets or sets the allowed import modes for the table.
		/// The default is <see cref="AllowedImportModes.All"/>
		/// </summary>
		public AllowedImportModes AllowedImportModes
		{
			get { return allowedImportModes; }
			set { allowedImportModes = value; }
		}

		/// <summary>
		/// Gets the read/write dictionary of attributes for this table.
		/// </summary>
		public IDictionary<string, string> Attributes
		{
			get { return attributes; }
		}

		/// <summary>
		/// Gets the collection of columns in this schema.
		/// </summary>
		public MutableDataColumnSchemaCollection Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Gets the collection of hierarchies in this schema.
		/// </summary>
		public MutableDataHierarchySchemaCollection Hierarchies
		{
			get { return hierarchies; }
		}

		/// <summary>
		/// Gets the constraints in this schema.
		/// </summary>
		public IList<MutableDataTableConstraintSchema> Constraints
		{
			get { return constraints; }
		}

		/// <summary>
		/// Gets the collection of available named parameters.
		/// </summary>
		public IList<MutableDataTableNamedParameter> NamedParameters
		{
			get { return namedParameters; }
		}

		/// <summary>
		/// Gets the collection of prompt definitions.
		/// </summary>
		internal IList<MutablePromptDefinition> PromptDefinitions
		{
			get { return promptDefinitions; }
		}

		/// <summary>
		/// Converts this mutable table schema into an immutable <see cref="DataTableSchema"/>.
		/// </summary>
		public DataTableSchema AsImmutable()
		{
			// Convert all columns, we need them first to be able to build hierarchies and contstraints.
			var immutableColumns = columns
				.Select(c => c.AsImmutable()).ToList();
			// ToDictionary throws ArgumentException if two columns share a name, so a duplicate
			// added straight into Columns (bypassing AddColumn) fails here rather than at
			// insertion.
			var immutableColumnsDictionary = immutableColumns.ToDictionary(c => c.Name);

			// Convert all hierarchies
			var immutableHierarchies =
				hierarchies.Select(h => h.AsImmutable(immutableColumnsDictionary));

			// Convert all table constraints
			var immutableConstraints = constraints
				.Select(c => c.AsImmutable(immutableColumns))
				.Where(c => c != null);

			var immutableNamedParameters = namedParameters.Select(n => n.AsImmutable());

			var mutablePromptDefinitions = PromptDefinitions.Select(mp => mp.AsImmutable());

			return new DataTableSchema(name,
				displayName,
				allowedImportModes,
				attributes,
				immutableColumns,
				immutableHierarchies,
				immutableConstraints,
				immutableNamedParameters,
				mutablePromptDefinitions);
		}

		/// <summary>
		/// Adds a simple data column to this schema and returns it.
		/// </summary>
		/// <param name="columnName">The name of the column.</param>
		/// <param name="valueType">The value type of the column.</param>
		/// <returns>The added column.</returns>
		/// <exception cref="ArgumentException">If the table already contains a column with the given name.</exception>
		public MutableDataColumnSchema AddColumn(string columnName, DataValueType valueType)
		{
			// Duplicate names are rejected only through this method; the message names the table
			// by its display name, not its internal name.
			Robustness.ValidateArgumentSatisfiesCondition(!Columns.Contains(columnName),
				"columnName",
				"The table '{0}' already contains a column '{1}'.",
				displayName,
				columnName);
			var result = new MutableDataColumnSchema(columnName, valueType);
			Columns.Add(result);
			return result;
		}

		/// <summary>
		/// Adds a data hierarchy to this table and returns it.
		/// </summary>
		/// <remarks>
		/// After adding this hierarchy, you should set its properties (see <see cref="MutableDataHierarchySchema.Levels"/>).
		/// </remarks>
		public MutableDataHierarchySchema AddHierarchy(string name, DataHierarchyType hierarchyType)
		{
			// Hierarchy names are not checked for duplicates here, unlike column names.
			var result = new MutableDataHierarchySchema(name, hierarchyType);
			hierarchies.Add(result);
			return result;
		}
		
		/// <summary>
		/// Adds a constraint to this table.
		/// </summary>
		/// <remarks>
		/// If the constraint type is <see cref="DataTableConstraintType.PrimaryKey"/>
		/// there must not already be a primary key constraint on the table.
		/// </remarks>
		/// <param name="constraintName">The name of the constraint.</param>
		/// <param name="type">The constraint type.</param>
		/// <param name="columns">The columns included in the constraint.</param>
		/// <exception cref="ArgumentException">If there already is a primary key constraint present in the table.</exception>
		public void AddConstraint(string constraintName, DataTableConstraintType type, params MutableDataColumnSchema[] columns)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("constraintName", constraintName);
			// Any() throws if columns is null, which happens only when a caller passes an explicit
			// null array rather than no arguments.
			Robustness.ValidateArgumentSatisfiesCondition(columns.Any(),
				"columns",
				"There are no columns in the enumeration.");

			// Only one primary key is allowed per table; other constraint types may repeat, and
			// constraint names are not checked for duplicates.
			if (type == DataTableConstraintType.PrimaryKey)
			{
				Robustness.ValidateArgumentSatisfiesCondition(!Constraints.Any(c => c.ConstraintType == DataTableConstraintType.PrimaryKey),
					"type",
					"A primary key constraint is already present in table '{0}'.",
					displayName);
			}

			var tableConstraint = new MutableDataTableConstraintSchema(constraintName, type);
			// The constraint holds the mutable column objects themselves, so renaming a column
			// later changes what the constraint points at.
			foreach (var columnSchema in columns)
			{
				tableConstraint.Columns.Add(columnSchema);
			}
			Constraints.Add(tableConstraint);
		}

		/// <summary>
		/// Adds a <see cref="DataTableNamedParameter"/> to the data table schema.
		/// </summary>
		/// <returns>An instance of <see cref="MutableDataTableNamedParameter"/> </returns>
		public MutableDataTableNamedParameter AddNamedParameter(string name, DataValueType valueType, Query.ExternalTypeInfo externalType)
		{
			var result = new MutableDataTableNamedParameter(name, valueType, externalType);
			namedParameters.Add(result);
			return result;
		}
	}
}
