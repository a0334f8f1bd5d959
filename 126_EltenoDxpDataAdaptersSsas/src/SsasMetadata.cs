using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using log4net;
using Microsoft.AnalysisServices.AdomdClient;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Debugging;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.Ssas.Properties;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
	using Hierarchy = Microsoft.AnalysisServices.AdomdClient.Hierarchy;
	using PropertyCollection = Microsoft.AnalysisServices.AdomdClient.PropertyCollection;
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	internal sealed class SsasMetadata : MdolapMetadata
	{
		// Cannot construct a valid MetadataLoader without certain information; do not construct the default constructor.
		#region Constructor

		public SsasMetadata([NotNull] XmlElement metadataElement)
		{
			// Only metadata stored under the "SSAS" root element with version "1" is read back.
			Deserialize(MetadataXml.SelectMetadataRoot(metadataElement, MetadataXmlLocalName, "1"));
		}

		internal SsasMetadata([NotNull] string naturalCubeName, int localeIdentifier, [NotNull] string defaultMeasureUniqueName)
			: base(naturalCubeName, localeIdentifier, defaultMeasureUniqueName)
		{
		}

		#endregion

		/// <summary>
		/// Attempt to load metadata for the given connection parameters.
		/// </summary>
		public static DataAdapterMethodError Load([NotNull] AdomdOdboConnectionSettings connectionSettings, [CanBeNull] AdomdConnection adomdConnection, [CanBeNull] out AdapterDataSchema adapterSchema)
		{
			adapterSchema = null;
			var cubeName = connectionSettings.CubeName;

			try
			{
				// Load some cube-specific metadata needed to safely construct an SsasMetadata.
				int localeIdentifier;
				string defaultMeasureUniqueName;
				LoadSpecialCubeProperties(cubeName, adomdConnection, out localeIdentifier, out defaultMeasureUniqueName);

				// Load metadata from the ADOMD client.
				var ssasMetadata = new SsasMetadata(cubeName, localeIdentifier, defaultMeasureUniqueName);
				// The connection cannot be null here, because LoadSpecialCubeProperties has
				// already thrown for a null connection.
				ssasMetadata.Load(adomdConnection.Cubes[cubeName]);
				// Levels must already be loaded, because measure group names are attached to the
				// levels of each dimension found.
				ssasMetadata.LoadMeasureGroupsMetadata(adomdConnection);
				// This must run after Load and LoadMeasureGroupsMetadata: it resolves each named
				// set's top level through LookUpLevel and copies that level's MeasureGroupName, so
				// both the levels and their measure groups have to exist first.
				ssasMetadata.FixNamedSets(adomdConnection);

				adapterSchema = new AdapterDataSchema(ssasMetadata.CreateSchema().AsImmutable(), ssasMetadata);
				return null;
			}
			catch (AdomdException ex)
			{
				Logger.Error(string.Format(CultureInfo.CurrentCulture, Mdolap.Properties.Resources.ErrorMessageFormat_MetadataLoader_Load, cubeName, connectionSettings.DatabaseName), ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
			catch (DataAdapterMethodException ex)
			{
				Logger.Error(string.Format(CultureInfo.CurrentCulture, Mdolap.Properties.Resources.ErrorMessageFormat_MetadataLoader_Load, cubeName, connectionSettings.DatabaseName), ex);
				return ex.Error;
			}
		}

		/// <summary>
		/// Prepares and archives metadata for serialization.
		/// </summary>
		public override void WriteToXmlCore([NotNull] XmlWriter writer)
		{
			Serialize(writer, new MdolapMetadataSerializer1(writer, Logger));
		}

		// This method exists to isolate dependency between classes.
		public override MdxTranslationEnvironment CreateMdxTranslationEnvironment()
		{
			return new SsasMdxTranslationEnvironment(this, Settings.Default.MdxExpressionTreeDepthLimit);
		}

		private static readonly ILog Logger = LogManager.GetLogger(typeof(SsasMetadata));
		private const string MetadataXmlLocalName = "SSAS";
		private const string MeasuresDimensionNameConstant = "Measures";
		private const string MemberCaptionSuffix = ".[MEMBER_CAPTION]";

		/// <summary>
		/// Reads the cube's language and default measure.
		/// </summary>
		private static void LoadSpecialCubeProperties([NotNull] string naturalCubeName, [CanBeNull] AdomdConnection connection, out int localeIdentifier, out string defaultMeasureUniqueName)
		{
			if (connection == null)
			{
				// Metadata cannot be loaded without a connection; this exception is turned into
				// the returned error by Load.
				throw new DataAdapterMethodException(new DataAdapterConnectionUnknownError(Resources.ConnectionIsNull));
			}

			localeIdentifier = 0;
			defaultMeasureUniqueName = string.Empty;

			var mdx = string.Format(CultureInfo.InvariantCulture, "SELECT MEASURES ON 0 FROM {0} CELL PROPERTIES LANGUAGE", MdolapUtilityMethods.MakeMdxSafeName(naturalCubeName));
			CellSet cellSet = new AdomdCommand(mdx, connection).ExecuteCellSet();
			CellCollection cells = cellSet.Cells;
			if (cells.Count > 0)
			{
				CellProperty languageProperty = cells[0].CellProperties["LANGUAGE"];
				if (languageProperty != null && languageProperty.Value != null)
				{
					// The LANGUAGE cell property arrives boxed as an unsigned integer, so it must
					// be unboxed as uint before it is converted to int; a direct (int) cast on the
					// boxed value would throw InvalidCastException.
					localeIdentifier = (int)(uint)languageProperty.Value;
				}

				// The first member on the measures axis is used as the default measure. When the
				// cell set has no cells, the default stays an empty string and the locale stays 0.
				defaultMeasureUniqueName = cellSet.Axes[0].Positions[0].Members[0].UniqueName;
			}
		}

		/// <summary>
		/// Loads metadata for a given cube.
		/// </summary>
		private void Load([NotNull] CubeDef cubeDef)
		{
			if (Logger.IsTraceEnabled())
			{
				MdolapDebugHelper.TracePropertyCollection(Logger, 1, "AdomdClient.CubeDef: " + cubeDef.Name, cubeDef.Properties);
			}

			Description = cubeDef.Description;

			LoadCubeProperties(cubeDef);
			LoadCubeMeasures(cubeDef);
			LoadCubeDimensions(cubeDef);
			LoadCubeNamedSets(cubeDef);
		}

		private void LoadCubeProperties([NotNull] CubeDef cubeDef)
		{
			// Process metadata CUBE_PROPERTIES.
			// For the required cube property names, see: http://msdn.microsoft.com/en-us/library/ms126173.aspx
			foreach (Property property in cubeDef.Properties)
			{
				// If the property value is null, an empty string is stored.
				CubeProperties.Add(property.Name, property.Value != null ? property.Value.ToString() : string.Empty);
			}
		}

		private void LoadCubeMeasures([NotNull] CubeDef cubeDef)
		{
			// Process metadata MEASURES.
			// For the required property names, see: http://msdn.microsoft.com/en-us/library/ms126176.aspx
			foreach (Measure measure in cubeDef.Measures)
			{
				Property expressionProperty = measure.Properties.Find("EXPRESSION");
				// A measure with a non-blank EXPRESSION is treated as calculated; a missing, null
				// or whitespace expression makes it a stored measure.
				var measureType = string.IsNullOrWhiteSpace(expressionProperty == null || expressionProperty.Value == null ? null : expressionProperty.Value.ToString()) ? MeasureType.Regular : MeasureType.CalculatedMeasure;

				Property measureIsVisibleProperty = measure.Properties.Find("MEASURE_IS_VISIBLE");
				bool isVisible;
				// If the visibility property is absent or null, the measure is visible; if it is
				// present but not a parseable boolean, the measure is hidden.
				if (measureIsVisibleProperty == null || measureIsVisibleProperty.Value == null)
				{
					isVisible = true;
				}
				else if (!bool.TryParse(measureIsVisibleProperty.Value.ToString(), out isVisible))
				{
					isVisible = false;
				}

				AdomdOdboUtilities.AddMeasure(measure.UniqueName, measure.Caption, measure.Description, measure.Properties, measureType, isVisible, this, Logger);
			}
		}

		private void LoadCubeDimensions([NotNull] CubeDef cubeDef)
		{
			// The Measures dimension is skipped here, comparing names without regard to case,
			// because measures were loaded separately by LoadCubeMeasures.
			foreach (var adomdDimension in cubeDef.Dimensions.Cast<Dimension>().Where(dimension => !MeasuresDimensionNameConstant.Equals(dimension.Name, StringComparison.OrdinalIgnoreCase)))
			{
				MdolapDimensionMetadata dimensionMetadata = AdomdOdboUtilities.AddDimension(adomdDimension.UniqueName, adomdDimension.Caption, adomdDimension.Description, adomdDimension.Properties, this);
				LoadDimensionHierarchies(adomdDimension, dimensionMetadata);
			}
		}

		private void LoadDimensionHierarchies([NotNull] Dimension dimension, MdolapDimensionMetadata dimensionMetadata)
		{
			foreach (Hierarchy adomdHierarchy in dimension.Hierarchies)
			{
				Property hierarchyIsVisibleProperty = adomdHierarchy.Properties.Find("HIERARCHY_IS_VISIBLE");
				bool isVisible;
				// These are the same visibility rules as for measures: an absent value means
				// visible, and an unparseable one means hidden.
				if (hierarchyIsVisibleProperty == null || hierarchyIsVisibleProperty.Value == null)
				{
					isVisible = true;
				}
				else if (!bool.TryParse(hierarchyIsVisibleProperty.Value.ToString(), out isVisible))
				{
					isVisible = false;
				}

				MdolapHierarchyMetadata newHierarchy = AdomdOdboUtilities.AddHierarchy(dimensionMetadata, adomdHierarchy.UniqueName, adomdHierarchy.Properties, adomdHierarchy.Caption, adomdHierarchy.Description, null, null, null, isVisible, this, Logger);
				// A null hierarchy from AddHierarchy means its levels are not loaded either.
				if (newHierarchy != null)
				{
					LoadHierarchyLevels(adomdHierarchy, newHierarchy);
				}
			}
		}

		private void LoadHierarchyLevels([NotNull] Hierarchy hierarchy, [NotNull] MdolapHierarchyMetadata hierarchyMetadata)
		{
			// This code assumes that the cube was defined such that all hierarchies have a display folder or no hierarchies have a display folder.
			// If that assumption is not satisfied, this code could incorrectly place a level in a hierarchy's display folder.
			var hierarchyDisplayFolder = hierarchyMetadata.ExtendedProperties.GetStringValue("HIERARCHY_DISPLAY_FOLDER", string.Empty);

			foreach (Level level in hierarchy.Levels)
			{
				MdolapLevelMetadata newLevel = AddLevel(hierarchyMetadata, level.UniqueName, level.Properties, level.LevelNumber, hierarchyDisplayFolder);
				if (newLevel != null)
				{
					string attributeHierarchyName = newLevel.ExtendedProperties.GetStringValue("LEVEL_ATTRIBUTE_HIERARCHY_NAME", null);

					// With no attribute hierarchy name, the level's own hierarchy is used.
					// Otherwise the name is built as "dimension.[name]", for example
					// "[Product].[Color]".
					newLevel.AttributeHierarchyUniqueName = string.IsNullOrEmpty(attributeHierarchyName)
						? hierarchyMetadata.UniqueIdentifier
						: string.Format(CultureInfo.InvariantCulture, "{0}.[{1}]", hierarchyMetadata.ParentDimension.UniqueIdentifier, attributeHierarchyName);
				}
			}
		}

		private void LoadCubeNamedSets([NotNull] CubeDef ssasCubeDef)
		{
			NamedSetCollection namedSetCollection = ssasCubeDef.NamedSets;
			foreach (NamedSet namedSet in namedSetCollection)
			{
				LoadNamedSet(namedSet);
			}
		}

		private void LoadNamedSet([NotNull] NamedSet namedSet)
		{
			// Escape ']' characters in the name.
			string uniqueName = string.Format(CultureInfo.InvariantCulture, "[{0}]", namedSet.Name.ReplaceOrdinal("]", "]]"));

			Property captionProperty = namedSet.Properties.Find("SET_CAPTION");
			string captionStr = captionProperty != null && captionProperty.Value != null ? captionProperty.Value.ToString() : null;

			// Default to the real name if the caption isn't set (which would make the query fail)
			if (string.IsNullOrEmpty(captionStr))
			{
				captionStr = namedSet.Name;
			}

			AddNamedSet(uniqueName, captionStr, namedSet.Properties, namedSet.Expression, namedSet.DisplayFolder);
		}

		/// <summary>
		/// Constructs metadata for an level.
		/// </summary>
		/// <returns>Metadata for the given level, or null if no metadata was constructed.</returns>
		[CanBeNull]
		private MdolapLevelMetadata AddLevel([NotNull] MdolapHierarchyMetadata hierarchyMetadata, [NotNull] string uniqueName, [NotNull] PropertyCollection levelProperties, int levelNumber, [CanBeNull] string displayFolder)
		{
			// Copy the PropertyCollection.
			var clonedPropertyCollection = levelProperties.Cast<object>().ToArray();

			// Create debugging output.
			if (Logger.IsTraceEnabled())
			{
				MdolapDebugHelper.TracePropertyCollection(Logger, 4, "Level: " + uniqueName, clonedPropertyCollection);
			}

			// Get the level caption and name. If the caption is not found, then use the unique name.
			Property captionProperty = levelProperties.Find("LEVEL_CAPTION");
			string captionStr = (captionProperty == null || captionProperty.Value == null) ? string.Empty : captionProperty.Value.ToString();

			// The caption is an additional label to show in the UI. Should something fail when connecting, we want to show a name.
			string name = string.IsNullOrWhiteSpace(captionStr) ? uniqueName : captionStr;

			// See http://msdn.microsoft.com/en-us/library/ms126264.aspx for property descriptions.
			var levelMetadata = new MdolapLevelMetadata(uniqueName, levelNumber, name);
			var levelExtendedProperties = levelMetadata.ExtendedProperties;
			levelExtendedProperties.AddRange(clonedPropertyCollection);

			// Exclude the ALL level.
			if (levelMetadata.ExtendedProperties.GetEnumValue<MdolapLevelType>("LEVEL_TYPE", MdolapLevelType.Regular) == MdolapLevelType.All)
			{
				return null;
			}

			levelExtendedProperties.Add("EltenoCubeEntityType", "Level");
			levelExtendedProperties.Add("DisplayFolder", displayFolder ?? string.Empty);

			hierarchyMetadata.Add(levelMetadata);
			AddLevel(levelMetadata);

			return levelMetadata;
		}

		private void AddNamedSet([NotNull] string uniqueName, [NotNull] string caption, [NotNull] PropertyCollection namedSetProperties, [NotNull] string expression, [CanBeNull] string displayFolder)
		{
			// Copy the PropertyCollection.
			var clonedPropertyCollection = namedSetProperties.Cast<object>().ToArray();

			// Create debugging output.
			if (Logger.IsTraceEnabled())
			{
				MdolapDebugHelper.TracePropertyCollection(Logger, 2, "NamedSet: " + uniqueName, clonedPropertyCollection);
			}

			// Construct metadata for the named set.
			var namedSetMetadata = new MdolapNamedSetMetadata(uniqueName, caption, expression);
			var extendedProperties = namedSetMetadata.ExtendedProperties;

			// See http://msdn.microsoft.com/en-us/library/ms126257.aspx for descriptions.
			extendedProperties.AddRange(clonedPropertyCollection);

			extendedProperties.Add("DisplayFolder", displayFolder);
			extendedProperties.Add("EltenoCubeEntityType", "NamedSet");

			// SET_EVALUATION_CONTEXT is read as a boolean, where true means static; a missing
			// value defaults to dynamic.
			bool isStatic = extendedProperties.GetBooleanValue("SET_EVALUATION_CONTEXT", false);
			extendedProperties.Add("NamedSetEvaluationContext", isStatic ? "Static" : "Dynamic");

			namedSetMetadata.AttributeHierarchyUniqueName = extendedProperties.GetStringValue("DIMENSIONS", null);

			AddNamedSet(namedSetMetadata);
		}

		private void FixNamedSets([NotNull] AdomdConnection connection)
		{
			var badNamedSets = new List<MdolapNamedSetMetadata>();
			foreach (MdolapNamedSetMetadata namedSet in NamedSets)
			{
				// Construct a MDX query that references the named set's unique name.
				var mdx = string.Format(CultureInfo.InvariantCulture, "SELECT {{}} on 0, {0} on 1 from {1}", namedSet.UniqueIdentifier, SafeCubeName);

				// Execute the query to learn which level the named set belongs to.
				var table = new System.Data.DataTable() { Locale = CultureInfo.InvariantCulture };
				try
				{
					// Any failure of this query, whatever its exception type, marks the named set
					// as unusable; the other sets are still checked.
					new AdomdDataAdapter(mdx, connection).Fill(table);
				}
				catch (Exception exception)
				{
					Logger.Warn("Invalid named-set " + namedSet.UniqueIdentifier + " will not be used.", exception);
					badNamedSets.Add(namedSet);
					continue;
				}

				// The result of a set-valued MDX query has one column for each hierarchy.
				if (table.Columns.Count != 1)
				{
					Logger.Warn("Multi-dimensional, hierarchical or empty named-set " + namedSet.UniqueIdentifier + " will not be used.");
					badNamedSets.Add(namedSet);
					continue;
				}

				// Look up the level from the column's unique name.
				var columnName = table.Columns[0].ColumnName.ReplaceOrdinal(MemberCaptionSuffix, string.Empty);
				var topLevel = LookUpLevel(columnName) as MdolapLevelMetadata;

				if (topLevel == null)
				{
					Logger.Warn("Invalid or no metadata associated with " + columnName + ".  Named-set " + namedSet.UniqueIdentifier + " will not be used.");
					badNamedSets.Add(namedSet);
					continue;
				}

				namedSet.TopLevel = topLevel;

				// Set NamedSetMetadata DataType to real value now that it is known.
				namedSet.DataType = topLevel.DataType;

				// Provide the user with a meaningful parent dimension.
				var hierarchyMetadata = ((MdolapHierarchyMetadata)topLevel.ParentHierarchy);
				namedSet.ExtendedProperties.Add("DimensionUniqueName", hierarchyMetadata.ParentDimension.UniqueIdentifier);

				// If the top level has a measure group name, inherit it.
				string measureGroupName;
				if (topLevel.ExtendedProperties.TryGetValue("MeasureGroupName", out measureGroupName))
				{
					namedSet.ExtendedProperties.Add("MeasureGroupName", measureGroupName);
				}
			}
			// Named sets that fail validation are gathered first and removed only after the loop,
			// because removing them while NamedSets is being enumerated would change the
			// collection under the foreach.
			badNamedSets.ForEach(RemoveNamedSet);
		}

		private void LoadMeasureGroupsMetadata([NotNull] AdomdConnection connection)
		{
			// Load measure group info.
			var restrictions = new AdomdRestrictionCollection();
			restrictions.Add(new AdomdRestriction("CUBE_NAME", NaturalCubeName));
			var table = connection.GetSchemaDataSet("MDSCHEMA_MEASUREGROUP_DIMENSIONS", restrictions).Tables["rowsetTable"];

			if (Logger.IsTraceEnabled())
			{
				Logger.Trace(DebugFormatter.FormatDataTable(table, null, "MDSCHEMA_MEASUREGROUP_DIMENSIONS " + table.TableName));
			}

			// Process each row, associating levels with the measure group in which they exist.
			foreach (DataRow row in table.Rows)
			{
				var measureGroupName = row["MEASUREGROUP_NAME"] as string;
				var dimensionUniqueName = row["DIMENSION_UNIQUE_NAME"] as string;
				var dimensionMetadata = LookUpDimension(dimensionUniqueName);
				if (measureGroupName != null && dimensionMetadata != null)
				{
					foreach (MdolapLevelMetadata levelMetadata in dimensionMetadata.Hierarchies.SelectMany(h => h.Levels).Cast<MdolapLevelMetadata>())
					{
						string existingMeasureGroupNames;
						if (!levelMetadata.ExtendedProperties.TryGetValue("MeasureGroupName", out existingMeasureGroupNames))
						{
							levelMetadata.ExtendedProperties.Add("MeasureGroupName", measureGroupName);
						}
						else
						{
							// A level shared by several measure groups accumulates a
							// comma-separated list such as "Sales, Inventory", in the order of the
							// schema rowset rows.
							levelMetadata.ExtendedProperties.Properties["MeasureGroupName"] = existingMeasureGroupNames + ", " + measureGroupName;
						}
					}
				}
			}
		}

		/// <summary>
		/// Serializes SsasMetadata to an XML fragment.
		/// </summary>
		private void Serialize([NotNull] XmlWriter writer, [NotNull] MdolapMetadataSerializer serializer)
		{
			writer.WriteStartElement(MetadataXmlLocalName);

			serializer.WriteInternalVersionNumber();
			serializer.SerializeMetadataContents(this);

			writer.WriteEndElement();
		}
	}
}
