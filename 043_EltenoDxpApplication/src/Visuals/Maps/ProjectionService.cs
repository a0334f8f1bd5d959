/*
 * Loads the static coordinate-system list from a zipped projection list resource on first use. It
 * answers per-identifier lookups against that list: proj4 string, display name, world and limiting
 * extents, and axis order. Custom projections stored on a map chart are turned into a matching XML
 * tree, and GetStaticAndCustomProjections returns a copy of the static tree with that custom tree
 * appended. Every lookup calls InitializeProjectionService under ServiceLock, which loads the XML
 * once, and keeps its answers in per-identifier dictionaries that are never cleared. SetProjection
 * applies a chosen item to a chart or layer inside a progress-reporting transaction, reusing a
 * stored custom projection when one matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Maps
{
    /// <summary>
    /// Encapsulates handling of coordinate systems and the service that reads information about them from the projection list resource.
    /// </summary>
    static class ProjectionService
    {
        /// <summary>
        /// Node name of the user-defined custom coordinate system node in the projection list XML
        /// </summary>
        internal static string CustomProjectionXmlNodeName { get; } = "CustomCRS";

        /// <summary>
        /// Logs failures to load the resource and identifiers whose name node cannot be queried.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProjectionService));
        /// <summary>
        /// Guards the lazily loaded document and every cache below; each try-get-then-Add sequence
        /// on a Dictionary runs inside this lock.
        /// </summary>
        private static readonly object ServiceLock = new object();

        /// <summary>
        /// Parsed srsPolygonExtentProjected values by identifier; only non-null extents are stored,
        /// so an identifier without a usable extent is queried again on every call.
        /// </summary>
        private static readonly Dictionary<string, GeographicExtent> WorldExtentCache = new Dictionary<string, GeographicExtent>();
        /// <summary>
        /// Same scheme as WorldExtentCache, for srsLimitExtentProjected.
        /// </summary>
        private static readonly Dictionary<string, GeographicExtent> LimitingExtentCache = new Dictionary<string, GeographicExtent>();
        /// <summary>
        /// Keyed by the identifier as passed in, while the XML query uses its upper-case form, so
        /// "epsg:4326" and "EPSG:4326" get separate entries with the same string. Misses are not
        /// stored.
        /// </summary>
        private static readonly Dictionary<string, string> Proj4DefinitionCache = new Dictionary<string, string>();
        /// <summary>
        /// Holds srsName text by identifier; identifiers without a name are never stored.
        /// </summary>
        private static readonly Dictionary<string, string> DisplayNameCache = new Dictionary<string, string>();
        /// <summary>
        /// Unlike the other caches this one also stores false for identifiers absent from the list,
        /// so each identifier is queried at most once.
        /// </summary>
        private static readonly Dictionary<string, bool> ReversedCoordinateAxisCache = new Dictionary<string, bool>();

        /// <summary>
        /// Set once by InitializeProjectionService and left null if the resource is missing or
        /// unreadable, in which case each later call tries to load it again.
        /// </summary>
        private static XmlDocument staticProjectionsXmlDocument;

        /// <summary>
        /// Gets the crs tree.
        /// </summary>
        /// <value>The crs tree.</value>
        internal static XmlNode GetStaticAndCustomProjections(MapChart mapChart)
        {
            // Without a chart only the CRS element of the static list is returned, or null if
            // the list could not be loaded.
            if (mapChart == null)
            {
                lock (ServiceLock)
                {
                    // InitializeProjectionService expects its caller to hold ServiceLock; the
                    // null-conditional covers a failed load.
                    InitializeProjectionService();
                    return staticProjectionsXmlDocument?.SelectSingleNode("CRS");
                }
            }

            // Built before taking the lock, since CreateCustomProjectionsCrsTree takes ServiceLock
            // itself; it returns null when the chart holds no projections.
            var customXmlDocument = CreateCustomProjectionsCrsTree(mapChart.UniqueFileGeneratedCustomProjections);
            // A fresh document per call, so appending the custom node never alters the shared
            // static document; a null XmlResolver keeps external references from being resolved.
            var mergedProjectionsXmlDocument = new XmlDocument() { XmlResolver = null };
            lock (ServiceLock)
            {
                InitializeProjectionService();
                if (staticProjectionsXmlDocument != null)
                {
                    // ImportNode with deep set copies the whole static tree, because nodes cannot
                    // be appended across documents without importing. If the static list failed to
                    // load, the merged document has no root and the method returns null even when
                    // custom projections exist.
                    mergedProjectionsXmlDocument.AppendChild(mergedProjectionsXmlDocument.ImportNode(staticProjectionsXmlDocument.DocumentElement, true));
                }
            }

            if (customXmlDocument != null)
            {
                // The custom group becomes the last child of CRS, after all static entries.
                var nodeToAdd = mergedProjectionsXmlDocument.ImportNode(customXmlDocument.SelectSingleNode(CustomProjectionXmlNodeName), true);
                mergedProjectionsXmlDocument.SelectSingleNode("CRS")?.AppendChild(nodeToAdd);
            }

            return mergedProjectionsXmlDocument.SelectSingleNode("CRS");
        }

        /// <summary>
        /// Returns the chart's stored projection for which the item's IsEqualTo predicate holds, or
        /// null when none does; mapChart must not be null.
        /// </summary>
        internal static Projection GetCustomProjection(ProjectionItem projectionItem, MapChart mapChart)
        {
            return mapChart.UniqueFileGeneratedCustomProjections.Find(projectionItem.IsEqualTo);
        }

        /// <summary>
        /// Gets the crs tree.
        /// </summary>
        /// <value>The crs tree.</value>
        internal static XmlDocument CreateCustomProjectionsCrsTree(List<Projection> projections)
        {
            XmlDocument customProjectionsXmlDocument = new XmlDocument() { XmlResolver = null };
            lock (ServiceLock)
            {
                // Null or empty input gives null rather than an empty tree, which lets
                // GetStaticAndCustomProjections skip the append.
                if (projections == null || projections.Count == 0)
                {
                    return null;
                }

                var rootNode = customProjectionsXmlDocument.CreateElement(CustomProjectionXmlNodeName);
                // The root carries a localized label as its displayName attribute, like the group
                // nodes of the static list.
                rootNode.SetAttribute("displayName", Resources.MapChartCustomProjectionListNodeName);
                customProjectionsXmlDocument.AppendChild(rootNode);
                foreach (var projection in projections)
                {
                    // Only entries with a custom identifier and a non-empty proj4 string produce
                    // an SRS node; others are skipped, so the root can end up with no children.
                    if (!ProjectionItem.IsCustomProjection(projection.Identifier) || string.IsNullOrEmpty(projection.Proj4Definition))
                    {
                        continue;
                    }

                    var xmlNode = customProjectionsXmlDocument.SelectSingleNode(CustomProjectionXmlNodeName);
                    var srsNode = customProjectionsXmlDocument.CreateElement("SRS");
                    srsNode.SetAttribute("displayName", projection.DisplayName);
                    var identifier = customProjectionsXmlDocument.CreateElement("srsID");
                    identifier.InnerText = projection.Identifier;
                    srsNode.AppendChild(identifier);

                    var name = customProjectionsXmlDocument.CreateElement("srsName");
                    name.InnerText = projection.DisplayName;
                    srsNode.AppendChild(name);

                    var proj4String = customProjectionsXmlDocument.CreateElement("srsProj4String");
                    proj4String.InnerText = projection.Proj4Definition;
                    srsNode.AppendChild(proj4String);

                    var wgs84Bounds = customProjectionsXmlDocument.CreateElement("srsWGS84Bounds");
                    // Every custom projection gets the fixed whole-world WGS84 bounds, whatever
                    // its own extents are.
                    wgs84Bounds.InnerText = "-180.0000, -90.0000, 180.0000, 90.0000";
                    srsNode.AppendChild(wgs84Bounds);

                    var limitingExtent = customProjectionsXmlDocument.CreateElement("srsLimitExtentProjected");
                    // string.Format is called without a provider, so these numbers follow the
                    // current culture's formatting.
                    limitingExtent.InnerText = string.Format("{0}, {1}, {2}, {3}",
                        projection.LimitingExtent.West, projection.LimitingExtent.South, projection.LimitingExtent.East, projection.LimitingExtent.North);
                    srsNode.AppendChild(limitingExtent);

                    var polygonExtent = customProjectionsXmlDocument.CreateElement("srsPolygonExtentProjected");
                    // The world extent is written under srsPolygonExtentProjected, the element
                    // GetWorldExtent reads for static entries.
                    polygonExtent.InnerText = string.Format("{0}, {1}, {2}, {3}",
                        projection.WorldExtent.West, projection.WorldExtent.South, projection.WorldExtent.East, projection.WorldExtent.North);
                    srsNode.AppendChild(polygonExtent);

                    var reversedCoordinateAxis = customProjectionsXmlDocument.CreateElement("reversedCoordinateAxis");
                    // Fields with no counterpart in a proj4 string get placeholder text; like the
                    // parsed values they carry a leading space.
                    reversedCoordinateAxis.InnerText = " N/A";
                    srsNode.AppendChild(reversedCoordinateAxis);
                    var srsScope = customProjectionsXmlDocument.CreateElement("srsScope");
                    srsScope.InnerText = " N/A";
                    srsNode.AppendChild(srsScope);
                    var revisionDate = customProjectionsXmlDocument.CreateElement("srsRevisionDate");
                    // The revision date is the day the tree is built, in the current culture's
                    // short date pattern.
                    revisionDate.InnerText = " " + DateTime.Today.ToShortDateString();
                    srsNode.AppendChild(revisionDate);
                    var srsArea = customProjectionsXmlDocument.CreateElement("srsArea");
                    srsArea.InnerText = " N/A";
                    srsNode.AppendChild(srsArea);
                    var primeMeridian = customProjectionsXmlDocument.CreateElement("srsPrimeMeridian");
                    primeMeridian.InnerText = " N/A";
                    srsNode.AppendChild(primeMeridian);

                    var unit = customProjectionsXmlDocument.CreateElement("srsUnit");
                    // The lazy group stops at the first whitespace or the end of the string, so
                    // "+proj=utm +zone=33 +units=m +no_defs" yields "m". The datum and ellps
                    // lookups below use the same pattern.
                    var match = Regex.Match(projection.Proj4Definition, @"units=(.*?)(?:\s|$)");
                    unit.InnerText = match.Success && match.Groups.Count > 1 ? " " + match.Groups[1].Value : "N/A";
                    srsNode.AppendChild(unit);

                    var datum = customProjectionsXmlDocument.CreateElement("srsDatum");
                    match = Regex.Match(projection.Proj4Definition, @"datum=(.*?)(?:\s|$)");
                    datum.InnerText = match.Success && match.Groups.Count > 1 ? " " + match.Groups[1].Value : " N/A";
                    srsNode.AppendChild(datum);

                    var ellipsoid = customProjectionsXmlDocument.CreateElement("srsEllipsoid");
                    match = Regex.Match(projection.Proj4Definition, @"ellps=(.*?)(?:\s|$)");
                    ellipsoid.InnerText = match.Success && match.Groups.Count > 1 ? " " + match.Groups[1].Value : " N/A";
                    srsNode.AppendChild(ellipsoid);

                    xmlNode?.AppendChild(srsNode);
                }
            }

            return customProjectionsXmlDocument;
        }

        /// <summary>
        /// Checks if there exist a custom projection file-generated in the project that is equal, otherwise generate a new identifier for a new custom projection
        /// </summary>
        /// <param name="mapChart">The map chart that the identifier/projection are defined on</param>
        /// <param name="proj4Definition">The proj4 definition representing the new identifier</param>
        /// <returns>New identifier if no equal projection exists or existing if one does exist</returns>
        internal static Tuple<string, Projection> GenerateCustomProjectionIdentifierOrGetExistingCustomProjection(MapChart mapChart, string proj4Definition)
        {
            lock (ServiceLock)
            {
                // Returns the first stored projection that matches; otherwise a new identifier one
                // above the highest numeric suffix seen, with a null projection. With no stored
                // projections the result is CustomIdentifierPrefix:1.
                var highestIndex = 0;
                foreach (var projection in mapChart.UniqueFileGeneratedCustomProjections)
                {
                    // Should always compare the actual proj4strings and if equal, use existing or custom projection
                    if (projection.Proj4Definition != null && projection.Proj4Definition.EqualsOrdinal(proj4Definition))
                    {
                        return new Tuple<string, Projection>(projection.Identifier, projection);
                    }

                    // Falls back to a token test: every space-separated token of each
                    // definition must appear in the other, so "+a +b" matches "+b +a".
                    // Order does not matter.
                    string[] proj4Definitions = proj4Definition.Split(' ');
                    // A stored projection without a proj4 string can never match and only
                    // contributes its index.
                    string[] projectionProj4Definitions = projection.Proj4Definition?.Split(' ');
                    var sameProjectionDefinition = false;
                    // Each new token must occur in the stored definition, and every stored token
                    // must occur in the new one; the first failure clears the flag and stops. For
                    // "+proj=merc +units=m" against stored "+units=m +proj=merc" both checks pass
                    // for each token, while stored "+proj=merc" fails on "+units=m". Repeated
                    // tokens are ignored, and runs of spaces yield empty tokens that must appear
                    // on both sides.
                    foreach (var proj in proj4Definitions)
                    {
                        if (projectionProj4Definitions != null && projectionProj4Definitions.Contains(proj) &&
                            projectionProj4Definitions.All(p => proj4Definitions.Contains(p)))
                        {
                            sameProjectionDefinition = true;
                        }
                        else
                        {
                            sameProjectionDefinition = false;
                            break;
                        }
                    }

                    if (sameProjectionDefinition)
                    {
                        return new Tuple<string, Projection>(projection.Identifier, projection);
                    }

                    // Keep track of index for next new identifier
                    var index = Convert.ToInt32(projection.Identifier.Substring(projection.Identifier.IndexOf(":", StringComparison.InvariantCulture) + 1));
                    highestIndex = Math.Max(highestIndex, index);
                }

                // If not defined yet, generate a new identifier
                var uniqueIdentifier = highestIndex + 1;
                return new Tuple<string, Projection>(
                    $"CustomIdentifierPrefix:{uniqueIdentifier}", null);
            }
        }

        /// <summary>
        /// Gets the crs tree.
        /// </summary>
        /// <value>The crs tree.</value>
        internal static XmlNode StaticCrsTree
        {
            get
            {
                lock (ServiceLock)
                {
                    InitializeProjectionService();
                    // Returns a node of the shared static document itself, so any change a caller
                    // makes to it is seen by every later lookup.
                    return staticProjectionsXmlDocument.SelectSingleNode("CRS");
                }
            }
        }

        internal static bool HasReversedAxisCoordinates(string identifier)
        {
            lock (ServiceLock)
            {
                InitializeProjectionService();
                if (ReversedCoordinateAxisCache.TryGetValue(identifier, out var reversedCoordinateAxis))
                {
                    return reversedCoordinateAxis;
                }

                // The XPath matches srsID text exactly and case-sensitively, unlike
                // GetProj4Definition, which upper-cases the identifier first.
                var result = staticProjectionsXmlDocument.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "//SRS[srsID='{0}']/reversedCoordinateAxis", identifier));

                if (result == null)
                {
                    ReversedCoordinateAxisCache.Add(identifier, false);
                    return false;
                }

                // Convert.ToBoolean accepts "True" or "False" in any case, with surrounding
                // whitespace; any other text throws FormatException and nothing is cached.
                reversedCoordinateAxis = Convert.ToBoolean(result.InnerText, CultureInfo.InvariantCulture);
                ReversedCoordinateAxisCache.Add(identifier, reversedCoordinateAxis);
                return reversedCoordinateAxis;
            }
        }

        internal static string GetProj4Definition(string identifier)
        {
            lock (ServiceLock)
            {
                // Null or empty identifiers return null before the list is loaded.
                if (string.IsNullOrEmpty(identifier))
                {
                    return null;
                }

                InitializeProjectionService();
                if (Proj4DefinitionCache.TryGetValue(identifier, out var proj4))
                {
                    return proj4;
                }

                // The identifier is upper-cased for the query, and Item(0) takes the first SRS
                // when several share an identifier.
                var result = staticProjectionsXmlDocument.SelectNodes(string.Format(CultureInfo.InvariantCulture,
                    "//SRS[srsID='{0}']/srsProj4String",
                    identifier.ToUpper(CultureInfo.InvariantCulture)))?.Item(0);
                if (result != null)
                {
                    proj4 = result.InnerText;
                    Proj4DefinitionCache.Add(identifier, proj4);
                    return proj4;
                }

                return null;
            }
        }

        internal static bool IsSupportedIdentifier(string identifier)
        {
            // Custom identifiers count as supported even though the static list never contains
            // them.
            return GetProj4Definition(identifier) != null || ProjectionItem.IsCustomProjection(identifier);
        }

        internal static GeographicExtent GetWorldExtent(Projection projection)
        {
            string identifier = projection.Identifier;
            switch (identifier)
            {
                // These two identifiers are answered with predefined extents, without taking the
                // lock or loading the list.
                case "EPSG:3857":
                    return GeographicExtent.WorldMercator;
                case "EPSG:4326":
                    return GeographicExtent.WorldLoLa;
            }

            // Projection.None has no extent.
            if (projection == Projection.None)
            {
                return null;
            }

            lock (ServiceLock)
            {
                InitializeProjectionService();

                if (WorldExtentCache.TryGetValue(identifier, out var genericXmlExtent))
                {
                    return genericXmlExtent;
                }

                var result = staticProjectionsXmlDocument.SelectSingleNode(string.Format(CultureInfo.InvariantCulture,
                    "//SRS[srsID='{0}']/srsPolygonExtentProjected", identifier));
                if (result != null && !string.IsNullOrEmpty(result.InnerText))
                {
                    // The text must be exactly four comma-separated numbers in west, south, east,
                    // north order, e.g. "-180.0, -90.0, 180.0, 90.0". double.Parse accepts the
                    // spaces after the commas; any other count leaves the extent null, and a
                    // non-numeric part throws FormatException.
                    var boundsString = result.InnerText.Split(',');
                    if (boundsString.Length == 4)
                    {
                        var west = double.Parse(boundsString[0], CultureInfo.InvariantCulture);
                        var south = double.Parse(boundsString[1], CultureInfo.InvariantCulture);
                        var east = double.Parse(boundsString[2], CultureInfo.InvariantCulture);
                        var north = double.Parse(boundsString[3], CultureInfo.InvariantCulture);

                        // A box with near-zero width or height gives null instead of a degenerate
                        // extent.
                        if (!FloatingPoint.AlmostEqual(west, east) && !FloatingPoint.AlmostEqual(south, north))
                        {
                            genericXmlExtent = GeographicExtent.Create(projection, west, south, east, north);
                        }
                    }
                }

                if (genericXmlExtent != null)
                {
                    // Only successful results are cached, so a missing or degenerate entry is
                    // parsed again on the next call.
                    WorldExtentCache.Add(identifier, genericXmlExtent);
                }

                return genericXmlExtent;
            }
        }

        internal static GeographicExtent GetLimitingExtent(Projection projection)
        {
            lock (ServiceLock)
            {
                // Mirrors GetWorldExtent but reads srsLimitExtentProjected, and holds the lock
                // from the start, including for the two fixed identifiers.
                string identifier = projection.Identifier;
                switch (identifier)
                {
                    case "EPSG:3857":
                        return GeographicExtent.WorldMercator;
                    case "EPSG:4326":
                        return GeographicExtent.WorldLoLa;
                }

                if (projection == Projection.None)
                {
                    return null;
                }

                InitializeProjectionService();

                if (LimitingExtentCache.TryGetValue(identifier, out var genericXmlExtent))
                {
                    return genericXmlExtent;
                }

                var result = staticProjectionsXmlDocument.SelectSingleNode(string.Format(CultureInfo.InvariantCulture,
                    "//SRS[srsID='{0}']/srsLimitExtentProjected", identifier));
                if (result != null && !string.IsNullOrEmpty(result.InnerText))
                {
                    var boundsString = result.InnerText.Split(',');
                    if (boundsString.Length == 4)
                    {
                        var west = double.Parse(boundsString[0], CultureInfo.InvariantCulture);
                        var south = double.Parse(boundsString[1], CultureInfo.InvariantCulture);
                        var east = double.Parse(boundsString[2], CultureInfo.InvariantCulture);
                        var north = double.Parse(boundsString[3], CultureInfo.InvariantCulture);

                        if (!FloatingPoint.AlmostEqual(west, east) && !FloatingPoint.AlmostEqual(south, north))
                        {
                            genericXmlExtent = GeographicExtent.Create(projection, west, south, east, north);
                        }
                    }
                }

                if (genericXmlExtent != null)
                    LimitingExtentCache.Add(identifier, genericXmlExtent);
                return genericXmlExtent;
            }
        }

        internal static ProjectionItem GetDisplayName(Projection projection, MapChart mapChart = null)
        {
            // Gives null when the single projection yields no item: a custom one without a name
            // and without a chart, or a static one that has no name in the list.
            return GetProjectionsDisplayNames(new List<Projection> { projection }, mapChart).FirstOrDefault();
        }

        internal static IEnumerable<ProjectionItem> GetProjectionsDisplayNames(List<Projection> projections, MapChart mapChart = null)
        {
            // Loop through and seperate static/custom projections
            var staticProjectionIdentifiers = new List<string>();
            // As an iterator nothing runs until enumeration. Custom items are yielded in input
            // order as they are met and static ones all come afterwards, so [static A, custom B]
            // comes out as B, then A.
            foreach (Projection projection in projections)
            {
                // Check for custom projection
                if (ProjectionItem.IsCustomProjection(projection.Identifier))
                {
                    if (!string.IsNullOrEmpty(projection.DisplayName))
                    {
                        // Labels read "identifier - name" for custom and static items alike.
                        yield return new ProjectionItem(projection.Identifier, Localization.Format("{0} - {1}", projection.Identifier, projection.DisplayName));
                    }
                    // If the custom projection has no name, try the map chart
                    else if (mapChart != null && string.IsNullOrEmpty(projection.DisplayName))
                    {
                        // With a chart, the name comes from the chart's stored projection with the
                        // same identifier. First throws InvalidOperationException when the list is
                        // non-empty but has no such identifier, and an empty list gives an empty
                        // name, so the label ends in " - ".
                        var displayName = mapChart.UniqueFileGeneratedCustomProjections.Count > 0
                            ? mapChart.UniqueFileGeneratedCustomProjections.First(p =>
                                p.Identifier.EqualsOrdinal(projection.Identifier)).DisplayName
                            : string.Empty;
                        yield return new ProjectionItem(projection.Identifier, Localization.Format("{0} - {1}", projection.Identifier, displayName));
                    }
                }
                else
                {
                    // Static identifiers are collected here and resolved in one batch below.
                    staticProjectionIdentifiers.Add(projection.Identifier);
                }
            }

            // Get names for static projections
            foreach (var projectionItem in GetIdentifiersWithDisplayNames(staticProjectionIdentifiers.ToArray()))
            {
                yield return projectionItem;
            }
        }

        /// <summary>
        /// Gets the given identifiers together with their display names. Identifiers
        /// without a name in the projection list are skipped.
        /// </summary>
        /// <param name="identifiers"></param>
        /// <returns></returns>
        public static IEnumerable<ProjectionItem> GetIdentifiersWithDisplayNames(string[] identifiers)
        {
            // In an iterator the lock is taken on the first MoveNext and held across each yield
            // until enumeration ends or the enumerator is disposed; other threads calling the
            // service wait meanwhile.
            lock (ServiceLock)
            {
                InitializeProjectionService();
                foreach (var identifier in identifiers)
                {
                    // A cached name skips the XPath query.
                    if (DisplayNameCache.TryGetValue(identifier, out var displayName))
                    {
                        yield return new ProjectionItem(identifier, Localization.Format("{0} - {1}", identifier, displayName));
                    }
                    else
                    {
                        var result = staticProjectionsXmlDocument.SelectNodes(string.Format(
                            CultureInfo.InvariantCulture, "//SRS[srsID='{0}']/srsName", identifier));
                        if (result == null)
                        {
                            Log.Error("Could not find name node for epsg \"" + identifier + "\" in projection list");
                        }
                        else
                        {
                            // Item(0) is null when no SRS has the identifier; such identifiers
                            // produce no item and are neither logged nor cached.
                            var item = result.Item(0);
                            if (item != null && !string.IsNullOrEmpty(item.InnerText))
                            {
                                displayName = item.InnerText;
                                DisplayNameCache.Add(identifier, displayName);
                                yield return new ProjectionItem(identifier, Localization.Format("{0} - {1}", identifier, displayName));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check that there are modules and that the projection list exists before initializing.
        /// Initialize will load the projection list as XML.
        /// </summary>
        private static void InitializeProjectionService()
        {
            // Returns at once after the first successful load; callers hold ServiceLock because
            // this reads and writes the shared field.
            if (staticProjectionsXmlDocument != null)
            {
                return;
            }

            try
            {
                string projectionPackagePath = null;
                var modulesService = AnalysisServices.GetServiceSafe<ModulesService>();
                // Without a modules service or with no modules loaded, the path stays null and the
                // load is treated as failed.
                if (modulesService != null && modulesService.ModuleCount > 0)
                {
                    projectionPackagePath = modulesService.GetResourcePath("elteno.projectionlist");
                    // A path to a file that does not exist becomes empty, so it is handled like a
                    // missing resource.
                    if (!string.IsNullOrEmpty(projectionPackagePath) && !File.Exists(projectionPackagePath))
                    {
                        projectionPackagePath = string.Empty;
                    }
                }

                if (!string.IsNullOrEmpty(projectionPackagePath))
                {
                    // The resource is a zip archive; its ProjectionList.xml entry is parsed, and
                    // the reader and stream are disposed once loading ends.
                    using (var reader = new ZipReader(projectionPackagePath))
                    using (var stream = reader.Stream4Entry("ProjectionList.xml"))
                    {
                        staticProjectionsXmlDocument = SafeXmlHelper.LoadXmlDocument(stream);
                    }
                }

                // Logged on every failed attempt, since the field stays null and the next lookup
                // tries again.
                if (staticProjectionsXmlDocument == null)
                {
                    Log.Error("Could not find the resource 'elteno.projectionlist'");
                }
            }
            catch (XmlException xe)
            {
                // Only XmlException is caught here; other exception types propagate to the calling
                // lookup.
                Log.Error("Could not read projection xml list/tree.", xe);
            }
        }

        /// <summary>
        /// If node is either a MapChart or MapChartLayer then we do the work.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="projectionItem"></param>
        public static void SetProjection(DocumentNode node, ProjectionItem projectionItem)
        {
            // get the current projection from mapchart or layer
            Projection mapOrLayerProjection = null;
            // mapNode is the chart that supplies the progress service and whose view extent is
            // reset; for a layer it is the ancestor chart. For any other node type it stays the
            // node itself and the current projection stays null.
            var mapNode = node;
            switch (node)
            {
                case MapChart mapNodeType:
                    mapOrLayerProjection = mapNodeType.Projection;
                    break;
                case MapChartLayer mapChart:
                    mapNode = node.Context.GetAncestor<MapChart>();
                    // For a layer the projection compared against is the layer's own, not the
                    // chart's.
                    mapOrLayerProjection = mapChart.Projection;
                    break;
            }

            // start setting the projection
            var progressService = mapNode.Context.GetService<ProgressService>();
            try
            {
                // Cancelling the progress operation raises CanceledException, which is caught and
                // ignored below, so this method returns normally.
                progressService.ExecuteWithProgress(Resources.MapChartSetProjectionProgressTitle,
                    Resources.MapChartSetProjectionProgressDescription, () =>
                    {
                        // Check to avoid setting current projection, thus avoid expensive re-render
                        if (projectionItem == null || projectionItem.IsEqualTo(mapOrLayerProjection)) return;

                        // Projection, view reset and edit-mode cancel all run in one transaction
                        // on the node.
                        node.Transactions.ExecuteTransaction(() =>
                        {
                            // Create a "custom" projection for the custom items
                            Projection projection = null;
                            if (ProjectionItem.IsCustomProjection(projectionItem.Identifier))
                            {
                                // Prefers the chart's stored custom projection equal to the item;
                                // otherwise builds one from the item's identifier and proj4 string
                                // with the localized file-generated name.
                                projection = GetCustomProjection(projectionItem, mapNode as MapChart) ??
                                             new Projection(projectionItem.Identifier, projectionItem.Proj4,
                                                 Resources.MapChartFileGeneratedCustomProjectionName);
                            }
                            else
                            {
                                // The none item maps to Projection.None; any other static item is
                                // built from its identifier alone.
                                projection = projectionItem.IsNoneItem()
                                    ? Projection.None
                                    : new Projection(projectionItem.Identifier);
                            }

                            switch (node)
                            {
                                case MapChart mapNodeType:
                                    mapNodeType.Projection = projection;
                                    break;
                                case MapChartLayer mapChart:
                                    mapChart.Projection = projection;
                                    break;
                            }

                            // The chart's view extent is reset after every change, including when
                            // only a layer's projection changed.
                            if (mapNode is MapChart mapChartNode)
                            {
                                mapChartNode.ResetViewExtent();
                            }

                            // only if the projection is not supported, cancel the edit mode
                            if (node is ImageLayer imageLayer && !imageLayer.IsProjectionSupportedForEditMode())
                            {
                                imageLayer.CancelEditMode();
                            }
                        });
                    });
            }
            catch (CanceledException)
            {
            }
        }
    }
}
