/*
 * Reads cube, hierarchy, level, caption and variable metadata from HANA system views over ODBC and
 * writes it into mutable table schemas, cube lookups and per-table variable maps. Every query runs
 * through ExecuteQuery, which fills an invariant-culture DataTable and lets a CancellationToken
 * stop the running command. Catalog, schema, cube and name values are spliced into the SQL after
 * QuoteLiteral doubles their single quotes. Hierarchies come either from XML model definitions in
 * BIMC_SOURCES or from the BIMC_LEVELS and BIMC_HIERARCHIES views, and both paths change existing
 * column schemas in place before adding them to a new hierarchy schema. The only instance state is
 * the map filled by LoadVariables and read by AddVariables, so the second call must follow the
 * first for the same table name.
 */
namespace Elteno.Dxp.Data.Adapters.Hana
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using System.Globalization;
    using System.Threading;
    using Internals.Common;
    using log4net;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Xml;

    /// <summary>
    /// Most members are static helpers for derived loaders. Only LoadVariables and AddVariables use
    /// instance state, apart from the two properties set in the constructor.
    /// </summary>
    internal class MetadataLoaderBase
    {
        public const string HanaTableType = "HanaTableType";

        /// <summary>
        /// These are code values compared against the DIMENSION_TYPE, STRUCTURE and
        /// HIERARCHY_ORIGIN columns in LoadHierarchies. NetworkStructure and ParentChildOrigin
        /// share the value 3 but are tested against different columns.
        /// </summary>
        private const int MeasureDimensionType = 2;
        private const int NetworkStructure = 3;
        private const int ParentChildOrigin = 3;

        /// <summary>
        /// Only created to avoid a compiler warning.
        /// </summary>
        protected MetadataLoaderBase() : this(null)
        {
        }

        /// <summary>
        /// Holds per-table variable metadata, keyed by table name and then by variable name.
        /// LoadVariables replaces a table's entry before it queries, and AddVariables reads it. The
        /// map lives as long as the loader instance.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, HanaVariableMetadata> > tableVariablesMap = new Dictionary< string, Dictionary<string, HanaVariableMetadata> >();

        /// <summary>
        /// Accepts null, which the protected parameterless constructor passes; the null-conditional
        /// then leaves ConnectionSettings null as well. A non-null adapter whose settings are of
        /// another type makes the cast throw InvalidCastException.
        /// </summary>
        protected MetadataLoaderBase(HanaAdapter adapter)
        {
            this.Adapter = adapter;
            ConnectionSettings = (HanaOdbcConnectionSettings) adapter?.ConnectionSettings;
        }

        /// <summary>
        /// Set only in the constructor, and null when the loader was built through the
        /// parameterless constructor.
        /// </summary>
        protected HanaAdapter Adapter { get; }
        protected HanaOdbcConnectionSettings ConnectionSettings { get; }

        /// <summary>
        /// Runs one statement and returns all of its rows in memory. Hints are appended as a WITH
        /// HINT clause; for example, hints "A, B" turn "SELECT X FROM T" into "SELECT X FROM T WITH
        /// HINT( A, B )". Parameters fill '?' markers positionally, so their count and order must
        /// match the query text.
        /// </summary>
        protected static DataTable ExecuteQuery(string sqlQuery, OdbcConnection connection, Guid identifier, ILog logger, CancellationToken cancellationToken, string sqlQueryHints = null, params object[] parameters)
        {
            if (!string.IsNullOrEmpty(sqlQueryHints))
                sqlQuery += string.Format(CultureInfo.InvariantCulture, " WITH HINT( {0} )", sqlQueryHints);
            if (logger.IsDebugEnabled)
                logger.DebugFormat("Start executing query '{0}' ({1}).", sqlQuery, identifier);
            // The stopwatch starts before the command is built, so the logged time covers
            // preparation as well as fetching.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            using (var query = new OdbcCommand(sqlQuery, connection))
            {
                // The values are bound in the order of the '?' markers in the query.
                foreach (var parameter in parameters)
                    query.Parameters.Add(new OdbcParameter { Value = parameter });
                query.Prepare();
                // The cancel callback is registered only around Fill, so a cancel during Prepare
                // has no effect on this command. If the token is already cancelled, Register runs
                // the callback at once, before Fill starts. Disposing the registration after Fill
                // unregisters the callback before the command itself is disposed.
                using (cancellationToken.Register(() => query.TryCancel(identifier, logger)))
                using (var adapter = new OdbcDataAdapter(query))
                {
                    // The invariant locale keeps the DataTable's string comparisons and formatting
                    // independent of the thread culture.
                    var dataTable = new DataTable { Locale = CultureInfo.InvariantCulture };
                    adapter.Fill(dataTable);
                    logger.DebugFormat(CultureInfo.InvariantCulture, "Finished executing query '{0}' in {1} ms. Retrieved {2} columns and {3} rows.", identifier, sw.ElapsedMilliseconds, dataTable.Columns.Count, dataTable.Rows.Count);
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; for example, it's
        /// becomes it''s. Null stays null, and string.Format then renders it as an empty literal.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Unboxes rather than converts, so the boxed value must be exactly T: an Int64 column read
        /// as int throws InvalidCastException. Null and DBNull both yield nullValue.
        /// </summary>
        protected static T ValueOf<T>(object value, T nullValue = default(T))
        {
            return value != null && !(value is DBNull) ? (T) value : nullValue;
        }

        /// <summary>
        /// Null or DBNull gives an empty string rather than null, so callers can call string
        /// methods such as ToUpperInvariant on the result directly.
        /// </summary>
        protected static string ToStringValue(object value)
        {
            return ValueOf(value, string.Empty);
        }

        /// <summary>
        /// Unboxes into a nullable type, so the column must hold a short. The Int32 and Int64
        /// variants below follow the same rule for their own types.
        /// </summary>
        protected static short? ToNullableInt16(object value)
        {
            return value != null && !(value is DBNull) ? (short?) value : null;
        }

        protected static int? ToNullableInt32(object value)
        {
            return value != null && !(value is DBNull) ? (int?) value : null;
        }

        protected static long? ToNullableInt64(object value)
        {
            return value != null && !(value is DBNull) ? (long?) value : null;
        }

        /// <summary>
        /// Any failure is logged at debug level and becomes an empty string, including an empty
        /// result where Rows[0] throws. In this class the value only feeds a debug message in
        /// LoadVariables.
        /// </summary>
        protected static string GetDatabaseVersion(System.Data.Odbc.OdbcConnection connection, ILog logger, Guid identifier, CancellationToken cancellationToken)
        {
            try
            {
                return ToStringValue(ExecuteQuery("SELECT VERSION FROM M_DATABASE", connection, identifier, logger, cancellationToken).Rows[0]["VERSION"]);
            }
            catch (Exception ex)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("Failed to retrieve SAP HANA data base version for debugging purposes", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds one CubeInformation per BIMC_CUBES row, keyed by schema and view name joined
        /// through CommonMethods.CreateInvariantUniqueName. A later row with the same key replaces
        /// the earlier one, and existing entries under other keys are kept.
        /// </summary>
        protected static void LoadCubeMappings(OdbcConnection connection, IDictionary<string, CubeInformation> cubeMappings, Guid identifier, ILog logger, CancellationToken cancellationToken)
        {
            foreach (DataRow row in ExecuteQuery(@"SELECT CATALOG_NAME, SCHEMA_NAME, VIEW_NAME, CUBE_NAME, LAST_SCHEMA_UPDATE, LAST_DATA_UPDATE, DESCRIPTION FROM _SYS_BI.BIMC_CUBES", connection, identifier, logger, cancellationToken).Rows)
            {
                string catalogName = ToStringValue(row["CATALOG_NAME"]);
                string schemaName = ToStringValue(row["SCHEMA_NAME"]);
                string viewName = ToStringValue(row["VIEW_NAME"]);
                string cubeName = ToStringValue(row["CUBE_NAME"]);
                // The timestamp columns are unboxed as DateTime, so the view must return that
                // type. Null or DBNull gives an empty string; any other value becomes
                // year-month-day and 24-hour time in invariant culture.
                object value = row["LAST_SCHEMA_UPDATE"];
                string lastSchemaUpdate = value == null || value is DBNull ? string.Empty : ((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                value = row["LAST_DATA_UPDATE"];
                string lastDataUpdate = value == null || value is DBNull ? string.Empty : ((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                string description = ToStringValue(row["DESCRIPTION"]);
                string key = CommonMethods.CreateInvariantUniqueName(schemaName, viewName);
                cubeMappings[key] = new CubeInformation(viewName, catalogName, schemaName, cubeName, lastSchemaUpdate, lastDataUpdate, description);
            }
        }

        /// <summary>
        /// Builds hierarchies from XML model definitions. CollectHierarchiesinBimcSources gathers
        /// the leveled hierarchy elements and each one is validated. BIMC_HIERARCHIES then supplies
        /// the hierarchy attributes and BIMC_LEVELS the level captions. Each schema hierarchy is
        /// named by the XML id attribute, and every level must name an existing key of 'columns',
        /// whose column schemas are changed in place.
        /// </summary>
        protected static void LoadHierarchiesUsingBimcSources(OdbcConnection connection, string catalogName, string schemaName, string cubeName, bool useDisplayNames, IDictionary<string, MutableDataColumnSchema> columns, MutableDataTableSchema tableSchema, Guid identifier, ILog logger, CancellationToken cancellationToken)
        {
            var hierarchyElements = new List<System.Xml.XmlElement>();
            CollectHierarchiesinBimcSources(connection, catalogName, schemaName, cubeName, null, identifier, logger, hierarchyElements, cancellationToken);
            foreach (var hierarchyElement in hierarchyElements)
            {
                string qualifiedName = hierarchyElement.GetAttribute("id");
                // Levels are sorted by their numeric order attribute, so document order doesn't
                // matter: order 2 City and order 1 Country yield Country, City. A repeated order
                // value keeps the last level seen.
                var orderedListOfLevels = new SortedDictionary<int, string>();
                // Becomes false on an order that isn't an integer, or on a level attribute that is
                // blank or not a key of 'columns'. The first such level stops the scan.
                bool legal = true;
                foreach (System.Xml.XmlElement hierarchyLevel in hierarchyElement.SelectElements("levels/level"))
                {
                    int order;
                    if (!int.TryParse(hierarchyLevel.GetAttribute("order"), NumberStyles.Integer, CultureInfo.InvariantCulture, out order))
                    {
                        legal = false;
                        break;
                    }
                    string levelAttribute = hierarchyLevel.GetAttribute("levelAttribute");
                    if (String.IsNullOrWhiteSpace(levelAttribute) || !columns.ContainsKey(levelAttribute))
                    {
                        legal = false;
                        break;
                    }
                    orderedListOfLevels[order] = levelAttribute;
                }
                // A hierarchy needs at least two distinct orders to be kept. A single level, or
                // duplicate orders that collapse to one entry, is skipped with a debug message.
                if (!legal || orderedListOfLevels.Count < 2)
                {
                    logger.Debug($"The hierarchy named {qualifiedName} was not added. Legal={legal} Levels={orderedListOfLevels.Count}");
                    continue;
                }
                // Names already in the table schema are skipped, so when several sources declare
                // the same id, only the first one collected is used.
                if (tableSchema.Hierarchies.Contains(qualifiedName))
                {
                    logger.Debug($"A hierarchy with the same name has already been added, Name: {qualifiedName}");
                    continue;
                }
                string defaultMember = hierarchyElement.GetAttribute("defaultMember");
                string hierarchyCaption = null;
                // The last descriptions element with a non-empty defaultDescription wins. A
                // non-blank caption from BIMC_HIERARCHIES further down overrides it.
                foreach (System.Xml.XmlElement descriptions in hierarchyElement.SelectElements("descriptions"))
                {
                    string defaultDescription = descriptions.GetAttribute("defaultDescription");
                    if (!String.IsNullOrEmpty(defaultDescription))
                    {
                        hierarchyCaption = defaultDescription;
                    }
                }
                /* This-query which is unfiltered is run for every hierarchy and columns can only be added for hierarchies that are OK. 
                 This wastes some time, but is done to ensure that the same technique is used for all hierarchies*/
                DataTable hierarchyTable = ExecuteQuery(String.Format(CultureInfo.InvariantCulture, "mdx select * from BIMC_HIERARCHIES where CATALOG_NAME='{0}' and SCHEMA_NAME='{1}' and CUBE_NAME='{2}' AND HIERARCHY_NAME='{3}'", QuoteLiteral(catalogName), QuoteLiteral(schemaName), QuoteLiteral(cubeName), QuoteLiteral(qualifiedName)), connection, identifier, logger, cancellationToken);

                string hierarchyName;
                string dimensionUniqueName;
                int dimensionType;
                string allMember;
                string uniqueName;

                // Zero or several matching rows leave the view-derived attributes empty, with -1
                // as dimension type and the XML defaultMember as the default member. The hierarchy
                // is still added.
                if (hierarchyTable.Rows.Count != 1)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat(CultureInfo.InvariantCulture, "Hierarchy {0} ({1}.{2}.{3} returned {4} rows.", qualifiedName, catalogName, schemaName, cubeName, hierarchyTable.Rows.Count);
                    }
                    /* Note that for now, these will lack column assignment ! */
                    uniqueName = dimensionUniqueName = string.Empty;
                    dimensionType = -1;
                    allMember = string.Empty;
                    hierarchyName = defaultMember;
                }
                else
                {
                    DataRow row = hierarchyTable.Rows[0];
                    uniqueName = ToStringValue(row["HIERARCHY_UNIQUE_NAME"]);
                    dimensionUniqueName = ToStringValue(row["DIMENSION_UNIQUE_NAME"]);
                    // DIMENSION_TYPE must be boxed as an int, and it falls back to -1 when null.
                    dimensionType = ValueOf(row["DIMENSION_TYPE"], -1);
                    allMember = ToStringValue(row["ALL_MEMBER"]);
                    // Despite its name, 'hierarchyName' holds the DEFAULT_MEMBER value, stored
                    // below as the DEFAULTMEMBER attribute. It falls back to the XML defaultMember
                    // when blank.
                    hierarchyName = ToStringValue(row["DEFAULT_MEMBER"]);
                    string caption = ToStringValue(row["HIERARCHY_CAPTION"]);
                    if (!String.IsNullOrWhiteSpace(caption))
                        hierarchyCaption = caption;
                    if (String.IsNullOrWhiteSpace(hierarchyName))
                        hierarchyName = defaultMember;
                }
                // Every kept hierarchy is added as Balanced. The caption becomes the display name
                // only when display names are requested, but it is stored as CAPTION either way,
                // possibly as null.
                MutableDataHierarchySchema hierarchySchema = tableSchema.AddHierarchy(qualifiedName, DataHierarchyType.Balanced);
                if (useDisplayNames && !string.IsNullOrWhiteSpace(hierarchyCaption))
                    hierarchySchema.DisplayName = hierarchyCaption;
                hierarchySchema.Attributes.Add("CAPTION", hierarchyCaption);
                hierarchySchema.Attributes.Add("DIMENSION_UNIQUE_NAME", dimensionUniqueName);
                hierarchySchema.Attributes.Add("DIMENSION_TYPE", dimensionType.ToString(CultureInfo.InvariantCulture));
                hierarchySchema.Attributes.Add("HIERARCHY_UNIQUE_NAME", uniqueName);
                hierarchySchema.Attributes["DEFAULTMEMBER"] = hierarchyName;
                hierarchySchema.Attributes["ALLMEMBER"] = allMember;
                hierarchySchema.Attributes.Add("CATALOG_NAME", catalogName);
                hierarchySchema.Attributes.Add("SCHEMA_NAME", schemaName);
                hierarchySchema.Attributes.Add("EltenoCubeEntityType", "Hierarchy");

                /* Even for hierarchy's that are dodgy, we will want to extract the information about display names*/
                DataTable levelTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "mdx select * from BIMC_LEVELS where CATALOG_NAME='{0}' and SCHEMA_NAME='{1}' and CUBE_NAME='{2}' AND HIERARCHY_UNIQUE_NAME='{3}'", QuoteLiteral(catalogName), QuoteLiteral(schemaName), QuoteLiteral(cubeName), QuoteLiteral(uniqueName)), connection, identifier, logger, cancellationToken);
                // Level rows are keyed by LEVEL_NAME through the four-argument constructor, which
                // leaves LevelName empty and LevelNumber -1. A later row with the same name
                // replaces the earlier one.
                var levelsInformation = new Dictionary<string, LevelInformation>();

                foreach (DataRow row in levelTable.Rows)
                {
                    string levelName = ToStringValue(row["LEVEL_NAME"]);
                    string levelUniqueName = ToStringValue(row["LEVEL_UNIQUE_NAME"]);
                    string levelCaption = ToStringValue(row["LEVEL_CAPTION"]);
                    int levelType = ValueOf(row["LEVEL_TYPE"], -1);
                    // Cardinality must be boxed as an int and is then widened to long. Zero is
                    // also the fallback for null, and it later suppresses the CARDINALITY
                    // attribute.
                    int levelCardinality = ValueOf(row["LEVEL_CARDINALITY"], 0);
                    levelsInformation[levelName] = new LevelInformation(levelCaption, levelUniqueName, levelType, (long) levelCardinality);
                }

                // Levels are applied in ascending order value, which fixes the order of
                // hierarchySchema.Columns.
                foreach (var hierarchyLevel in orderedListOfLevels)
                {
                    int levelNumberAndOrder = hierarchyLevel.Key;
                    string levelName = hierarchyLevel.Value;
                    // The levelAttribute from the XML was checked against the columns above, so
                    // this lookup cannot miss.
                    MutableDataColumnSchema workingColumn = columns[levelName];
                    // LEVEL_NUMBER here is the XML order value, not a number read from
                    // BIMC_LEVELS.
                    workingColumn.Attributes["LEVEL_NUMBER"] = levelNumberAndOrder.ToString(CultureInfo.InvariantCulture);
                    workingColumn.Attributes["NAME"] = levelName;

                    LevelInformation levelInformation;
                    // The XML levelAttribute is matched to LEVEL_NAME by exact, case-sensitive
                    // comparison. On a miss, the column keeps whatever caption and level
                    // attributes it already had, but it is still added to the hierarchy.
                    if (levelsInformation.TryGetValue(levelName, out levelInformation))
                    {
                        if (useDisplayNames && !String.IsNullOrWhiteSpace(levelInformation.Caption))
                            workingColumn.DisplayName = levelInformation.Caption;
                        workingColumn.Attributes["CAPTION"] = levelInformation.Caption;
                        workingColumn.Attributes["LEVEL_UNIQUE_NAME"] = levelInformation.LevelUniqueName;
                        workingColumn.Attributes["HIERARCHY_UNIQUE_NAME"] = uniqueName;
                        workingColumn.Attributes["LEVEL_TYPE"] = levelInformation.LevelType.ToString(CultureInfo.InvariantCulture);
                        // With a cardinality of 0, any CARDINALITY value already on the column
                        // stays as it was.
                        if (levelInformation.Cardinality != 0)
                            workingColumn.Attributes["CARDINALITY"] = levelInformation.Cardinality.ToString(CultureInfo.InvariantCulture);
                    }

                    hierarchySchema.Columns.Add(workingColumn);
                }
            }
        }

        /// <summary>
        /// Builds hierarchies from the BIMC_LEVELS and BIMC_HIERARCHIES views alone. All levels of
        /// the cube are fetched in one query and grouped by hierarchy unique name, and hierarchies
        /// with unusable levels are dropped. One BIMC_HIERARCHIES query per remaining hierarchy
        /// then decides whether it is kept. Schema hierarchies are named by HIERARCHY_NAME, and the
        /// level columns found in 'columns' are changed in place.
        /// </summary>
        protected static void LoadHierarchies(OdbcConnection connection, string catalogName, string schemaName, string cubeName, bool useDisplayNames, IDictionary<string, MutableDataColumnSchema> columns, MutableDataTableSchema tableSchema, Guid identifier, ILog logger, CancellationToken cancellationToken)
        {
            var levelTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "mdx select * from BIMC_LEVELS where CATALOG_NAME='{0}' and SCHEMA_NAME='{1}' and CUBE_NAME='{2}'", QuoteLiteral(catalogName), QuoteLiteral(schemaName), QuoteLiteral(cubeName)), connection, identifier, logger, cancellationToken);
            // Each set orders its levels by LevelNumber through LevelNumberComparer, so the rows
            // may arrive in any order.
            var hierarchyUniqueNameToLevelNameAndNumberMap = new Dictionary<string, SortedSet<LevelInformation>>();
            foreach (DataRow row in levelTable.Rows)
            {
                string hierarchyUniqueName = ToStringValue(row["HIERARCHY_UNIQUE_NAME"]);
                string levelName = ToStringValue(row["LEVEL_NAME"]);
                if (String.IsNullOrWhiteSpace(hierarchyUniqueName))
                    continue;
                SortedSet<LevelInformation> levelNameAndNumberMap;
                // The set is registered before the level-type check below, so a hierarchy whose
                // rows are all skipped there stays in the map with an empty set.
                if (!hierarchyUniqueNameToLevelNameAndNumberMap.TryGetValue(hierarchyUniqueName, out levelNameAndNumberMap))
                {
                    levelNameAndNumberMap = new SortedSet<LevelInformation>(new LevelNumberComparer());
                    hierarchyUniqueNameToLevelNameAndNumberMap[hierarchyUniqueName] = levelNameAndNumberMap;
                }
                int levelType = ValueOf(row["LEVEL_TYPE"], -1);
                // Rows with LEVEL_TYPE 1 are dropped here when their level name is not a column.
                // Rows of other types are kept and checked against the columns in the verification
                // pass.
                if (levelType == 1 && !columns.TryGetValue(levelName, out _))
                    continue;
                // A missing LEVEL_NUMBER becomes -1, which the verification pass treats as
                // unusable.
                int levelNumber = ValueOf(row["LEVEL_NUMBER"], -1);
                string levelUniqueName = ToStringValue(row["LEVEL_UNIQUE_NAME"]);
                string levelCaption = ToStringValue(row["LEVEL_CAPTION"]);
                int levelCardinality = ValueOf(row["LEVEL_CARDINALITY"], 0);
                var info = new LevelInformation(levelUniqueName, levelName, levelCaption, levelType, levelNumber, levelCardinality);
                // Add ignores a level whose number equals one already in the set, because the
                // comparer reports the two as equal. For example, two rows with LEVEL_NUMBER 1
                // keep only the first.
                levelNameAndNumberMap.Add(info);
            }

            // verify the hierarchy
            var badHierarchies = new List<string>();
            // Bad names are collected and removed afterwards, because removing from a Dictionary
            // while enumerating it throws InvalidOperationException. A hierarchy can be listed
            // once per bad level, and removing an already absent key just returns false.
            foreach (var hierarchy in hierarchyUniqueNameToLevelNameAndNumberMap)
            {
                // Exactly one remaining level marks the hierarchy as flat. An empty set passes
                // this check, and its inner loop finds nothing to reject.
                if (hierarchy.Value.Count == 1)
                {
                    badHierarchies.Add(hierarchy.Key); //a flat hierarchy
                    continue;
                }
                foreach (var level in hierarchy.Value)
                {
                    // Every level is checked rather than stopping at the first bad one, so each
                    // problem gets its own debug message.
                    if (String.IsNullOrWhiteSpace(level.LevelName) || level.LevelNumber == -1)
                    {
                        badHierarchies.Add(hierarchy.Key);
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat(CultureInfo.InvariantCulture, "Discarded hierarchy '{0}'. Either the level name ({1}) or the level number ({2} is missing.", hierarchy.Key, level.LevelName, level.LevelNumber);
                        }
                    }
                    else if (!columns.ContainsKey(level.LevelName))
                    {
                        badHierarchies.Add(hierarchy.Key);
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat(CultureInfo.InvariantCulture, "Discarded hierarchy '{0}'.The level name ({1}) didn't exists as a column.", hierarchy.Key, level.LevelName);
                        }
                    }
                }
            }

            foreach (var badHierarchy in badHierarchies)
            {
                hierarchyUniqueNameToLevelNameAndNumberMap.Remove(badHierarchy);
            }


            // At this point, hierarchyUniqueNameToLevelNameAndNumberMap contains hierarchyUniqueName to levelname and levelnumber (which is the order of the level in the hierarchy).

            foreach (var hierarchy in hierarchyUniqueNameToLevelNameAndNumberMap)
            {
                string hierarchyUniqueName = hierarchy.Key;
                var currentOrderedListOfLevels = hierarchy.Value;
                // Runs one query per surviving hierarchy, and only a single matching row is
                // accepted.
                DataTable hierarchyTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "mdx select * from BIMC_HIERARCHIES where CATALOG_NAME='{0}' and SCHEMA_NAME='{1}' and CUBE_NAME='{2}' AND HIERARCHY_UNIQUE_NAME='{3}'", QuoteLiteral(catalogName), QuoteLiteral(schemaName), QuoteLiteral(cubeName), QuoteLiteral(hierarchyUniqueName)), connection, identifier, logger, cancellationToken);
                if (hierarchyTable.Rows.Count != 1)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat(CultureInfo.InvariantCulture, "Hierarchy {0} ({1}.{2}.{3} returned {4} rows. Discarded", hierarchyUniqueName, catalogName, schemaName, cubeName, hierarchyTable.Rows.Count);
                    }
                    continue;
                }
                // HIERARCHY_ORIGIN is read only when the result has that column, because indexing
                // a DataRow by a missing column name throws ArgumentException.
                bool hierarchyOriginExists = hierarchyTable.Columns.Contains("HIERARCHY_ORIGIN");

                DataRow row = hierarchyTable.Rows[0];
                int dimensionType = ValueOf(row["DIMENSION_TYPE"], -1);
                // Hierarchies in the measure dimension are skipped silently, unlike the network
                // and parent/child cases below, which log the reason.
                if (dimensionType == MeasureDimensionType)
                    continue;
                int structureType = ValueOf(row["STRUCTURE"], -1);
                if (structureType == NetworkStructure)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.DebugFormat(CultureInfo.InvariantCulture, "Hierarchy {0} is a network hierarchy. Discarding it for {1}.{2}.{3}", hierarchyUniqueName, catalogName, schemaName, cubeName);
                    }
                    continue;
                }
                if (hierarchyOriginExists)
                {
                    int hierarchyOrigin = ValueOf(row["HIERARCHY_ORIGIN"], -1);
                    if (hierarchyOrigin == ParentChildOrigin)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.DebugFormat(CultureInfo.InvariantCulture, "Hierarchy {0} is a parent/child attribute hierarchy. Discarding it for {1}.{2}.{3}", hierarchyUniqueName, catalogName, schemaName, cubeName);
                        }
                        continue;
                    }
                }
                // Unlike the XML-based path, the schema hierarchy is named by HIERARCHY_NAME
                // rather than by the unique name, while the unique name is kept as an attribute.
                string hierarchyName = ToStringValue(row["HIERARCHY_NAME"]);
                string dimensionUniqueName = ToStringValue(row["DIMENSION_UNIQUE_NAME"]);
                string defaultMember = ToStringValue(row["ALL_MEMBER"]);
                string caption = ToStringValue(row["HIERARCHY_CAPTION"]);
                string hierarchyCaption = String.IsNullOrWhiteSpace(caption) ? null : caption;

                MutableDataHierarchySchema hierarchySchema = tableSchema.AddHierarchy(hierarchyName, DataHierarchyType.Balanced);
                if (useDisplayNames && !string.IsNullOrWhiteSpace(hierarchyCaption))
                    hierarchySchema.DisplayName = hierarchyCaption;
                hierarchySchema.Attributes.Add("CAPTION", hierarchyCaption);
                hierarchySchema.Attributes.Add("DIMENSION_UNIQUE_NAME", dimensionUniqueName);
                hierarchySchema.Attributes.Add("DIMENSION_TYPE", dimensionType.ToString(CultureInfo.InvariantCulture));
                hierarchySchema.Attributes.Add("HIERARCHY_UNIQUE_NAME", hierarchyUniqueName);
                // DEFAULTMEMBER is always empty on this path, and ALLMEMBER takes the ALL_MEMBER
                // column, which the code reads into 'defaultMember'.
                hierarchySchema.Attributes["DEFAULTMEMBER"] = string.Empty;
                hierarchySchema.Attributes["ALLMEMBER"] = defaultMember;
                hierarchySchema.Attributes.Add("CATALOG_NAME", catalogName);
                hierarchySchema.Attributes.Add("SCHEMA_NAME", schemaName);
                hierarchySchema.Attributes.Add("EltenoCubeEntityType", "Hierarchy");

                // The set yields levels in ascending LevelNumber, which fixes the order of
                // hierarchySchema.Columns.
                foreach (var hierarchyLevel in currentOrderedListOfLevels)
                {
                    string levelName = hierarchyLevel.LevelName;
                    // This lookup can't miss, because any hierarchy with a level name outside
                    // 'columns' was removed during verification.
                    MutableDataColumnSchema workingColumn = columns[levelName];
                    // A column that already belongs to another hierarchy keeps the values of the
                    // last hierarchy it is added to, since the same column can be a level in
                    // several hierarchies.
                    workingColumn.Attributes["LEVEL_NUMBER"] = hierarchyLevel.LevelNumber.ToString(CultureInfo.InvariantCulture);
                    workingColumn.Attributes["NAME"] = levelName;
                    if (useDisplayNames && !String.IsNullOrWhiteSpace(hierarchyLevel.Caption))
                        workingColumn.DisplayName = hierarchyLevel.Caption;
                    workingColumn.Attributes["CAPTION"] = hierarchyLevel.Caption;
                    workingColumn.Attributes["LEVEL_UNIQUE_NAME"] = hierarchyLevel.LevelUniqueName;
                    workingColumn.Attributes["HIERARCHY_UNIQUE_NAME"] = hierarchyUniqueName;
                    workingColumn.Attributes["LEVEL_TYPE"] = hierarchyLevel.LevelType.ToString(CultureInfo.InvariantCulture);
                    if (hierarchyLevel.Cardinality != 0)
                        workingColumn.Attributes["CARDINALITY"] = hierarchyLevel.Cardinality.ToString(CultureInfo.InvariantCulture);
                    hierarchySchema.Columns.Add(workingColumn);
                }
            }
        }

        /// <summary>
        /// Returns a map from column name to description for the user and dimension attributes of
        /// one cube in BIMC_PROPERTIES. Rows with a blank name or description are skipped, and a
        /// later row for the same column overwrites the earlier one. The viewName argument is
        /// matched against CUBE_NAME.
        /// </summary>
        protected static IDictionary<string, string> LoadBimcPropertiesColumnDisplayNames(OdbcConnection connection, string catalogName, string schemaName, string viewName, Guid identifier, ILog logger, CancellationToken cancellationToken)
        {
            string query = string.Format(CultureInfo.InvariantCulture, @"SELECT COLUMN_NAME, DESCRIPTION FROM _SYS_BI.BIMC_PROPERTIES WHERE CATALOG_NAME = '{0}' AND SCHEMA_NAME = '{1}' AND CUBE_NAME = '{2}' AND COLUMN_FLAG IN ('User Attribute', 'Dimension Attribute')", QuoteLiteral(catalogName), QuoteLiteral(schemaName), QuoteLiteral(viewName));
            var map = new Dictionary<string, string>();
            try
            {
                foreach (DataRow row in ExecuteQuery(query, connection, identifier, logger, cancellationToken).Rows)
                {
                    string columnName = ToStringValue(row["COLUMN_NAME"]);
                    if (String.IsNullOrWhiteSpace(columnName))
                        continue;
                    string description = ToStringValue(row["DESCRIPTION"]);
                    if (String.IsNullOrWhiteSpace(description))
                        continue;
                    map[columnName] = description;
                }
            }
            catch (Exception ex)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("Failed to access BIMC_PROPERTIES system view. Skipping it.", ex);
                // Any failure, even one midway through the rows, returns an empty map rather than
                // a partial one. Callers therefore can't tell a failed lookup from a cube without
                // descriptions.
                map.Clear();
            }
            return map;
        }

        /// <summary>
        /// Appends leveled hierarchy elements from a model's XML SOURCE to 'collectedHierarchies'.
        /// With a null qualifiedName the model is picked by CUBE_NAME, otherwise by QUALIFIED_NAME,
        /// which is how each shared-dimension join is followed recursively. The order is inline
        /// hierarchies, then local-dimension hierarchies, then those of joined models. That order
        /// matters because the caller keeps the first of duplicate ids.
        /// </summary>
        private static void CollectHierarchiesinBimcSources(OdbcConnection connection, string catalogName, string schemaName, string cubeName, string qualifiedName, Guid identifier, ILog logger, ICollection<System.Xml.XmlElement> collectedHierarchies, CancellationToken cancellationToken)
        {
                string filter = qualifiedName != null ?
                    string.Format(CultureInfo.InvariantCulture, "QUALIFIED_NAME='{0}'", QuoteLiteral(qualifiedName)) :
                    string.Format(CultureInfo.InvariantCulture, "CUBE_NAME='{0}'", QuoteLiteral(cubeName));
            string query = string.Format(CultureInfo.InvariantCulture, @"SELECT SOURCE FROM _SYS_BI.BIMC_SOURCES WHERE CATALOG_NAME='{0}' AND SCHEMA_NAME='{1}' AND {2}", QuoteLiteral(catalogName), QuoteLiteral(schemaName), filter);
                DataTable table = ExecuteQuery(query, connection, identifier, logger, cancellationToken);
                // No matching model adds nothing, and when several rows match, only the first
                // SOURCE is read.
                if (table.Rows.Count == 0)
                    return;
                System.Xml.XmlElement root = GetXml(table.Rows[0]["SOURCE"]);

                // First find all the inline hierarchy elements.
                var localOrSharedHierarchies = root.SelectElements("inlineHierarchy");
                foreach (System.Xml.XmlElement hierarchyElement in localOrSharedHierarchies)
                {
                    // The type comes from the xsi:type attribute first, with the unprefixed type
                    // attribute as the fallback. The comparison ignores case.
                    string type = hierarchyElement.GetAttribute("xsi:type");
                    if (String.IsNullOrEmpty(type))
                        type = hierarchyElement.GetAttribute("type");
                    if ("Dimension:LeveledHierarchy".Equals(type, StringComparison.OrdinalIgnoreCase))
                        collectedHierarchies.Add(hierarchyElement);
                }
                // Local dimensions
                foreach (System.Xml.XmlElement hierarchyElement in root.SelectElements("logicalModel/localDimensions/localDimension/hierarchies/hierarchy"))
                {
                    string type = hierarchyElement.GetAttribute("xsi:type");
                    if (String.IsNullOrEmpty(type))
                        type = hierarchyElement.GetAttribute("type");
                    if ("Dimension:LeveledHierarchy".Equals(type, StringComparison.OrdinalIgnoreCase))
                        collectedHierarchies.Add(hierarchyElement);
                }

                // Shared dimensions
                // We need to transitively collect hierarchies from the sharedSources referenced by logicalJoins.
                foreach (System.Xml.XmlElement logicalJoin in root.SelectElements("logicalModel/sharedDimensions/logicalJoin"))
                {
                    // Each join's associatedObjectUri becomes the qualified name of the next model
                    // to load, and blank ones are ignored.
                    string associatedObjectUri = logicalJoin.GetAttribute("associatedObjectUri");
                    if (String.IsNullOrWhiteSpace(associatedObjectUri))
                        continue;
                    CollectHierarchiesinBimcSources(connection, catalogName, schemaName, cubeName, associatedObjectUri, identifier, logger, collectedHierarchies, cancellationToken);
                }
            }

        /// <summary>
        /// Parses the SOURCE column, which may arrive as raw bytes or as text. Bytes go through a
        /// stream so the parser can detect the encoding from the content. Null, DBNull or blank
        /// text leaves the document empty, and the result is then null. A null XmlResolver stops
        /// external entities and DTDs from being fetched.
        /// </summary>
        private static System.Xml.XmlElement GetXml(object columnValue)
        {
            var doc = new System.Xml.XmlDocument { XmlResolver = null };
            if (columnValue is byte[] xmlBytes)
            {
                using (var memoryStream = new System.IO.MemoryStream(xmlBytes))
                    doc.Load(memoryStream);
            }
            else
            {
                string xml = Convert.ToString(columnValue, CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(xml))
                    doc.LoadXml(xml);
            }

            return doc.DocumentElement;
        }

        /// <summary>
        /// Holds the values of one BIMC_CUBES row and cannot be changed after construction. The two
        /// update times are already formatted strings, empty when the view had no value.
        /// </summary>
        protected class CubeInformation
        {
            internal CubeInformation(string viewName, string catalogName, string schemaName, string cubeName, string lastSchemaUpdate, string lastDataUpdate, string description)
            {
                this.ViewName = viewName;
                this.CatalogName = catalogName;
                this.SchemaName = schemaName;
                this.CubeName = cubeName;
                this.LastSchemaUpdate = lastSchemaUpdate;
                this.LastDataUpdate = lastDataUpdate;
                this.Description = description;
            }

            internal string ViewName { get; }
            internal string CatalogName { get; }
            internal string SchemaName { get; }
            internal string CubeName { get; }
            internal string LastSchemaUpdate { get; }
            internal string LastDataUpdate { get; }
            internal string Description { get; }
        }

        /// <summary>
        /// Holds one level row from BIMC_LEVELS. LoadHierarchies fills every field. The
        /// four-argument constructor, used by the XML-based path, leaves LevelName empty and
        /// LevelNumber -1, since that path takes names and order from the XML.
        /// </summary>
        private class LevelInformation
        {
            internal LevelInformation(string levelUniqueName, string levelName, string caption, int levelType, int levelNumber, long cardinality)
            {
                this.LevelUniqueName = levelUniqueName;
                this.LevelName = levelName;
                this.Caption = caption;
                this.LevelType = levelType;
                this.LevelNumber = levelNumber;
                this.Cardinality = cardinality;
            }

            /// <summary>
            /// Takes caption before levelUniqueName, the reverse of the full constructor, so
            /// swapping the two string arguments still compiles without warning.
            /// </summary>
            internal LevelInformation(string caption, string levelUniqueName, int levelType, long cardinality)
                : this(levelUniqueName, string.Empty, caption, levelType, -1, cardinality)
            {
            }

            internal string LevelUniqueName { get; }
            internal string LevelName { get; }
            internal string Caption { get; }
            internal int LevelNumber { get; }
            internal int LevelType { get; }
            internal long Cardinality { get; }
        }

        /// <summary>
        /// Orders by LevelNumber alone, counting a null entry as -1. Two levels with the same
        /// number compare equal, so SortedSet treats them as one element. For example, numbers 2
        /// and 0 compare as 2 - 0 = 2, so level 0 sorts first.
        /// </summary>
        private class LevelNumberComparer : IComparer<LevelInformation>
        {
            public int Compare(LevelInformation x, LevelInformation y)
            {
                return (x?.LevelNumber ?? -1) - (y?.LevelNumber ?? -1);
            }
        }

        /// <summary>
        /// Reads variable metadata for one cube from BIMC_VARIABLE_VIEW, adds each variable as a
        /// named parameter of 'tableSchema', and stores the metadata under table.Name for
        /// AddVariables. Column schemas should already be present, because a variable without an
        /// SQL type borrows its type from the column named by MODEL_ELEMENT_NAME. A variable can
        /// span several rows: the first row builds it, and every row can add a filter column.
        /// </summary>
        protected void LoadVariables(OdbcConnection connection, TableIdentifier table, string catalogName, string schemaName, string cubeName, MutableDataTableSchema tableSchema, Guid identifier, ILog logger, CancellationToken cancellationToken)
        {
            var varaibleToMetadataMap = new Dictionary<string, HanaVariableMetadata>();
            // The map is registered before any query, so if both queries below throw, the
            // exception propagates and AddVariables still finds an empty map for this table. Any
            // earlier map for the same name is replaced.
            tableVariablesMap[table.Name] = varaibleToMetadataMap;
            DataTable varaiblesTable;
            try
            {
                varaiblesTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "SELECT VARIABLE_NAME, COLUMN_SQL_TYPE, VALUE_TYPE, VALUE_ATTRIBUTE, SELECTION_TYPE, MULTILINE, MANDATORY, \"ORDER\", DESCRIPTION, MODEL_ELEMENT_NAME, PLACEHOLDER_NAME, DEFAULT_VALUE, IS_EXPRESSION, VALUE_ENTITY FROM _SYS_BI.BIMC_VARIABLE_VIEW WHERE CATALOG_NAME='{0}' AND SCHEMA_NAME='{1}' AND CUBE_NAME='{2}'", QuoteLiteral(catalogName), QuoteLiteral(schemaName), QuoteLiteral(cubeName)), connection, identifier, logger, cancellationToken);
            }
            catch (Exception ex)
            {
                // The debug branch issues one extra query for the database version. The retry then
                // repeats the first query without the SCHEMA_NAME filter, matching on catalog and
                // cube only.
                if (logger.IsDebugEnabled)
                {
                    string databaseVersion = GetDatabaseVersion(connection, logger, identifier, cancellationToken);
                    string message = string.Format(CultureInfo.InvariantCulture, "There were problems accessing _SYS_BI._SYS_BI.BIMC_VARIABLE_VIEW. Trying the fallback solution. Could the system be old? ({0})", databaseVersion);
                    logger.Debug(message, ex);
                }
                varaiblesTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "SELECT VARIABLE_NAME, COLUMN_SQL_TYPE, VALUE_TYPE, VALUE_ATTRIBUTE, SELECTION_TYPE, MULTILINE, MANDATORY, \"ORDER\", DESCRIPTION, MODEL_ELEMENT_NAME, PLACEHOLDER_NAME, DEFAULT_VALUE, IS_EXPRESSION, VALUE_ENTITY FROM _SYS_BI.BIMC_VARIABLE_VIEW WHERE CATALOG_NAME='{0}' AND CUBE_NAME='{1}'", QuoteLiteral(catalogName), QuoteLiteral(cubeName)), connection, identifier, logger, cancellationToken);
            }
            foreach (DataRow row in varaiblesTable.Rows)
            {
                string variableName = ToStringValue(row["VARIABLE_NAME"]);
                string modelElementName = ToStringValue(row["MODEL_ELEMENT_NAME"]);
                // Only the first row for a variable name reads the descriptive columns. Later rows
                // reuse that metadata and contribute only their MODEL_ELEMENT_NAME.
                if (!varaibleToMetadataMap.TryGetValue(variableName, out HanaVariableMetadata variable))
                {
                    string dataValueTypeName = ToStringValue(row["COLUMN_SQL_TYPE"]);
                    string valueTypeName = ToStringValue(row["VALUE_TYPE"]);
                    string valueAttributeName = ToStringValue(row["VALUE_ATTRIBUTE"]);
                    string selectionTypeName = ToStringValue(row["SELECTION_TYPE"]);
                    // MULTILINE, MANDATORY and IS_EXPRESSION must be boxed as int. Any nonzero
                    // value means true, and null means false.
                    bool multiLine = ValueOf(row["MULTILINE"], 0) != 0;
                    bool mandatory = ValueOf(row["MANDATORY"], 0) != 0;
                    int order = ValueOf(row["ORDER"], -1);
                    string description = ToStringValue(row["DESCRIPTION"]);
                    string placeHolderName = ToStringValue(row["PLACEHOLDER_NAME"]);
                    string defaultValue = ToStringValue(row["DEFAULT_VALUE"]);
                    bool isExpression = ValueOf(row["IS_EXPRESSION"], 0) != 0;
                    string valueEntity = ToStringValue(row["VALUE_ENTITY"]);

                    HanaVariableMetadata.SelectionType selectionType;
                    // Case is ignored, so 'single', 'SingleValue' and 'SINGLE' all map to
                    // SingleValue. Unknown text only logs a warning and falls back to SingleValue.
                    switch (selectionTypeName.ToUpperInvariant())
                    {
                        case "SINGLEVALUE":
                        case "SINGLE":
                            selectionType = HanaVariableMetadata.SelectionType.SingleValue;
                            break;
                        case "INTERVAL":
                            selectionType = HanaVariableMetadata.SelectionType.Interval;
                            break;
                        case "RANGE":
                            selectionType = HanaVariableMetadata.SelectionType.Range;
                            break;
                        default:
                            logger.Warn("Unknown selection type encountered " + selectionTypeName + "). Assuming SingleValue");
                            selectionType = HanaVariableMetadata.SelectionType.SingleValue;
                            break;
                    }


                    HanaVariableMetadata.ValueSelectionType valueSelectionType;
                    // Unknown value types log a warning and fall back to Direct, so an unexpected
                    // value in the view doesn't stop loading.
                    switch (valueTypeName.ToUpperInvariant())
                    {
                        case "ATTRIBUTEVALUE":
                            valueSelectionType = HanaVariableMetadata.ValueSelectionType.SelectFromColumn;
                            break;
                        case "STATICLIST":
                            valueSelectionType = HanaVariableMetadata.ValueSelectionType.StaticList;
                            break;
                        case "EMPTY":
                            valueSelectionType = HanaVariableMetadata.ValueSelectionType.Direct;
                            break;
                        case "TODO:":
                            valueSelectionType = HanaVariableMetadata.ValueSelectionType.DerivedFromTable;
                            break;
                        default:
                            logger.Warn("Unknown value selection type encountered (" + valueTypeName + "). Assuming Direct");
                            valueSelectionType = HanaVariableMetadata.ValueSelectionType.Direct;
                            break;
                    }

                    string externalDataType;
                    int? externalDataTypeLength, externalDataTypeScale;
                    DataValueType dataValueType;
                    // With no SQL type but a model element, the type is borrowed from the column
                    // with exactly that name that carries ExternalDataType. Length is preferred
                    // over ExternalPrecision for the length, and the first such column ends the
                    // search. If none matches, dataValueType stays null and the exception below is
                    // thrown.
                    if (string.IsNullOrWhiteSpace(dataValueTypeName) && !String.IsNullOrWhiteSpace(modelElementName))
                    {
                        /* No vendor types are registered in the externalType-attribute*/
                        externalDataType = null;
                        externalDataTypeScale = externalDataTypeLength = null;
                        dataValueType = null;
                        // Perhaps one of the columns by chance have the same name as the variable
                        foreach (MutableDataColumnSchema metadataColumn in tableSchema.Columns)
                        {
                            if (metadataColumn.Name.Equals(modelElementName, StringComparison.Ordinal))
                            {
                                if (metadataColumn.Attributes.TryGetValue("ExternalDataType", out externalDataType))
                                {
                                    dataValueType = metadataColumn.ValueType;
                                    // The attribute values go through int.Parse, so a non-numeric
                                    // length, precision or scale throws FormatException.
                                    if (metadataColumn.Attributes.TryGetValue("Length", out string length) || metadataColumn.Attributes.TryGetValue("ExternalPrecision", out length))
                                        externalDataTypeLength = int.Parse(length, CultureInfo.InvariantCulture);
                                    if (metadataColumn.Attributes.TryGetValue("ExternalScale", out string scale))
                                        externalDataTypeScale = int.Parse(scale, CultureInfo.InvariantCulture);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A blank type name together with a blank model element also takes this
                        // branch.
                        dataValueType = CommonMethods.CreateDataValueTypeFromSqlType(dataValueTypeName, out externalDataType, out externalDataTypeLength, out externalDataTypeScale, logger);
                    }

                    // An unresolvable type aborts the whole load with NotSupportedException naming
                    // the schema, cube, type and variable. Variables already added to tableSchema
                    // stay there.
                    if (dataValueType == null)
                    {
                        throw new NotSupportedException(Internals.Localization.Format(Properties.Resources.IllegalSqlTypeForVariable, schemaName, cubeName, dataValueTypeName, variableName));
                    }

                    variable = new HanaVariableMetadata(variableName, description, order, selectionType, valueSelectionType, mandatory, multiLine, dataValueTypeName, dataValueType, placeHolderName, defaultValue, isExpression, valueAttributeName, valueEntity);
                    varaibleToMetadataMap[variableName] = variable;
                    // External type info is attached only when an external type name was found.
                    // Its length and scale may still be null.
                    MutableDataTableNamedParameter parameterSchema = tableSchema.AddNamedParameter(variableName, dataValueType, externalDataType == null ? null : new Access.Query.ExternalTypeInfo(externalDataType, externalDataTypeLength, externalDataTypeScale));
                    // Mandatory alone is not enough, because a variable with a non-blank default
                    // is not required. For example, MANDATORY 1 with DEFAULT_VALUE 'EUR' gives
                    // IsRequired false, while MANDATORY 1 with a blank default gives true.
                    parameterSchema.IsRequired = variable.IsMandatory && String.IsNullOrWhiteSpace(defaultValue);

                    if (variable.TypeOfValueSelection == HanaVariableMetadata.ValueSelectionType.StaticList)
                    {
                        // Static list values are queried by catalog, cube and variable name only,
                        // without the schema. Each row is appended in result order, and its ORDER
                        // value is stored but not used for sorting here.
                        var valuesTable = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "SELECT \"ORDER\", NAME, DESCRIPTION FROM _SYS_BI.BIMC_VARIABLE_VALUE WHERE CATALOG_NAME='{0}' AND CUBE_NAME='{1}' AND VARIABLE_NAME='{2}'", QuoteLiteral(catalogName), QuoteLiteral(cubeName), QuoteLiteral(variableName)), connection, identifier, logger, cancellationToken);
                        foreach (DataRow valueRow in valuesTable.Rows)
                        {
                            int order2 = ValueOf(valueRow["ORDER"], -1);
                            string name = ToStringValue(valueRow["NAME"]);
                            string description2 = ToStringValue(valueRow["DESCRIPTION"]);
                            variable.Add(new HanaVariableMetadata.StaticValue(name, order2, description2));
                        }
                    }
                }

                // Runs for every row, including the one that created the variable, so each model
                // element of a variable is added as a filter column when IsVariable is set.
                if (variable.IsVariable && !String.IsNullOrEmpty(modelElementName))
                    variable.AddFilterColumn(modelElementName);
            }
        }

        /// <summary>
        /// Copies the variables that LoadVariables stored for 'tableName' into 'metadata'. If
        /// LoadVariables never ran for that name, nothing is added. The name must match the
        /// TableIdentifier.Name used there.
        /// </summary>
        protected void AddVariables(string tableName, AbstractHanaMetadata metadata)
        {
            if (!tableVariablesMap.TryGetValue(tableName, out var variables))
                return;
            foreach (var keyValuePair in variables)
                metadata.AddVariable(keyValuePair.Key, keyValuePair.Value);
        }
    }
}
