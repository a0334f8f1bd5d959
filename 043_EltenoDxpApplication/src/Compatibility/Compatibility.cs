/*
 * Registers how names stored in older documents map onto the types of this assembly, and defines
 * placeholder types that older documents can still be read into. RegisterBindings is the single
 * entry point: it checks its argument and then runs the document bindings before the visual
 * bindings, all against the same PersistenceManager. Most bindings name the stored type by its old
 * full name under an unversioned assembly name and pair it with a current type. The Pre-prefixed
 * classes exist only to be deserialized: they accept old data and expose it for conversion, but
 * cannot be written back.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using log4net;

namespace Elteno.Dxp.Application.Compatibility
{
    [Internal.DoNotUseOutsideAssembly]
    internal static class CompatibilityBindings
    {
        #region Assembly paths

        /// <summary>
        /// Both assembly names carry a PublicKeyToken but no Version or Culture part. Every binding
        /// below that uses one of them therefore shares a single name per assembly.
        /// </summary>
        private const string applicationAssemblyFullName_UnVersioned = "Elteno.Dxp.Application, PublicKeyToken=789861576bd64dc5";
        private const string PortfolioAssemblyFullNameUnVersioned = "Elteno.Dxp.Application.Portfolio, PublicKeyToken=789861576bd64dc5";
        #endregion Assembly paths

        /// <summary>
        /// Registers all persistence bindings, assembly, type and field bindings,
        /// necessary for this assembly's (Elteno.Dxp.Application)
        /// backward compatibility.
        /// </summary>
        public static void RegisterBindings(Framework.Persistence.PersistenceManager persistenceManager)
        {
            // The argument is checked before any binding is added, so a null manager fails at once
            // and not partway through registration.
            Internal.Utilities.Robustness.ValidateArgumentNotNull(nameof(persistenceManager), persistenceManager);

            // The document bindings run first, and they include the assembly binding for this
            // assembly; the visual bindings then add more entries under that same assembly name.
            RegisterDocumentBindings(persistenceManager);
            RegisterVisualBindings(persistenceManager);
        }

        /// <summary>
        /// Pairs old type names with their current replacements, including one type that was stored
        /// under the separate Portfolio assembly name.
        /// </summary>
        private static void RegisterDocumentBindings(Framework.Persistence.PersistenceManager persistenceManager)
        {
            // GetExecutingAssembly returns the assembly containing this code, so the unversioned
            // application name resolves to whichever build is running.
            var applicationAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            persistenceManager.AddAssemblyBinding(applicationAssemblyFullName_UnVersioned, applicationAssembly);

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.BookmarkPanel",
                18, 0, typeof(AnalyticItems.AnalysisBookmarkPanelNode));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.Maps.CustomTileLayer",
                26, 0, typeof(Visuals.Maps.TmsLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.ComparativeAxis",
                27, 0, typeof(Visuals.KpiComparativeAxis));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.SortColumn",
                27, 0, typeof(Visuals.KpiSortColumn));

            // This entry uses the Portfolio assembly name, not the application one, so a document
            // storing PortfolioPanel under that assembly still resolves to the current type.
            persistenceManager.AddTypeBinding(
                PortfolioAssemblyFullNameUnVersioned,
                "Elteno.Dxp.Application.Portfolio.PortfolioPanel",
                51, 0, typeof(Elteno.Dxp.Application.Portfolio.PortfolioPanel));
        }

        /// <summary>
        /// Covers a field rename on one visual and a large set of map types that all share the same
        /// pair of numeric arguments.
        /// </summary>
        private static void RegisterVisualBindings(Framework.Persistence.PersistenceManager persistenceManager)
        {
            // Unlike the type bindings, this keeps the Dendrogram type and only pairs the two
            // field names ShowPruneLine and ShowPruningLine for it.
            persistenceManager.AddFieldRename(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.Dendrogram",
                7, 0,
                typeof(Visuals.Dendrogram),
                "ShowPruneLine", "ShowPruningLine");

            // The old name resolves to a Pre-prefixed placeholder here, not to a current visual
            // type, so code reading such data has to convert it.
            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.NestingMode",
                8, 0, typeof(Pre33NestingMode));

            // Old axis expressions come back as Pre55AxisExpression, which parses the stored text
            // but refuses to be serialized again.
            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.AxisExpression",
                12, 0, typeof(Pre55AxisExpression));
            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.FeatureTableReference",
                14, 0, typeof(Visuals.Maps.GeocodingTableReference));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.FeatureTableReference+LibraryEntryReference",
                14, 0, typeof(Visuals.Maps.GeocodingTableReference.LibraryEntryReference));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.FeatureTableReferenceCollection",
                14, 0, typeof(Visuals.Maps.GeocodingTableReferenceCollection));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.LegendLayerTitleItem",
                14, 0, typeof(Visuals.Maps.LegendLayerTitleItem));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.LineFeatureVisualAttributes",
                14, 0, typeof(Visuals.Maps.LineFeatureVisualAttributes));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.PointFeatureVisualAttributes",
                14, 0, typeof(Visuals.Maps.PointFeatureVisualAttributes));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.PolygonFeatureVisualAttributes",
                14, 0, typeof(Visuals.Maps.PolygonFeatureVisualAttributes));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.StandardTileLayer",
                14, 0, typeof(Visuals.Maps.StandardTileLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebFeatureLayerDetails",
                14, 0, typeof(Visuals.Maps.FeatureLayerVisualizationDetails));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebFeatureLayerVisualization",
                14, 0, typeof(Visuals.Maps.FeatureLayerVisualization));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebImageLayer",
                14, 0, typeof(Visuals.Maps.ImageLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapChart",
                14, 0, typeof(Visuals.Maps.MapChart));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapChartDataLayer",
                14, 0, typeof(Visuals.Maps.MapChartDataLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapChartLayer",
                14, 0, typeof(Visuals.Maps.MapChartLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapChartLayerCollection",
                14, 0, typeof(Visuals.Maps.MapChartLayerCollection));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapChartLayerTransform",
                14, 0, typeof(Visuals.Maps.MapChartTransform));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapChartLayerVisualization",
                14, 0, typeof(Visuals.Maps.LayerVisualization));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapLayerTypeIdentifier",
                14, 0, typeof(Visuals.Maps.MapChartLayerTypeIdentifier));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapLayerTypeIdentifiers",
                14, 0, typeof(Visuals.Maps.MapChartLayerTypeIdentifiers));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMapTileServiceLayer",
                14, 0, typeof(Visuals.Maps.TileLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMarkerLayerDetails",
                14, 0, typeof(Visuals.Maps.MarkerLayerVisualizationDetails));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMarkerLayerVisualization",
                14, 0, typeof(Visuals.Maps.MarkerLayerVisualization));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.ZoomLevelRange",
                14, 0, typeof(Visuals.Maps.ZoomLevelRange));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.MapComponents.GeographicExtent",
                14, 0, typeof(Visuals.Maps.GeographicExtent));

            // WebFeatureLayer, WebMarkerLayer and WebMapChartDataLayer all resolve to
            // MapChartDataLayer, so the current type must accept data stored under any of the
            // three names.
            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebFeatureLayer",
                14, 0, typeof(Visuals.Maps.MapChartDataLayer));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.WebMarkerLayer",
                14, 0, typeof(Visuals.Maps.MapChartDataLayer));

            // The four coordinate reference system names resolve to the Pre65 placeholder classes
            // below. Pre65MapChartCrs.CreateProjection then turns each of them into a Projection
            // value.
            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.MapComponents.CoordinateReferenceSystems.Crs",
                14, 0, typeof(Pre65MapChartCrs));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.MapComponents.CoordinateReferenceSystems.NoneCrs",
                14, 0, typeof(Pre65MapChartNoneCrs));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.MapComponents.CoordinateReferenceSystems.WebMercatorCrs",
                14, 0, typeof(Pre65MapChartWebMercatorCrs));

            persistenceManager.AddTypeBinding(
                applicationAssemblyFullName_UnVersioned,
                "Elteno.Dxp.Application.Visuals.MapComponents.CoordinateReferenceSystems.Wgs84LolaCrs",
                14, 0, typeof(Pre65MapChartWgs84LolaCrs));
        }
    }

    /// <summary>
    /// Holds a parsed expression.
    /// </summary>
    [Serializable]
    [ImmutableObject(true)]
    sealed class Pre55AxisExpression : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Stays null when the stored Expression string is null or empty, because the constructor
        /// then skips parsing.
        /// </summary>
        private readonly Data.Expressions.ColumnExpressionParsed handle;

        /// <summary>
        /// The serialization constructor is private, so instances come only from deserialization.
        /// It reads the "Expression" entry and parses it only when it has text; an exception thrown
        /// by the parser propagates out of the constructor.
        /// </summary>
        Pre55AxisExpression(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            string expression = info.GetString("Expression");
            if (!string.IsNullOrEmpty(expression))
            {
                this.handle = Data.Expressions.ExpressionParser.ParseColumnExpressionWithException(expression);
            }
        }

        /// <summary>
        /// Gets the parsed expression.
        /// </summary>
        public Data.Expressions.ColumnExpressionParsed Handle
        {
            // Callers must be ready for null, which is returned whenever no expression text was
            // stored.
            get
            {
                return this.handle;
            }
        }

        /// <summary>
        /// Always throws, so an instance can be loaded but never saved. Anything holding one has to
        /// replace it with a current type before the document is persisted.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            throw Internal.Utilities.ExceptionHelper.InvalidOperation("AxisExpression is obsolete and should not be persisted");
        }
    }

    #region Visuals

    [Serializable]
    [Framework.DocumentModel.Immutable]
    [Framework.Persistence.PersistenceVersion(13, 0)]
    [Internal.DoNotUseOutsideAssembly]
    abstract class Pre65MapChartCrs : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Reads nothing from info: the CRS classes store no fields, and only the runtime type of
        /// the restored object carries information.
        /// </summary>
        [Internal.Protected]
        protected Pre65MapChartCrs(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
        }

        #region Serialization

        /// <summary>
        /// INTERNAL ONLY: This method is only intended to be used by the internal presisting framework.
        /// You should never call this method directly.
        /// </summary>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
        }

        #endregion Serialization

        /// <summary>
        /// Picks the projection from the runtime type alone. A Wgs84Lola object gives Wgs84 and a
        /// WebMercator object gives WebMercator. Every other case gives None, including
        /// Pre65MapChartNoneCrs and a null argument, because the is test is false for null.
        /// </summary>
        internal static Visuals.Maps.Projection CreateProjection(Pre65MapChartCrs oldCrs)
        {
            if (oldCrs is Pre65MapChartWgs84LolaCrs)
            {
                return Visuals.Maps.Projection.Wgs84;
            }
            else if (oldCrs is Pre65MapChartWebMercatorCrs)
            {
                return Visuals.Maps.Projection.WebMercator;
            }
            else
            {
                return Visuals.Maps.Projection.None;
            }
        }
    }

    /// <summary>
    /// Has no members of its own, and CreateProjection reaches it only through its final branch.
    /// </summary>
    [Serializable]
    [Framework.Persistence.PersistenceVersion(13, 0)]
    [Internal.DoNotUseOutsideAssembly]
    sealed class Pre65MapChartNoneCrs : Pre65MapChartCrs
    {
        /// <summary>
        /// The constructor is private, so the serializer is the only way to create an instance, and
        /// it passes through to the empty base constructor.
        /// </summary>
        private Pre65MapChartNoneCrs(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Is recognised in CreateProjection by its type alone, and maps to Projection.WebMercator.
    /// </summary>
    [Serializable]
    [Framework.Persistence.PersistenceVersion(13, 0)]
    [Internal.DoNotUseOutsideAssembly]
    sealed class Pre65MapChartWebMercatorCrs : Pre65MapChartCrs
    {
        /// <summary>
        /// The constructor is private and reads nothing, so the restored object is nothing more
        /// than a marker of its type.
        /// </summary>
        private Pre65MapChartWebMercatorCrs(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Is recognised in CreateProjection by its type alone, and maps to Projection.Wgs84.
    /// </summary>
    [Serializable]
    [Framework.Persistence.PersistenceVersion(13, 0)]
    [Internal.DoNotUseOutsideAssembly]
    sealed class Pre65MapChartWgs84LolaCrs : Pre65MapChartCrs
    {
        /// <summary>
        /// The constructor is private and reads nothing. The serializer creates the instance, and
        /// CreateProjection then reads it only through its type.
        /// </summary>
        private Pre65MapChartWgs84LolaCrs(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    #endregion Visuals
}
