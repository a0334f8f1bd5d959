/*
 * Captures a snapshot of one data column for the data panel, built entirely in the constructor
 * from the column, its values node, its owning table and the table's producer schema. Cube
 * metadata properties read from the values node decide whether the column counts as a measure, a
 * dimension or neither, and supply its measure groups, dimension name and display-folder path.
 * GetPropertyValue and HasPropertyValue answer a fixed set of derived names case-insensitively and
 * fall back to the raw values-node properties for any other name. Only the property reads through
 * TryGetProperty go back to the live values node after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A reference to a data column in the data panel.
	/// </summary>
	[Immutable]
	internal sealed class DataPanelColumn : INamable, ISearchablePropertyContainer
	{
		/// <summary>
		/// Derived property names that GetPropertyValue and HasPropertyValue match with
		/// OrdinalIgnoreCase, so "Folder" and "folder" resolve alike.
		/// </summary>
		internal const string DisplayFolderPropertyName = "folder";
		internal const string DimensionPropertyName = "dimension";
		internal const string IsMeasurePropertyName = "ismeasure";
		internal const string IsDimensionPropertyName = "isdimension";
        private const string DataTypePropertyName = "datatype";

        /// <summary>
        /// Handle to the column's values node; every TryGetProperty call, including the
        /// constructor's, reads through it.
        /// </summary>
        private readonly DocumentNodeHandle<DataColumnValues> dataColumnValues;
		private readonly string dimensionName;
		/// <summary>
		/// Display-folder segments from outermost to innermost; empty when the column has no
		/// DisplayFolder property.
		/// </summary>
		private readonly IList<string> folderPath;
        private readonly List<string> measureGroups;
        /// <summary>
        /// Filled only for hierarchy columns and index-aligned with levelExpressions, so entry i of
        /// both lists describes level i.
        /// </summary>
        private readonly List<string> levelDisplayNames;
        private readonly List<string> levelExpressions;

		/// <summary>
		/// Stays None unless EltenoCubeEntityType holds one of the recognised values.
		/// </summary>
		private readonly CubeColumnType type;
        private readonly string relationPath;

        /// <summary>
        /// Creates a new instance of <see cref="DataPanelColumn" />.
        /// </summary>
        /// <param name="dataColumn">Column to create DataColumn</param>
        public DataPanelColumn(DataColumn dataColumn)
		{
			// Must be assigned before any TryGetProperty call below, since those calls dereference
			// this handle.
			this.dataColumnValues = new DocumentNodeHandle<DataColumnValues>(dataColumn.Values);

		    this.type = CubeColumnType.None;

            string cubeEntityType;
            // Any value other than the five listed cases, or no property at all, leaves the type
            // as None, so both IsMeasure and IsDimension are false.
            if (TryGetProperty("EltenoCubeEntityType", out cubeEntityType))
            {
                switch (cubeEntityType)
                {
                case "Measure":
                    this.type = CubeColumnType.Measure;
                    break;

                case "Dimension":
                case "Hierarchy":
                case "Level":
                case "NamedSet":
                    this.type = CubeColumnType.Dimension;
                    break;
                }
            }

            this.measureGroups = new List<string>();

			string measureGroupName;
			if (TryGetProperty("MeasureGroupName", out measureGroupName))
			{
				// Blank entries are dropped and the rest trimmed, so "Sales, ,Costs " gives
				// ["Sales", "Costs"].
				foreach (string mGroupName in measureGroupName.Split(','))
				{
					if (!string.IsNullOrWhiteSpace(mGroupName))
					{
						this.measureGroups.Add(mGroupName.Trim());
					}
				}
			}

		    // The dimension name is read only for dimension-type columns; measures and untyped
		    // columns keep a null DimensionName.
		    if (this.type == CubeColumnType.Dimension)
		    {
                string dimName;
                if (TryGetProperty("DimensionUniqueName", out dimName))
                {
                    // Bracket characters are stripped from the ends first, then whitespace, so
                    // "[Product]" becomes "Product".
                    dimName = dimName.Trim(new[] {'[', ']'});
                    dimName = dimName.Trim();
                    this.dimensionName = dimName;
                }
            }

			this.folderPath = new List<string>();
			string displayFolder;
			if (TryGetProperty("DisplayFolder", out displayFolder))
			{
				// Both slash kinds separate segments and empty pieces are discarded, so
				// "Sales\\Regional//North" gives ["Sales", "Regional", "North"].
				this.folderPath = displayFolder
					.Split('\\', '/')
					.Where(s => !string.IsNullOrWhiteSpace(s))
					.ToList();
			}

			this.levelDisplayNames = new List<string>();
            this.levelExpressions = new List<string>();
            // Level names and expressions are copied one level at a time so the two lists stay the
            // same length and order.
            if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy)
            {
                HierarchyDefinition hierarchyDefinition = dataColumn.As<HierarchyColumn>().HierarchyDefinition;

                for (int levelIndex = 0; levelIndex < hierarchyDefinition.LevelCount; levelIndex++)
                {
                    this.levelDisplayNames.Add(hierarchyDefinition.GetLevelDisplayName(levelIndex));
                    this.levelExpressions.Add(hierarchyDefinition.GetLevelExpression(levelIndex));
                }
            }

            // Cache interesting stuff.
            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            this.DocumentNodeId = dataColumn.Id;
			this.TableName = table.Name;

			this.Name = dataColumn.Properties.Name;
			this.Description = dataColumn.Properties.Description;
			var dataType = dataColumn.Properties.DataType;
			// A column without a data type reports an empty name rather than null, so the datatype
			// property is always present.
			this.DataTypeName = dataType == null ? string.Empty : dataType.Name;

		    this.Category = ColumnCategories.GetCategory(dataColumn);
			this.IsHierarchy = dataColumn.Properties.ColumnType == DataColumnType.Hierarchy;
			this.IsExternal = dataColumn.Values.IsExternal;
			// Empty unless the producer exposes a table schema and the column has an external id.
			this.relationPath = GetRelationPath(table, dataColumn);
        }

	    public ColumnCategory Category { get; set; }

		public string DataTypeName { get; private set; }

		public Guid DocumentNodeId { get; private set; }

		public bool IsExternal { get; private set; }

		public bool IsHierarchy { get; private set; }

		public string TableName { get; private set; }

		public IList<string> MeasureGroups
		{
			get { return this.measureGroups; }
		}

		public string DimensionName
		{
			get { return this.dimensionName; }
		}

		public IList<string> FolderPath
		{
			get { return this.folderPath; }
		}

		public bool IsDimension
		{
			get { return this.type == CubeColumnType.Dimension; }
		}

		public bool IsMeasure
		{
			get { return this.type == CubeColumnType.Measure; }
		}

		/// <summary>
		/// A measure with no measure group falls into the resource-named "other" group.
		/// </summary>
		public bool IsInOtherMeasureGroup
		{
			get { return this.IsMeasure && this.MeasureGroups.Count == 0; }
		}

        /// <summary>
        /// True for a dimension-type column that lists no measure groups of its own.
        /// </summary>
        public bool IsInDimensionButNotInMeasureGroup
		{
			get { return this.IsDimension && this.MeasureGroups.Count == 0; }
        }

		public bool IsInFolder
		{
			get { return this.FolderPath.Count > 0; }
		}

        public List<string> LevelDisplayNames
        {
            get { return this.levelDisplayNames; }
        }

        public List<string> LevelExpressions
        {
            get { return this.levelExpressions; }
        }

        public string RelationPath
        {
            get { return this.relationPath; }
        }

		public string Name { get; private set; }

		public string Description { get; private set; }

		/// <summary>
		/// Returns a string for the data type, the dimension and the two flags, a string array for
		/// folder and measure groups, and otherwise the raw values-node property or null.
		/// </summary>
		public object GetPropertyValue(string propertyName)
		{
			if (DataPanelColumn.DataTypePropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return this.DataTypeName;
			}

			// A measure without groups yields the single "other" name; a dimension gets its own
			// groups plus the "other" name appended; anything else gets its groups, possibly an
			// empty array.
			if ("MeasureGroupName".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				if (this.IsInOtherMeasureGroup)
				{
					return Resources.DataPanel_OtherMeasureGroupName;
				}

				if (this.IsDimension)
				{
					var measureGroups = new List<string>();
					measureGroups.AddRange(this.MeasureGroups);
					measureGroups.Add(Resources.DataPanel_OtherMeasureGroupName);
					return measureGroups.ToArray();
				}

				return this.MeasureGroups.ToArray();
			}

			if (DataPanelColumn.DisplayFolderPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return this.FolderPath.ToArray();
			}

			if (DataPanelColumn.DimensionPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return this.DimensionName;
			}

			if (DataPanelColumn.IsMeasurePropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				// InvariantCulture keeps the text as "True" or "False" whatever the user's locale.
				return this.IsMeasure.ToString(Localization.InvariantCulture);
			}

			if (DataPanelColumn.IsDimensionPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return this.IsDimension.ToString(Localization.InvariantCulture);
			}

			object value;
			// Names not handled above are looked up on the values node; a missing property gives
			// null.
			return this.TryGetProperty(propertyName, out value) ? value : null;
		}

		/// <summary>
		/// Returns true for the data type and both flag names, and otherwise reports presence by
		/// the same rules GetPropertyValue uses for its derived names, or by the values node for
		/// any other name.
		/// </summary>
		public bool HasPropertyValue(string propertyName)
		{
			if (DataPanelColumn.DataTypePropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if ("MeasureGroupName".Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				// True when the column lists groups, or when it is a measure shown under the
				// "other" group.
				return this.MeasureGroups.Count > 0 || IsInOtherMeasureGroup;
			}

			if (DataPanelColumn.DisplayFolderPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return this.IsInFolder;
			}

			if (DataPanelColumn.DimensionPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return this.IsDimension;
			}

			if (DataPanelColumn.IsMeasurePropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (DataPanelColumn.IsDimensionPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

		    object value;
		    if (TryGetProperty(propertyName, out value))
		    {
		        return true;
		    }

			return false;
		}

		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Finds the column's relation-path attribute in the producer's schema, checking column
		/// schemas before hierarchy schemas, so a column match wins.
		/// </summary>
		private static string GetRelationPath(DataTable dataTable, DataColumn dataColumn)
		{
            var conn = dataTable.Producer as IConnectorInDbColumnProducer;
            if (conn == null)
            {
                return String.Empty;
            }

            string externalId = dataColumn.Properties.ExternalId;
            if (externalId == null)
            {
                return String.Empty;
            }

            string relationPath;
            DataColumnSchema columnSchema;
            // The external id is used as the key into the schema's column collection.
            if (conn.TableSchema.Columns.TryGet(externalId, out columnSchema))
            {
                if (columnSchema.Attributes.TryGetValue("VirtualJoinView.RelationPath", out relationPath))
                {
                    return relationPath;
                }
            }

            DataHierarchySchema hierarchySchema;
            // Hierarchy columns are found here when no column schema matched or the matched one
            // lacked the attribute.
            if (conn.TableSchema.Hierarchies.TryGet(externalId, out hierarchySchema))
            {
                if (hierarchySchema.Attributes.TryGetValue("VirtualJoinView.RelationPath", out relationPath))
                {
                    return relationPath;
                }
            }

            return String.Empty;

		}

		/// <summary>
		/// Generic pass-through to the values node, used both for the cube metadata in the
		/// constructor and for the fallback lookups.
		/// </summary>
		private bool TryGetProperty<T>(string propertyName, out T value)
		{
		    return this.dataColumnValues.Node.TryGetProperty<T>(propertyName, out value);
		}

		/// <summary>
		/// None marks a column with no recognised cube entity type.
		/// </summary>
		private enum CubeColumnType
		{
			None,
			Measure,
			Dimension,
		}
	}
}
