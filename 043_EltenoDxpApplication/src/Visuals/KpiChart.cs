/*
 * KpiChart is a container visualization that holds a collection of KPI visualizations and tracks
 * one of them as the active KPI. It persists tile layout settings and migrates width values
 * written by older persisted versions. Dimensions, tooltips and interaction are forwarded to the
 * active KPI, while referenced tables, colorings, issues and streaming subscriptions are gathered
 * from every KPI. Internal event handlers copy the chart's own Data node into the active KPI's
 * Data node and back. A non-serialized flag stops each copy from triggering the opposite one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.Visuals.Configuration.TileWidth;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// The Key Performance Indicator (KPI) chart lets you compare two measures or aggregations.
    /// The second measure can be defined as an expression, which lets you include attachments
    /// and use additional tokens in the target value calculation. This enables "what if" analysis
    /// in which you can compare the outcome of making changes to an expression with the status quo.
    /// </summary>
    [Serializable]
    [PersistenceVersion(62, 0)]
    [ToolContext]
    [PersistenceCompatibilityTypeAdded(25, 0)]
    [PersistenceCompatibilityFieldAdded(26, 0, "PreferredTileWidth", typeof(int))]
    [PersistenceCompatibilityFieldRemoved(62, 0, "PreferredTileWidth", typeof(int))]
    [PersistenceCompatibilityFieldAdded(62, 0, "PreferredTileWidth", typeof(double))]
    [PersistenceCompatibilityFieldAdded(62, 0, "MinVisibleTiles", typeof(int))]
    [PersistenceCompatibilityFieldAdded(62, 0, "AdditionalSpacingBetweenKpis", typeof(int))]
    [PersistenceCompatibilityFieldAdded(62, 0, "MinTilesPerRow", typeof(int))]
    [PersistenceCompatibilityFieldAdded(62, 0, "NewRowPerKpi", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(62, 0, "ShowTitlesForKpis", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(62, 0, "BaseFontMetadata", typeof(FontInfo))]
    [ApiVersion("7.8.0")]
    public sealed class KpiChart : Visualization, IColorRuleVisualization
    {
        /// <summary>
        /// Upper bound used by the MinTilesPerRow and MinVisibleTiles setters.
        /// </summary>
        internal const int MaxNumberOfTiles = 100;
        /// <summary>
        /// Fixed font size used to convert between an absolute int tile width and the stored
        /// relative width.
        /// </summary>
        const double DefaultFontSize = 12;
        /// <summary>
        /// Absolute default width. DefaultWidthRelative is derived from the same 250.
        /// </summary>
        internal const int DefaultWidth = 250;
        /// <summary>
        /// The stored default width in font-size units. Because DefaultFontSize is a double, this
        /// is floating division: 250 / 12 ≈ 20.83.
        /// </summary>
        const double DefaultWidthRelative = 250 / DefaultFontSize;
        /// <summary>
        /// Absolute width bounds of 10 to 9999, matching the range documented on the obsolete
        /// PreferredTileWidth property.
        /// </summary>
        internal const int MinTileWidth = 10;
        internal const int MaxTileWidth = 9999;
        /// <summary>
        /// Default, minimum and maximum for AdditionalSpacingBetweenKpis. The setter checks the
        /// range 0 to 100.
        /// </summary>
        internal const int DefaultSpacing = 24;
        internal const int MinSpacing = 0;
        internal const int MaxSpacing = 100;
        /// <summary>
        /// Read-only property node that owns the KPI contents. It is created once and only its
        /// items change.
        /// </summary>
        readonly KpiCollection kpiCollection;

        readonly UndoableProperty<KpiSortMode> sortMode;

        /// <summary>
        /// Cross reference to the visualization of one KPI in kpiCollection. The items-change
        /// handler fills it with the first KPI whenever it is null.
        /// </summary>
        readonly UndoableCrossReferenceProperty<KpiVisualization> activeKpi;
        /// <summary>
        /// Width stored relative to the font size rather than in absolute units.
        /// PreferredIntTileWidth converts it using DefaultFontSize.
        /// </summary>
        readonly UndoableProperty<double> preferredTileWidth;
        readonly UndoableProperty<bool> newRowPerKpi;
        readonly UndoableProperty<bool> showTitleForKpis;
        readonly UndoableProperty<int> additionalSpacingBetweenKpis;
        readonly UndoableProperty<int> minTilesPerRow;
        readonly UndoableProperty<int> minVisibleTiles;
        /// <summary>
        /// Re-entrancy guard for the two Sync methods. Copying data into one node fires that node's
        /// data trigger, which would run the opposite sync without this flag. It is not persisted,
        /// so it starts out false.
        /// </summary>
        [NonSerialized] bool isSynchronizingDataNodes;

        /// <summary>
        /// Creates every property with its default: relative width ≈ 20.83, MinVisibleTiles 0,
        /// MinTilesPerRow 1, NewRowPerKpi false, ShowTitlesForKpis true, spacing 24 and SortMode
        /// None.
        /// </summary>
        private KpiChart()
        {

            CreateReadOnlyProperty(PrivatePropertyNames.KpiCollection, new KpiCollection(), out kpiCollection);
            CreateProperty(PropertyNames.ActiveKpi, out activeKpi, default(KpiVisualization));
            CreateProperty(PropertyNames.SortMode, out sortMode, KpiSortMode.None);
            CreateProperty(PropertyNames.PreferredTileWidth, out preferredTileWidth, DefaultWidthRelative);
            CreateProperty(PropertyNames.MinVisibleTiles, out minVisibleTiles, 0);
            CreateProperty(PropertyNames.MinTilesPerRow, out minTilesPerRow, 1);
            CreateProperty(PropertyNames.NewRowPerKpi, out newRowPerKpi, false);
            CreateProperty(PropertyNames.ShowTitlesForKpis, out showTitleForKpis, true);
            CreateProperty(PropertyNames.AdditionalSpacingBetweenKpis, out additionalSpacingBetweenKpis, DefaultSpacing);
        }

        /// <summary>
        /// Deserialization constructor. The collection, sort mode and active KPI are read for every
        /// version. The width and layout fields are read or defaulted depending on the persisted
        /// version of KpiChart.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "context", Justification = "Unfortunately, this parameter needs to be elevated by the build tool.")]
        private KpiChart(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.KpiCollection, out kpiCollection);
            DeserializeProperty(info, context, PropertyNames.SortMode, out sortMode);
            DeserializeProperty(info, context, PropertyNames.ActiveKpi, out activeKpi);

            // Version of this type's persisted data. It decides which fields exist in info.
            var persistedPropertiesVersion = GetPersistedVersion(info, context, typeof(KpiChart));

            // Before 26.0 no width field was written, so the default relative width is used.
            if (persistedPropertiesVersion.IsLessThan(26, 0))
            {
                CreateProperty(PropertyNames.PreferredTileWidth, out preferredTileWidth, DefaultWidthRelative);
            }
            else if (persistedPropertiesVersion.IsLessThan(62, 0))
            {
                // Between 26.0 and 62.0 the width was stored as an absolute int. The property gets
                // the default here, and the int is kept as the compatibility item
                // "KpiPreferredWidth", which ResolveCompatibility later divides by the resolved
                // font size.
                CreateProperty(PropertyNames.PreferredTileWidth, out preferredTileWidth, DefaultWidthRelative);

#pragma warning disable CS0618 // Internal code may use this member.
                var legacyWidth = GetSerializationInfoValue<int>(info, context, PropertyNames.PreferredTileWidth);
#pragma warning restore CS0618

                AddCompatibilityItem(context, "KpiPreferredWidth", legacyWidth);
            }
            else
            {
                // Takes FontSize into account and will adjust accordingly.
                DeserializeProperty(info, context, PropertyNames.PreferredTileWidth, out preferredTileWidth);
            }

            // The base font is read here for every version, while the layout fields below are read
            // only from 62.0 on.
            DeserializeProperty(info, context, (FontPropertyName)PropertyNames.BaseFontMetadata);
            // These five fields were added in 62.0. Older documents get the same defaults as the
            // parameterless constructor.
            if (persistedPropertiesVersion.IsGreaterThanOrEqual(62, 0))
            {
                DeserializeProperty(info, context, PropertyNames.MinTilesPerRow, out minTilesPerRow);
                DeserializeProperty(info, context, PropertyNames.MinVisibleTiles, out minVisibleTiles);
                DeserializeProperty(info, context, PropertyNames.NewRowPerKpi, out newRowPerKpi);
                DeserializeProperty(info, context, PropertyNames.ShowTitlesForKpis, out showTitleForKpis);
                DeserializeProperty(info, context, PropertyNames.AdditionalSpacingBetweenKpis, out additionalSpacingBetweenKpis);
            }
            else
            {
                CreateProperty(PropertyNames.MinTilesPerRow, out minTilesPerRow, 1);
                CreateProperty(PropertyNames.MinVisibleTiles, out minVisibleTiles, 0);
                CreateProperty(PropertyNames.NewRowPerKpi, out newRowPerKpi, false);
                CreateProperty(PropertyNames.ShowTitlesForKpis, out showTitleForKpis, true);
                CreateProperty(PropertyNames.AdditionalSpacingBetweenKpis, out additionalSpacingBetweenKpis, DefaultSpacing);
            }
        }

        /// <summary>
        /// Finishes the 26.0–61.x width migration. The stored int is divided by the font size
        /// resolved for the chart's visual content. For example, 250 with font size 12 gives ≈
        /// 20.83, and 250 with font size 10 gives 25.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
            CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            var width = compatibilityItems.Get(this, "KpiPreferredWidth");
            // The item is an int only when the constructor took the 26.0–61.x branch. Otherwise
            // the persisted or default width is left as is.
            if (width is int)
            {
                var legacyWidth = (int)width;
                var fontFactors = Box.CreatePath(ContainmentModel.VisualContent, this);
                preferredTileWidth.Value = legacyWidth / (double)fontFactors.FontSize;
            }
        }

        /// <summary>
        /// Gets the collection of KPIs in this visualization
        /// </summary>
        public KpiCollection KpiCollection
        {
            [ApiVersion("7.8.0")]
            get { return kpiCollection; }
        }

        /// <summary>
        /// Gets or sets the sort mode of the KPIs in the visualization.
        /// The default value is None.
        /// Valid values are Ascending, Descending, and None.
        /// </summary>
        public KpiSortMode SortMode
        {
            [ApiVersion("7.8.0")]
            get { return sortMode.Value; }
            [ApiVersion("7.8.0")]
            set { sortMode.Value = value; }
        }

        /// <summary>
        /// Gets or sets the preferred tile width of the KPI. The default value is 250.
        /// Valid values are between 10 and 9999.
        /// </summary>
        [Obsolete("Use PreferredRelativeTileWidth instead.")]
        public int PreferredTileWidth
        {
            [ApiVersion("7.8.0")]
            get => PreferredIntTileWidth;
            [ApiVersion("7.8.0")]
            set => PreferredIntTileWidth = value;
        }

        /// <summary>
        /// Converts with the fixed DefaultFontSize, not the actual font. Setting 300 stores 25.
        /// Getting truncates through the int cast, so a stored 20.9 reads as 250 (20.9 × 12 =
        /// 250.8).
        /// </summary>
        internal int PreferredIntTileWidth
        {
            get => (int)(preferredTileWidth.Value * DefaultFontSize);
            set => preferredTileWidth.Value = (value / DefaultFontSize);
        }

        /// <summary>
        /// Gets or sets the base font information.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal FontInfo? BaseFontInfo
        {
            // Nullable access to the base font property, where null means the font is not set on
            // this node. BaseFontMetadata instead resolves the font through the VisualContent
            // containment.
            get { return GetNullableProperty((FontPropertyName)PropertyNames.BaseFontMetadata); }
            set { SetNullableProperty((FontPropertyName)PropertyNames.BaseFontMetadata, value); }
        }

        /// <summary>
        /// Gets or sets the base font metadata.
        /// </summary>
        public FontMetadata BaseFontMetadata
        {
            [ApiVersion("14.0.0")]
            get { return this.GetFontInfo(PropertyNames.BaseFontMetadata, ContainmentModel.VisualContent).ToMetadata(); }
            [ApiVersion("14.0.0")]
            set
            {
                // The null check runs before the conversion to FontInfo, so a null value never
                // reaches SetFont.
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                this.SetFont(PropertyNames.BaseFontMetadata, value.ToFontInfo());
            }
        }

        /// <summary>
        /// Gets or sets the preferred relative tile width of the KPI chart.
        /// Valid values are at least 20/24.
        /// </summary>
        public double PreferredRelativeTileWidth
        {
            [ApiVersion("14.0.0")]
            get { return preferredTileWidth.Value; }
            // Values below 20/24 ≈ 0.833 are raised to that floor instead of being rejected.
            [ApiVersion("14.0.0")]
            set { preferredTileWidth.Value = Math.Max(value, 20 / 24d); }
        }

        /// <summary>
        /// Gets or sets the minimum number of tiles per row.
        /// </summary>
        public int MinTilesPerRow
        {
            [ApiVersion("14.0.0")]
            get { return minTilesPerRow.Value; }
            [ApiVersion("14.0.0")]
            set
            {
                // Range checked against 1 to MaxNumberOfTiles (100) before storing.
                Robustness.ValidateArgumentRange(nameof(value), 1, MaxNumberOfTiles, value);
                minTilesPerRow.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum number of visible tiles.
        /// </summary>
        public int MinVisibleTiles
        {
            [ApiVersion("14.0.0")]
            get { return minVisibleTiles.Value; }
            [ApiVersion("14.0.0")]
            set
            {
                // Unlike MinTilesPerRow, 0 is accepted here and is the default.
                Robustness.ValidateArgumentRange(nameof(value), 0, MaxNumberOfTiles, value);
                minVisibleTiles.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to draw the KPIs in a new row.
        /// </summary>
        public bool NewRowPerKpi
        {
            [ApiVersion("14.0.0")]
            get { return newRowPerKpi.Value; }
            [ApiVersion("14.0.0")]
            set { newRowPerKpi.Value = value; }
        }

        /// <summary>
        /// Gets or sets the visibility of the titles for the KPIs.
        /// </summary>
        public bool ShowTitlesForKpis
        {
            [ApiVersion("14.0.0")]
            get { return showTitleForKpis.Value; }
            [ApiVersion("14.0.0")]
            set { showTitleForKpis.Value = value; }
        }

        /// <summary>
        /// Gets or sets the size of the additional spacing that will be placed between the KPIs.
        /// </summary>
        public int AdditionalSpacingBetweenKpis
        {
            [ApiVersion("14.0.0")]
            get { return additionalSpacingBetweenKpis.Value; }
            [ApiVersion("14.0.0")]
            set
            {
                // Checked against MinSpacing to MaxSpacing (0 to 100).
                Robustness.ValidateArgumentRange(nameof(value), MinSpacing, MaxSpacing, value);
                additionalSpacingBetweenKpis.Value = value;
            }
        }

        /// <summary>
        /// Gets the reference to the Kpi chart visualization used by the details visualization
        /// </summary>
        public KpiVisualization ActiveKpi
        {
            [ApiVersion("7.8.0")]
            get { return activeKpi.Value; }
            [ApiVersion("7.8.0")]
            set { activeKpi.Value = value; }
        }

        /// <summary>
        /// The chart reports no per-column, per-trellis, text-color or multi-scale color rule
        /// support. Coloring itself comes from the individual KPIs through GetColoring.
        /// </summary>
        bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
        {
            get { return false; }
        }

        bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
        {
            get { return false; }
        }

        bool IColorRuleVisualization.SupportsSetColorOnText
        {
            get { return false; }
        }

        bool IColorRuleVisualization.SupportsMultipleColorScales
        {
            get { return false; }
        }

        /// <summary>
        /// The legend is hidden by AutoConfigureCore, which assigns this value to Legend.Visible.
        /// </summary>
        internal override bool SupportsVisibleLegend => false;

        /// <summary>
        /// Union of the tables referenced by every KPI visualization. The Set keeps a table only
        /// once when several KPIs use it. An empty collection gives an empty set.
        /// </summary>
        internal override Set<DataTable> ReferencedDataTables
        {
            get
            {
                var dataTables = new Set<DataTable>();
                foreach (KpiContent content in KpiCollection)
                {
                    dataTables.AddRange(content.Visualization.ReferencedDataTables);
                }
                return dataTables;
            }
        }

        internal override IEnumerable<IConfigurableNode> GetConfigurableNodes()
        {
            // The chart's own node comes first, followed by one node per KPI in collection order.
            return KpiCollection.Select(kpi => new ConfigurableKpiVisualization(kpi.Visualization, this)).Prepend<IConfigurableNode>(new ConfigurableKpiChart(this));
        }

        /// <summary>
        /// Fires when KPIs are added or removed, so the configurable node list can be rebuilt.
        /// </summary>
        internal override Trigger GetNodeTrigger()
        {
            var triggers = new[]
            {
                Trigger.CreatePropertyTrigger(kpiCollection, KpiCollection.PropertyNames.Items)
            };
            return Trigger.CreateCompositeTrigger(triggers);
        }

        /// <summary>
        /// Each KPI visualization is cast to IColorRuleVisualization and its colorings are
        /// concatenated in collection order.
        /// </summary>
        IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
        {
            return (from crv in from kpiContent in KpiCollection
                    select (IColorRuleVisualization)kpiContent.Visualization
                    select crv.GetColoring()).SelectMany(x => x);
        }

        /// <summary>
        /// Combines the base subscription with a dynamic handle. That handle re-enumerates the KPI
        /// visualizations whenever the collection items change and subscribes each one to streaming
        /// data.
        /// </summary>
        internal override StreamingSubscriptionHandle SubscribeToStreamingData()
        {
            var list = new List<StreamingSubscriptionHandle>();
            list.Add(base.SubscribeToStreamingData());

            var kpiVisualizationHandle = new DynamicStreamingSubscriptionHandle<KpiChart, KpiVisualization>(
                this,
                kpiChart => from kpiContent in kpiChart.KpiCollection select kpiContent.Visualization,
                kpiVisualization => kpiVisualization.SubscribeToStreamingData(),
                Trigger.CreatePropertyTrigger(KpiCollection, KpiCollection.PropertyNames.Items));

            list.Add(kpiVisualizationHandle);

            return new AggregatedStreamingSubscriptionHandle(list);
        }

        /// <summary>
        /// Only a change of UseSeparateColorForMarkedItems on the chart fires this trigger.
        /// </summary>
        internal Trigger GetPropertiesTrigger()
        {
            var triggers = new[]
            {
                Trigger.CreatePropertyTrigger(this, PropertyNames.UseSeparateColorForMarkedItems)
            };
            return Trigger.CreateCompositeTrigger(triggers);
        }

        /// <summary>
        /// With no KPIs, a new one is added and given the chart's data table and marking before it
        /// is auto-configured. Otherwise only the active KPI is auto-configured and the others are
        /// left untouched.
        /// </summary>
        internal override void AutoConfigureCore()
        {
            Legend.Visible = SupportsVisibleLegend;

            if (KpiCollection.Count == 0)
            {
                DataMarkingSelection mark = Data.MarkingReference;
                DataTable table = Data.DataTableReference;

                KpiContent kpiContent = KpiCollection.AddNew();
                // AddNew may return null, in which case no KPI is configured.
                if (kpiContent != null)
                {
                    kpiContent.Visualization.Data.DataTableReference = table;
                    kpiContent.Visualization.Data.MarkingReference = mark;
                    kpiContent.Visualization.AutoConfigure();
                }
            }
            else
            {
                ActiveKpi.AutoConfigure();
            }
        }

        /// <summary>
        /// Gets the preferences that belong to this visualization.
        /// </summary>
        /// <param name="preferenceManager">The preference manager that knows the available preferences.</param>
        /// <returns>
        /// The preferences that belong to this visualization.
        /// </returns>
        internal override PreferenceBase GetPreferencesCore(PreferenceManager preferenceManager)
        {
            return preferenceManager.GetPreference<KpiChartPreferences>();
        }

        ///<summary>
        ///Accepts a <see cref="IVisualizationVisitor"/>.
        ///</summary>
        internal override void Accept(IVisualizationVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Drawing happens only for export. The description is laid out first, which shrinks
        /// layoutRectangle through ref. The remaining area is truncated to whole units and rendered
        /// by the offscreen web view.
        /// </summary>
        internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
            if (renderPurpose == RenderPurpose.Export)
            {
                var titleRect = LayoutDescription(ref layoutRectangle, graphics);
                if (!titleRect.IsEmpty)
                {
                    DrawDescription(graphics, titleRect);
                }

                var valueRectangle = Rectangle.Truncate(layoutRectangle);
                WebViewOffscreenRenderer.RenderVisualContent(this, graphics, valueRectangle);
            }
        }

        /// <summary>
        /// Tooltips come only from the active KPI. None are added when there is no active KPI.
        /// </summary>
        internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
        {
            if (ActiveKpi == null)
            {
                return;
            }
            ActiveKpi.GeneratePlotDetailsCore(toolTips);
        }

        internal override IEnumerable<string> EnumerateClassesCore()
        {
            // The chart's own class is yielded before the base classes.
            yield return "kpi-chart";
            foreach (var c in base.EnumerateClassesCore())
            {
                yield return c;
            }
        }

        /// <summary>
        /// Yields the base configurable properties, then adds the tile width configuration.
        /// </summary>
        internal override IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            foreach (var p in base.GetConfigurableProperties())
            {
                yield return p;
            }

            yield return new TileWidthConfiguration(this);
        }

        /// <summary>
        /// Collects issues per KPI under a title that tells apart KPIs with equal titles. The first
        /// "Sales" keeps its title, the second becomes "Sales (1)" and the third "Sales (2)".
        /// </summary>
        internal override void GeneratePlotIssues(VisualizationIssueCollection issues)
        {
            base.GeneratePlotIssues(issues);
            var kpiNameCountDictionary = new Dictionary<string, int>();

            foreach (var kpi in KpiCollection)
            {
                var childIssues = new VisualizationIssueCollection();
                var visualization = kpi.Visualization;

                var kpiTitle = kpi.Title;
                if (!kpiNameCountDictionary.ContainsKey(kpi.Title))
                {
                    kpiNameCountDictionary.Add(kpi.Title, 0);
                }
                else
                {
                    var currentValue = kpiNameCountDictionary[kpi.Title] + 1;
                    kpiTitle = Localization.FormatInvariant("{0} ({1})", kpi.Title, currentValue);
                    kpiNameCountDictionary[kpi.Title] = currentValue;
                }

                // A KPI with plot data errors reports one Error per message under the
                // invalid-configuration title. It then skips its other checks, so no child or view
                // issues are added for it.
                if (visualization.PlotDataModel.HasErrors)
                {
                    var kpiMissing = Localization.Format(Resources.KpiChartInvalidConfiguration, kpiTitle);

                    var errors = new List<string>();
                    visualization.PlotDataModel.GetErrors(errors);

                    foreach (var error in errors)
                    {
                        issues.Report(kpiMissing, error, SeverityRank.Error);
                    }
                    continue;
                }

                // When a limiting marking is empty, only a notification is reported and the child
                // issues are not generated.
                if (visualization.HasAlteredRendering())
                {
                    issues.Report(kpiTitle, visualization.Data.LimitingMarkingsEmptyMessage, SeverityRank.Notification);
                }
                else
                {
                    visualization.GeneratePlotIssues(childIssues);
                    foreach (var childIssue in childIssues)
                    {
                        // Child issue titles get the KPI title appended. For example, "No data"
                        // becomes "No data (Sales (1))".
                        var combinedTitle = Localization.Format("{0} ({1})", childIssue.Title, kpiTitle);
                        issues.Report(combinedTitle, childIssue.Message, childIssue.Rank);
                    }

                    var viewEvaluationErrors = new List<ViewHandleError>();
                    visualization.PlotDataModel.GetViewEvaluationErrors(viewEvaluationErrors);

                    var viewEvaluationMessages = new List<string>();
                    foreach (var viewHandleError in viewEvaluationErrors)
                    {
                        var message = viewHandleError.GetShortDisplayMessage();
                        var hint = viewHandleError.GetHint();
                        // A non-empty hint is appended on its own line after the short message.
                        if (!string.IsNullOrEmpty(hint))
                        {
                            message += Environment.NewLine + hint;
                        }
                        viewEvaluationMessages.Add(message);
                    }

                    // Distinct reports identical messages from several view errors only once.
                    foreach (var viewEvaluationMessage in viewEvaluationMessages.Distinct())
                    {
                        issues.Report(kpiTitle, viewEvaluationMessage, SeverityRank.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Interaction is routed to the active KPI, which may be null.
        /// </summary>
        internal override Visualization GetInteractiveVisualization()
        {
            return ActiveKpi;
        }

        /// <summary>
        /// Falls back to the base dimensions when no KPI is active.
        /// </summary>
        internal override DimensionDescriptionCollection GetDimensions()
        {
            if (ActiveKpi == null)
            {
                return base.GetDimensions();
            }
            return ActiveKpi.GetDimensions();
        }

        /// <summary>
        /// Ensures a KPI exists when none is active. The items-change handler in
        /// DeclareInternalEventHandlers assigns the first KPI as ActiveKpi when it is null. The
        /// description settings are copied to the chart, and the rest of the initialization is
        /// delegated to the active KPI.
        /// </summary>
        internal override bool InitFrom(Visualization sourceVisualization)
        {
            if (ActiveKpi == null)
            {
                KpiCollection.AddNew();
            }

            DescriptionExpression = sourceVisualization.DescriptionExpression;
            ShowDescription = sourceVisualization.ShowDescription;

            return ActiveKpi.InitFrom(sourceVisualization);
        }

        /// <summary>
        /// Removes every KPI except the active one. Iterating backward keeps RemoveAt from shifting
        /// indices that have not been visited yet.
        /// </summary>
        internal override void ConfigureDetailsVisualization()
        {
            for (var i = KpiCollection.Count - 1; i >= 0; i--)
            {
                if (KpiCollection[i].Visualization != ActiveKpi)
                {
                    kpiCollection.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Declares three handlers. The first picks the first KPI when none is active. The second
        /// copies the active KPI's data into the chart. The third copies the chart's data into the
        /// active KPI.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                (DocumentNode node, PropertyName propertyName) =>
                    {
                        if (ActiveKpi == null)
                        {
                            if (KpiCollection.Count > 0)
                            {
                                ActiveKpi = KpiCollection[0].Visualization;
                            }
                        }
                    }, Trigger.CreatePropertyTrigger(KpiCollection, KpiCollection.PropertyNames.Items));

            // A mutable trigger follows ActiveKpi. When the active KPI changes, it watches the new
            // KPI's Data node instead of the old one.
            var triggerDeclarer = Trigger.CreateMutablePropertyTrigger<KpiVisualization>(
                    this,
                    PropertyNames.ActiveKpi,
                    visualization => Trigger.CreatePropertyTrigger(visualization.Data, VisualizationData.PropertyNames.FullTrigger));
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                (DocumentNode node, PropertyName propertyName) => SyncDataFromKpiVisualization(), triggerDeclarer);

            // Changes to the chart's own Data node are pushed into the active KPI.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                SyncDataToKpiVisualization,
                Trigger.CreatePropertyTrigger(
                    Data,
                    VisualizationData.PropertyNames.FullTrigger));
        }

        /// <summary>
        /// From version 62.0 on, the relative width, base font and layout fields are written. For
        /// older versions only the absolute int width is written under the PreferredTileWidth name,
        /// for example a relative 25 is written as 300. The newer fields are omitted for those
        /// versions.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {

            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.KpiCollection, kpiCollection);
            SerializeProperty(info, context, activeKpi);
            SerializeProperty(info, context, sortMode);
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(62, 0))
            {
                SerializeProperty(info, context, preferredTileWidth);
                SerializeProperty(info, context, (FontPropertyName)PropertyNames.BaseFontMetadata);
                SerializeProperty(info, context, minTilesPerRow);
                SerializeProperty(info, context, minVisibleTiles);
                SerializeProperty(info, context, newRowPerKpi);
                SerializeProperty(info, context, showTitleForKpis);
                SerializeProperty(info, context, additionalSpacingBetweenKpis);
            }
            else
            {
#pragma warning disable CS0618 // Type or member is obsolete
                info.AddValue(PropertyNames.PreferredTileWidth.Internals.Name, PreferredIntTileWidth, typeof(int));
#pragma warning restore CS0618
            }
        }

        /// <summary>
        /// Re-rendering follows appearance changes only.
        /// </summary>
        protected override Trigger GetRenderTriggerCore()
        {
            return AppearanceTrigger;
        }

        /// <summary>
        /// Answers IColorRuleVisualization requests with this chart, and every other service
        /// request with the base implementation.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IColorRuleVisualization))
            {
                return this;
            }
            return base.GetService(serviceType);
        }

        /// <summary>
        /// Data properties for the KpiChart are implemented with data nodes to make the data tab work
        /// correctly. Therefore, we need to propagate settings and data changes both ways
        /// between the Data node in the KpiChart and the ActiveKpi visualization node.
        /// </summary>
        /// <param name="changednode"></param>
        /// <param name="propertyname"></param>
        private void SyncDataToKpiVisualization(DocumentNode changednode, PropertyName propertyname)
        {
            // Skips the copy when it was caused by the opposite sync.
            if (isSynchronizingDataNodes)
            {
                return;
            }

            if (ActiveKpi == null)
            {
                return;
            }

            try
            {
                isSynchronizingDataNodes = true;

                // The flag is set before the copy and reset in finally, so a failing copy does not
                // leave syncing disabled.
                InternalTransaction(() => ActiveKpi.Data.InitFrom(Data));
            }
            finally
            {
                isSynchronizingDataNodes = false;
            }
        }

        /// <summary>
        /// The mirror of SyncDataToKpiVisualization. It copies the active KPI's Data into the
        /// chart's Data under the same guard.
        /// </summary>
        private void SyncDataFromKpiVisualization()
        {
            if (isSynchronizingDataNodes)
            {
                return;
            }

            if (ActiveKpi == null)
            {
                return;
            }

            try
            {
                isSynchronizingDataNodes = true;

                // The copy runs inside InternalTransaction, and the guard is cleared in finally.
                InternalTransaction(() => Data.InitFrom(ActiveKpi.Data));
            }
            finally
            {
                isSynchronizingDataNodes = false;
            }
        }

        /// <summary>
        /// Same as PropertyNames in Visualization but with new names and new or changed descriptions.
        /// </summary>
        [ApiVersion("7.8.0")]
        public abstract new class PropertyNames : Visualization.PropertyNames
        {
            /// <summary>
            /// Sort mode of the KPIs
            /// </summary>
            [ApiVersion("7.8.0")]
            public static readonly PropertyName SortMode = CreatePropertyName("SortMode");

            /// <summary>
            /// Active Kpi
            /// </summary>
            [ApiVersion("7.8.0")]
            public static readonly PropertyName ActiveKpi = CreatePropertyName("ActiveKpi");

            /// <summary>
            /// Preferred tile width of the KPI
            /// </summary>
            [ApiVersion("7.8.0")]
            public static readonly PropertyName PreferredTileWidth = CreatePropertyName("PreferredTileWidth");

            /// <summary>
            /// Minimum number of tiles per row
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName MinTilesPerRow = CreatePropertyName("MinTilesPerRow");

            /// <summary>
            /// Minimum number of tiles
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName MinVisibleTiles = CreatePropertyName("MinVisibleTiles");

            /// <summary>
            /// Whether to draw the KPIs in a new row.
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName NewRowPerKpi = CreatePropertyName("NewRowPerKpi");

            /// <summary>
            /// Visibility of the titles for the KPIs.
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName ShowTitlesForKpis = CreatePropertyName("ShowTitlesForKpis");

            /// <summary>
            /// Additional spacing between the KPIs.
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName AdditionalSpacingBetweenKpis = CreatePropertyName("AdditionalSpacingBetweenKpis");

            /// <summary>
            /// FontMetada of the base style.
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName BaseFontMetadata = new FontPropertyName("BaseFontMetadata", FontCategory.KpiBase);

            /// <summary>
            /// Preferred relative tile width.
            /// </summary>
            [ApiVersion("14.0.0")]
            public static readonly PropertyName PreferredRelativeTileWidth = PreferredTileWidth;
        }

        /// <summary>
        /// Property names kept private to the chart. KpiCollection is registered under this name as
        /// a read-only property.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName KpiCollection = CreatePropertyName("KpiCollection");
        }
    }
}
