namespace Elteno.Dxp.Application.Visuals.Maps
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Application.Compatibility;
    using Elteno.Dxp.Application.UserPreferences;
    using Elteno.Dxp.Application.Visuals.Components;
    using Elteno.Dxp.Application.Visuals.Configuration;
    using Elteno.Dxp.Application.Visuals.Configuration.Transparency;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;
    using Elteno.Dxp.Internal;
    using Internal.Utilities;
    using Internal.Utilities.Collections;
    using Json;

    /// <summary>
    /// This is the base class for a layer in the <see cref="MapChart"/>.
    /// </summary>
    [ApiVersionAttribute("6.5.0")]
    [Serializable]
    [PersistenceVersionAttribute(44, 0)]
    [PersistenceCompatibilityFieldAddedAttribute(44, 0, "SavedProjections", typeof(IList<ProjectionItem>))]
    public abstract class MapChartLayer : DocumentNode
    {
        private readonly UndoableProperty<Projection> projection;
        private readonly UndoableProperty<bool> enabled;
        private readonly UndoableProperty<string> title;
        private readonly UndoableProperty<ZoomLevelRange> visibleZoomLevelRange;
        private readonly UndoableProperty<bool> includeInAutoZoom;
        private readonly UndoableProperty<bool> includeInResetViewExtent;
        private readonly UndoableProperty<double> transparency;
        private readonly UndoableList<ProjectionItem> savedProjections;

        /// <summary>
        /// Gets the total extent of this layer.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public abstract GeographicExtent Extent { get; }

        /// <summary>
        /// Gets the total extent of this layer based on the current <see cref="Projection" />.
        /// If the <see cref="Projection" /> does not have limited bounds it will return a full <see cref="GeographicExtent" />.
        /// </summary>
        internal abstract GeographicExtent LimitingExtent { get; }

        internal abstract bool IsValid { get; }

        /// <summary>
        /// Configures the layer to show the default properties for a certain type of data.
        /// It also shows/hides legend/reference lines when applicable.
        /// </summary>
        /// <remarks>
        /// For example, if the <see cref="MapChart"/> have a text channel set for a <see cref="MapPointLayer"/> the text is shown
        /// by default, if the text channel is removed the text will be hidden by default etc.
        /// </remarks>
        [ApiVersionAttribute("6.5.0")]
        public abstract void AutoConfigure();

        internal abstract Trigger GetExtentTrigger();

        #region presentation

        internal abstract void RenderLayerPanel(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);

        internal abstract JsonBundle RenderWebViewDefinition(Func<string, string> plotImageUrlGenerator, Plot2dViewContext viewContext);

        #endregion

        /// <summary>
        /// Contains the property names for the <see cref="MapChartLayer"/>.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Prevents a default instance of the <see cref="PropertyNames" /> class from being created.
            /// </summary>
            [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Removing static constructor will affect public api.")]
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Gets the projection.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName Projection = CreatePropertyName("Projection");

            /// <summary>
            /// Gets the extent.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName Extent = CreatePropertyName("Extent");

            /// <summary>
            /// Gets the enabled.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName Enabled = CreatePropertyName("Enabled");

            /// <summary>
            /// Gets the title.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName Title = CreatePropertyName("Title");

            /// <summary>
            /// Gets the visible scale step range.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName VisibleZoomLevelRange = CreatePropertyName("VisibleZoomLevelRange");

            /// <summary>
            /// Gets the include in auto zoom.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName IncludeInAutoZoom = CreatePropertyName("IncludeInAutoZoom");

            /// <summary>
            /// Gets the include in reset view extent.
            /// </summary>
            [ApiVersionAttribute("6.5.0")]
            public static readonly PropertyName IncludeInResetViewExtent = CreatePropertyName("IncludeInResetViewExtent");

            /// <summary>
            /// Gets the transparency property name.
            /// </summary>
            internal static readonly PropertyName Transparency = CreatePropertyName("Transparency");

            /// <summary>
            /// Gets the projection we have had earlier.
            /// </summary>
            internal static readonly PropertyName SavedProjections = CreatePropertyName("SavedProjections");
        }

        [Protected]
        internal MapChartLayer(Projection projection, bool includeInAutoZoom)
        {
            // Defaults for a new layer: no title, enabled, visible at every zoom level, opaque,
            // and included in the reset view extent.
            CreateProperty(PropertyNames.Title, out title, initialValue: null);
            CreateProperty(PropertyNames.Enabled, out enabled, initialValue: true);
            CreateProperty(PropertyNames.VisibleZoomLevelRange, out visibleZoomLevelRange, ZoomLevelRange.Unlimited);
            CreateProperty(PropertyNames.Projection, out this.projection, projection);
            CreateProperty(PropertyNames.IncludeInAutoZoom, out this.includeInAutoZoom, includeInAutoZoom);
            CreateProperty(PropertyNames.IncludeInResetViewExtent, out includeInResetViewExtent, true);
            CreateProperty(PropertyNames.Transparency, out transparency, 0);
            CreateProperty(PropertyNames.SavedProjections, out savedProjections);
            // This needs Context to reach the preference service, and the projection must already
            // be set, because the list is seeded from it.
            InitializeSavedProjections();
            CreateEventRelay(PropertyNames.Extent, node => GetExtentTrigger());
        }

        // Used for deserialization
        [Protected]
        internal MapChartLayer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Title, out title);
            DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);
            DeserializeProperty(info, context, PropertyNames.VisibleZoomLevelRange, out visibleZoomLevelRange);
            // Each field block below picks its source by the version the file was written with, so
            // older files get defaults instead of reading fields they never stored.
            PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(MapChartLayer));
            // Files older than 14.0 stored a "Crs" value instead of a projection, and they had no
            // auto zoom or reset extent settings.
            if (persistedVersion.IsLessThan(14, 0))
            {
                Projection tempProjection = Pre65MapChartCrs.CreateProjection(
                    (Pre65MapChartCrs)info.GetValue("Crs", typeof(Pre65MapChartCrs)));
                CreateProperty(PropertyNames.Projection, out projection, tempProjection);
                CreateProperty(PropertyNames.IncludeInResetViewExtent, out includeInResetViewExtent, true);
                // In older versions the auto zoom was not optional, so we turn it off for extra maps by default
                // in order to avoid unexpected behavior for already existing visualizations.
                // For new layers the value will instead default to on/true.
                CreateProperty(PropertyNames.IncludeInAutoZoom, out includeInAutoZoom, false);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.Projection, out projection);
                DeserializeProperty(info, context, PropertyNames.IncludeInAutoZoom, out includeInAutoZoom);
                DeserializeProperty(info, context, PropertyNames.IncludeInResetViewExtent, out includeInResetViewExtent);
            }

            // Transparency was first persisted in 18.0. Older files start fully opaque at 0.
            if (persistedVersion.IsLessThan(18, 0))
            {
                CreateProperty(PropertyNames.Transparency, out transparency, 0);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.Transparency, out transparency);
            }

            // Saved projections were first persisted in 44.0. For older files the list is rebuilt
            // from the current preferences and projection, so this must run after the projection
            // has been restored.
            if (persistedVersion.IsLessThan(44, 0))
            {
                CreateProperty(PropertyNames.SavedProjections, out savedProjections);
                InitializeSavedProjections();
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.SavedProjections, out savedProjections);
            }
            
            // The extent relay is created after every property exists, because GetExtentTrigger
            // may read them.
            CreateEventRelay(PropertyNames.Extent, node => GetExtentTrigger());
        }

        private MapChartLayer()
        {
        }

        /// <summary>
        /// Gets/sets if the layer should be rendered in the map or not.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public bool Enabled
        {
            get { return this.enabled.Value; }
            set { enabled.Value = value; }
        }

        /// <summary>
        /// Gets/sets the layer's title.
        /// Used in legends to identify the layer.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public string Title
        {
            get { return title.Value; }
            set
            {
                // Null is rejected here even though a new layer starts with a null title.
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                title.Value = value;
            }
        }

        /// <summary>
        /// Gets/sets scale step index range that the layer is visible in.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public ZoomLevelRange VisibleZoomLevelRange
        {
            get { return visibleZoomLevelRange.Value; }
            set
            {
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                visibleZoomLevelRange.Value = value;
            }
        }

        /// <summary>
        /// Gets/sets the <see cref="Projection"/> for the layer.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public Projection Projection
        {
            get { return projection.Value; }
            set
            {
                Robustness.ValidateArgumentNotNull(nameof(value), value);
                projection.Value = value;
            }
        }

        /// <summary>
        /// Gets/sets whether or not the layer should be included when a view is auto zoomed.
        /// For example when the resulting chart is loaded ino Elteno or if 'Resize map to fit elements' is used.
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public bool IncludeInAutoZoom
        {
            get { return this.includeInAutoZoom.Value; }
            set { this.includeInAutoZoom.Value = value; }
        }

        /// <summary>
        /// Gets/sets whether or not the layer should be included when the view is reset to its maximum extent
        /// </summary>
        [ApiVersionAttribute("6.5.0")]
        public virtual bool IncludeInResetViewExtent
        {
            get { return this.includeInResetViewExtent.Value; }
            set { this.includeInResetViewExtent.Value = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the specific layer implementation supports
        /// transparency.
        /// </summary>
        [ApiVersionAttribute("7.0.0")]
        public virtual bool SupportsTransparency
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the transparency of the layer.
        /// The value is between 0 and 1, where 0 = opaque and 1 = fully transparent.
        /// Note that some layers may not support transparency at all, see <see cref="SupportsTransparency"/>.
        /// </summary>
        [ApiVersionAttribute("7.0.0")]
        public double Transparency
        {
            get { return this.transparency.Value; }
            // Values outside 0 to 1 are clamped rather than rejected. For example, 1.4 is stored
            // as 1 and -0.2 as 0.
            set { this.transparency.Value = Math.Max(0, Math.Min(1, value)); }
        }

        internal IList<ProjectionItem> SavedProjections { get { return savedProjections; } }

        internal virtual bool CanChangeProjection { get; }

        /// <summary>
        /// This overridable is specified in each sumary layer and will tell the invariance keeper in MapChartLayerCollection when
        /// the IncludeInAutoZoom setting needs to update default values.
        /// </summary>
        protected virtual Trigger CheckAutoZoomTrigger
        {
            // By default the check re-runs when Enabled or IncludeInAutoZoom changes. Layer
            // subclasses can supply a different trigger.
            get { return Trigger.CreatePropertyTrigger(this, PropertyNames.Enabled, PropertyNames.IncludeInAutoZoom); }
        }

        /// <summary>
        /// Inserts the copy directly after this layer in its own collection, inside a single
        /// transaction so the change can be undone as one step.
        /// </summary>
        internal MapChartLayer AddDuplicate()
        {
            MapChartLayer copy = null;
            InternalTransaction(() =>
            {
                var layerCollection = Context.GetAncestor<MapChartLayerCollection>();
                var index = layerCollection.IndexOf(this);
                copy = DuplicateSubtree<MapChartLayer>();
                layerCollection.Insert(index + 1, copy, false);
            });
            return copy;
        }

        // Adds a copy of the layer to the active visual if it contains a layer collection
        internal MapChartLayer AddDuplicateToActiveVisual()
        {
            MapChartLayer copy = null;
            InternalTransaction(() =>
            {
                // Returns null and changes nothing when the active visual is not a map chart.
                var visual = Context.GetAncestor<Document>().ActiveVisualReference?.InternalContent as MapChart;
                var layerCollection = visual?.Layers;
                if (layerCollection == null) return;
                var index = layerCollection.IndexOf(this);
                copy = DuplicateSubtree<MapChartLayer>();
                // When this layer belongs to another visual, its index here is -1, so the copy
                // goes to the end of the list. Otherwise the copy goes right after the original.
                if (index == -1) index = layerCollection.Count - 1;
                layerCollection.Insert(index + 1, copy, false);
                // After insertion, the layer order heuristics may move the copy again.
                layerCollection.ApplyLayerOrderHeuristics(copy);
            });
            return copy;
        }

        internal virtual void GeneratePlotIssues(VisualizationIssueCollection layerIssues, MapChart mapChart)
        {
        }

        internal bool IsVisibleAt(int scaleStepIndex)
        {
            // A negative step index or a layer without a projection is drawn at every zoom level,
            // before the range is consulted.
            if (scaleStepIndex < 0 || Projection.Equals(Projection.None)) return true;
            if (VisibleZoomLevelRange == ZoomLevelRange.Unlimited) return true;
            // Start and End are inclusive bounds, and each may be open. For example, with Start 3
            // and End 7 the layer draws at steps 3 through 7 and is hidden at 2 and 8.
            if (VisibleZoomLevelRange.Start.HasValue)
            {
                if (VisibleZoomLevelRange.Start.Value > scaleStepIndex) return false;
            }
            if (VisibleZoomLevelRange.End.HasValue)
            {
                if (scaleStepIndex > VisibleZoomLevelRange.End.Value) return false;
            }
            return true;
        }

        /// <summary>
        /// Gets object data.
        /// </summary>
        /// <param name="info">SerializationInfo.</param>
        /// <param name="context">StreamingContext.</param>
        [SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters", MessageId = "context", Justification = "Part of serialization pattern.")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, title);
            SerializeProperty(info, context, enabled);
            SerializeProperty(info, context, visibleZoomLevelRange);
            SerializeProperty(info, context, projection);
            SerializeProperty(info, context, includeInAutoZoom);
            SerializeProperty(info, context, includeInResetViewExtent);
            SerializeProperty(info, context, transparency);
            // The list is written only when saving at 44.0 or later, so files saved in an older
            // format stay readable by the older readers that expect it to be absent.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(44, 0))
            {
                SerializeProperty(info, context, savedProjections);
            }
        }

        /// <summary>The method is an internal API. Do not use outside of the DXP library.</summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Whenever the projection changes, UpdateSavedProjections runs, so a newly chosen
            // projection is remembered in the list.
            eventManager.AddInvariantKeeper(UpdateSavedProjections, PropertyNames.SavedProjections, Trigger.CreatePropertyTrigger(this, PropertyNames.Projection));
        }

        /// <summary>
        /// Rebuilds the list from scratch. The "none" entry always comes first, then the coordinate
        /// systems selected in the preferences, then the current projection if it is not already
        /// among them. Anything that was in the list before is discarded.
        /// </summary>
        internal void InitializeSavedProjections()
        {
            List<string> coordinateSystems = Context.GetService<PreferenceManager>().GetPreference<MapChartPreferences>().SelectedCoordinateSystems.ToList();
            List<ProjectionItem> savedProjections = new List<ProjectionItem>() { ProjectionItem.CreateNoneItem() };
            // A custom projection is kept out of the service lookup and added separately below,
            // using its own identifier and definition.
            if (!string.IsNullOrEmpty(Projection.Identifier) && !coordinateSystems.Contains(Projection.Identifier) && !ProjectionItem.IsCustomProjection(Projection.Identifier))
            {
                coordinateSystems.Add(Projection.Identifier);
            }
            ProjectionItem currentItem = ProjectionService.GetDisplayName(Projection);
            foreach (ProjectionItem item in ProjectionService.GetIdentifiersWithDisplayNames(coordinateSystems.ToArray()))
            {
                // Only the item that matches the current projection is given its Proj4 definition.
                if (currentItem != null && item.IsEqualTo(currentItem))
                {
                    item.Proj4 = Projection.Proj4Definition;
                }
                savedProjections.Add(item);
            }
            if (ProjectionItem.IsCustomProjection(Projection.Identifier))
            {
                savedProjections.Add(new ProjectionItem(Projection.Identifier, Localization.Format("{0} - {1}", Projection.Identifier, Projection.DisplayName), Projection.Proj4Definition));
            }
            // The list is cleared and refilled as one replacement, instead of being edited item by
            // item.
            SavedProjections.Clear();
            SavedProjections.AddRange(savedProjections);
        }

        private void UpdateSavedProjections()
        {
            List<ProjectionItem> savedProjections = new List<ProjectionItem>(SavedProjections);
            ProjectionItem identifierAndDisplayName = ProjectionService.GetDisplayName(Projection);
            // If the service cannot name the projection, it is not remembered.
            if (identifierAndDisplayName == null)
            {
                return;
            }
            // Duplicates are skipped, so switching back to a projection already in the list leaves
            // the list as it is.
            if (SavedProjections.Any(item => item.IsEqualTo(identifierAndDisplayName)))
            {
                return;
            }

            identifierAndDisplayName.Proj4 = Projection.Proj4Definition;
            savedProjections.Add(identifierAndDisplayName);
            SavedProjections.Clear();
            SavedProjections.AddRange(savedProjections);
        }

        internal virtual IEnumerable<IConfigurableProperty> GetConfigurableProperties()
        {
            yield return MapChartLayerTransparencyConfiguration.Create(this);
        }

        internal virtual Trigger GetPropertiesTrigger()
        {
            return Trigger.NeverTrigger;
        }

        [DoNotUseOutsideAssembly]
        internal abstract void ApplyUserPreferences(MapChartPreferences mapChartPreferences);
        
        internal abstract IconIdentifier GetIconIdentifier();
    }
}
