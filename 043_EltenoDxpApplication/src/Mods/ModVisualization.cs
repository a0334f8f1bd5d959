/*
 * Implements a visualization whose axes, properties and color axis are generated from a referenced
 * mod definition rather than fixed in code. When the referenced definition changes, the handler
 * registered in DeclareInternalEventHandlers runs BuildProperties, which reconciles the properties
 * and axes dictionaries, replaces the color axis when its configuration differs, adds axis detail
 * items, rebuilds legend items and, while Metadata is empty, auto-configures axes from the data
 * table. An invariant keeper on the same trigger stores the definition's metadata as JSON in
 * Metadata. Serialization persists the same six fields in both directions, with Details written
 * and read only from format 52,0; older files get an empty Details that a compatibility callback
 * fills once loading finishes. Tooltips are built per marked row from the plot view, and saving to
 * an older format whose API level is too low turns the visual into an HTML text area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using static Elteno.Dxp.Framework.Persistence.PersistenceManager;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Mods
{
    /// <summary>
    /// These attributes tie the type to persistence format 52,0, record that the type first
    /// appeared at 47,0 and that the Details field came in at 52,0; the deserializing constructor
    /// and GetObjectData both branch on that same 52,0 boundary.
    /// </summary>
    [Serializable]
    [PersistenceVersion(52, 0)]
    [ToolContext]
    [PersistenceCompatibilityTypeAdded(47, 0)]
    [PersistenceCompatibilityFieldAdded(52, 0, "Details", typeof(Details))]
    sealed class ModVisualization : Visualization, IRewriteForOlderFileVersion, IConditionalColorAxis, IColorAxis, IColorRuleVisualization
    {
        /// <summary>
        /// Keyed by axis name; BuildProperties keeps the keys equal to the definition's axis names,
        /// and EnumerateAllAxes reads entries in definition order rather than dictionary order.
        /// </summary>
        private readonly UndoableDictionary<string, ModAxis> axes;
        /// <summary>
        /// Null when the definition declares no color axis; BuildProperties replaces it only when
        /// the new definition's color configuration differs or one side is null.
        /// </summary>
        private readonly UndoableProperty<ColorAxis> colorAxis;
        /// <summary>
        /// JSON of the definition's metadata, written by the invariant keeper; while it is null or
        /// empty the mod counts as not configured, which makes BuildProperties apply default legend
        /// settings and call AutoConfigure.
        /// </summary>
        private readonly UndoableProperty<string> metadata;
        /// <summary>
        /// Replacing this reference, or changing the ModDefinition on the referenced object, fires
        /// GetModDefinitionTrigger and so drives BuildProperties and the metadata keeper.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<ManagedModDefinition> modReference;
        /// <summary>
        /// Keyed by property name; an existing instance survives a definition change as long as the
        /// new definition produces a property of the same runtime type under that name.
        /// </summary>
        private readonly UndoableDictionary<string, ModProperty> properties;
        /// <summary>
        /// Read-only document property: set once in either constructor and never replaced, so
        /// triggers that capture details or Details.Items stay valid.
        /// </summary>
        private readonly Details details;

        /// <summary>
        /// Registers each undoable property under its name; ModReference, ColorAxis and Metadata
        /// start as null, and Details starts as an empty object, so BuildProperties later takes the
        /// no-configuration path and auto-configures.
        /// </summary>
        private ModVisualization()
        {
            CreateProperty(PropertyNames.ModReference, out modReference, null);
            CreateProperty(PropertyNames.Properties, out properties);
            CreateProperty(PropertyNames.Axes, out axes);
            CreateProperty(PropertyNames.ColorAxis, out colorAxis, null);
            CreateProperty(PrivatePropertyNames.Metadata, out metadata, null);
            CreateReadOnlyProperty(PrivatePropertyNames.Details, new Details(), out details);
        }

        /// <summary>
        /// Reads each property by the same name it was created with; the base constructor runs
        /// first so inherited state is available before these fields are set.
        /// </summary>
        private ModVisualization(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.ModReference, out modReference);
            DeserializeProperty(info, context, PropertyNames.Properties, out properties);
            DeserializeProperty(info, context, PropertyNames.Axes, out axes);
            DeserializeProperty(info, context, PropertyNames.ColorAxis, out colorAxis);
            DeserializeProperty(info, context, PrivatePropertyNames.Metadata, out metadata);

            //Note: Prior to the introduction of the Details property in Elteno 7.12, Details would be of type null and the ModVisualization object would NOT be serialized with the Details property.
            // As a result, when reading an old analysis file, Details would be null and trying to read it would throw an exception.
            // Instead, we create a new Details object and defer the addition of the return value to the compatibilityItems dictionary to the end of the deserialization process (see ResolveCompatibility below).
            var persistedVersion = GetPersistedVersion(info, context, typeof(ModVisualization));
            // Example: a file persisted at 51,x takes this branch and gets an empty Details plus
            // the PopulateDetails flag, while 52,0 or later reads the stored Details.
            if (persistedVersion.IsLessThan(52, 0))
            {
                CreateReadOnlyProperty(PrivatePropertyNames.Details, new Details(), out details);
                AddCompatibilityItem(context, "PopulateDetails", true);
            }
            else
            {
                // Any file at 52,0 or newer carries this entry because GetObjectData writes
                // Details whenever the persisting version is at least 52,0.
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Details, out details);
            }
        }

        /// <summary>
        /// Acts on the flag set by the deserializing constructor: when it is present for this
        /// instance, the static PopulateDetails overload is registered as a configure callback and
        /// adds an AxisDetailItem for each axis once the document is configured.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
            CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            
            if (compatibilityItems.Get(this, "PopulateDetails") != null)
            {
                compatibilityCallbacks.AddCompatibilityConfigureCallback(this, PopulateDetails, false);
            }
        }

        /// <summary>
        /// Names come from EnumerateAllAxes, so the array follows definition order, ends with the
        /// color axis when one is set, and is empty when no definition is referenced.
        /// </summary>
        public string[] AxesNames
        {
            get
            {
                return EnumerateAllAxes().Select(axis => axis.Name).ToArray();
            }
        }

        /// <summary>
        /// Returns a fresh array on each call, in dictionary order; changing it does not change the
        /// stored properties.
        /// </summary>
        public ModProperty[] Properties
        {
            get
            {
                return properties.Values.ToArray();
            }
        }

        public string Metadata
        {
            get
            {
                return metadata.Value;
            }
        }

        public ManagedModDefinition ModReference
        {
            get { return modReference.Value; }
            set { modReference.Value = value; }
        }

        /// <summary>
        /// Asks the definition whether it declares a color axis, not whether the colorAxis field is
        /// currently set; it is false when either the reference or its definition is null.
        /// </summary>
        public bool HasColorAxis
        {
            get
            {
                return ModReference?.ModDefinition?.ColorAxis != null;
            }
        }

        /// <summary>
        /// False when no mod is referenced; otherwise the definition's own flag.
        /// </summary>
        public bool HasTooltips
        {
            get
            {
                return ModReference?.ModDefinition.HasTooltips ?? false;
            }
        }

        public ColorAxis ColorAxis
        {
            get { return colorAxis.Value; }
            private set { colorAxis.Value = value; }
        }

        /// <summary>
        /// Looks only at entries that are ModAxis with a placement other than None. Example: three
        /// such axes with one showing its selector gives Some, none showing gives None, all three
        /// gives All, and no placed axes gives null.
        /// </summary>
        public AxisSelectorsVisible? GetAxisSelectorsVisible()
        {
            var visibleAxes = GetAxes().OfType<ModAxis>().Where(axis => axis.Placement != ModDefinition.AxisPlacement.None).ToList();
            if (visibleAxes.Count == 0)
            {
                return null;
            }
            var axesWithSelectorsEnabled = visibleAxes.Where(axis => axis.ShowAxisSelector).ToList();
            if (axesWithSelectorsEnabled.Count == 0)
            {
                return AxisSelectorsVisible.None;
            }
            if (axesWithSelectorsEnabled.Count == visibleAxes.Count)
            {
                return AxisSelectorsVisible.All;
            }
            return AxisSelectorsVisible.Some;
        }

        /// <summary>
        /// Together with the three flags below, this declares one color scale with no per-column,
        /// per-trellis or text coloring for color rules.
        /// </summary>
        bool IColorRuleVisualization.SupportsMultipleColorScales
        {
            get
            {
                return false;
            }
        }

        bool IColorRuleVisualization.SupportsRuleEvaluationPerColumn
        {
            get
            {
                return false;
            }
        }

        bool IColorRuleVisualization.SupportsRuleEvaluationPerTrellis
        {
            get
            {
                return false;
            }
        }

        bool IColorRuleVisualization.SupportsSetColorOnText
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always yields exactly one element; with no ColorAxis that element is null rather than
        /// the sequence being empty.
        /// </summary>
        IEnumerable<Coloring> IColorRuleVisualization.GetColoring()
        {
            yield return ColorAxis?.Coloring;
        }

        /// <summary>
        /// Fires both when ModReference is replaced and when the ModDefinition property of the
        /// referenced object changes, so callers react to either kind of definition change.
        /// </summary>
        public Trigger GetModDefinitionTrigger()
        {
            return Trigger.CreateMutablePropertyTrigger<ManagedModDefinition>(this, PropertyNames.ModReference, ManagedModDefinition.PropertyNames.ModDefinition);
        }

        public bool TryGetModAxis(string axisName, out ModAxis modAxis)
        {
            return axes.TryGetValue(axisName, out modAxis);
        }

        /// <summary>
        /// Succeeds only when the name exists and the stored property is a ModProperty&lt;T&gt;; a
        /// property stored as ModProperty&lt;string&gt; asked for as ModProperty&lt;int&gt; returns
        /// false with property null.
        /// </summary>
        public bool TryGetProperty<T>(string name, out ModProperty<T> property)
        {
            property = null;

            ModProperty unknownProperty;
            if (properties.TryGetValue(name, out unknownProperty))
            {
                property = unknownProperty as ModProperty<T>;
            }
            return property != null;
        }

        public bool TryGetProperty(string name, out ModProperty property)
        {
            return properties.TryGetValue(name, out property);
        }

        /// <summary>
        /// Empty body: visitors receive no callbacks from this visualization.
        /// </summary>
        internal override void Accept(IVisualizationVisitor visitor)
        {
        }

        /// <summary>
        /// Uses the mod's name, falling back to the localized display name of the mod visual type
        /// when no mod is referenced or its name is null.
        /// </summary>
        protected override string GenerateAutoTitleCore()
        {
            string modName = ModReference?.ModDefinition.Name;
            return modName ?? VisualTypeIdentifiers.GetLocalizedDisplayName(VisualTypeIdentifiers.Mod);
        }

        /// <summary>
        /// Color scheme preferences are applied only when the definition declares a color axis; the
        /// base preferences are always applied first.
        /// </summary>
        protected override void ApplyUserPreferencesCore(PreferenceManager preferenceManager)
        {
            base.ApplyUserPreferencesCore(preferenceManager);
            VisualizationPreferences visualizationPreference = preferenceManager.GetPreference<VisualizationPreferences>();

            if (HasColorAxis)
            {
                ApplyPreferences.ApplyColorSchemePreferences(ColorAxis, visualizationPreference);
            }
        }

        /// <summary>
        /// Runs base auto-configuration first, then assigns expressions to the mod's axes from the
        /// current data table.
        /// </summary>
        internal override void AutoConfigureCore()
        {
            base.AutoConfigureCore();
            AutoConfigureAxes();
        }

        /// <summary>
        /// Axes will be configured in order of priority with the following rules:
        /// * Each dimension (categorical, datetime, string, numeric, etc. 
        ///   but not if it's the same type, e.g time and datetime) will 
        ///   be used at most once and in the order of priority.</summary>
        /// <remarks>
        /// Axes will be configured in order of priority with the following rules:
        /// * Each dimension (categorical, datetime, string, numeric, etc. 
        ///   but not if it's the same type, e.g time and datetime) will 
        ///   be used at most once and in the order of priority.
        /// </remarks>
        private void AutoConfigureAxes()
        {
            // Without a data table or an executable definition there is nothing to match against,
            // so the axes are left as they are.
            DataTable table = Data.DataTableReference;
            if (table == null) return;

            ExecutableModDefinition modDefinition = ModReference?.ModDefinition.GetTrustedModDefinition();
            if (modDefinition == null) return;

            // Reference equality makes each column object count once, so every successful
            // assignment below adds its column here and later axes skip it.
            HashSet<DataColumn> usedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

            // The row count expression goes to at most one axis in the whole pass.
            bool rowCountColumnUsed = false;
            // Only axes with auto-configure enabled take part, highest priority first;
            // OrderByDescending is stable, so priorities 2, 5, 5 give the two priority-5 axes in
            // EnumerateAllAxes order, followed by the priority-2 axis.
            IEnumerable<Axis> axesInPriorityOrder = EnumerateAllAxes().Where(a => modDefinition.GetAxisAutoConfigOptions(a.Name).IsAutoConfigureEnabled)
                .OrderByDescending(a => modDefinition.GetAxisAutoConfigOptions(a.Name).Priority);

            GlobalMethodRegistry methodRegistry = Context.GetService<GlobalMethodRegistry>();

            // Candidates are tried in this order by AssignAxisExpression; the null entry comes
            // first, so the suggestion made without a requested method is tried before Avg, Min
            // and First.
            string[] aggregationMethods = new string[] { null, "Avg", "Min", "First" };

            foreach (Axis axis in axesInPriorityOrder)
            {
                // An axis that prefers categorical mode gets the first suitable categorical column
                // or stays unassigned; the continue skips every continuous fallback for it.
                if (axis.Configuration.PreferredAxisMode == AxisMode.Categorical)
                {
                    DataColumn column = ColumnCategories.FindCategoricalColumn(table, usedColumns, true);
                    if (column != null)
                    {
                        usedColumns.Add(column);
                        axis.AxisMode = AxisMode.Categorical;
                        axis.PlotExpression = PlotExpressionParsed.ColumnCategoricalUnqualified(column);
                    }
                    continue;
                }

                // Continuous axes try numeric, then time, then string, then boolean columns, each
                // limited by the data types the definition allows for this axis.
                ExecutableModDefinition.ModAxisDataTypes axisDataTypes = modDefinition.GetAxisDataTypes(axis.Name);
                if (axisDataTypes.AllowNumeric)
                {
                    // Example: with two numeric axes and a table that supports the row count
                    // expression, the higher-priority axis gets the row count and the other gets
                    // an aggregated numeric column.
                    if (rowCountColumnUsed == false && table.Capabilites.SupportsExpression(PlotExpressionParsed.RowCountContinuous))
                    {
                        axis.PlotExpression = PlotExpressionParsed.RowCountContinuous;
                        rowCountColumnUsed = true;
                        continue;
                    }
                    if (AssignAxisExpression(ColumnCategories.FindNumericColumn(table, usedColumns), axis, type => type.IsNumeric))
                    {
                        continue;
                    }
                }
                if (axisDataTypes.AllowDateTime || axisDataTypes.AllowTimeSpan)
                {
                    if (AssignAxisExpression(ColumnCategories.FindTimeColumn(table, usedColumns), axis, type => type.IsTime))
                    {
                        continue;
                    }
                }
                if (axisDataTypes.AllowString)
                {
                    if (AssignAxisExpression(table.Columns.FindFirst(c => c.DataType == DataType.String, usedColumns), axis, type => type == DataType.String))
                    {
                        continue;
                    }
                }
                if (axisDataTypes.AllowBoolean)
                {
                    if (AssignAxisExpression(table.Columns.FindFirst(c => c.DataType == DataType.Boolean, usedColumns), axis, type => type == DataType.Boolean))
                    {
                        continue;
                    }
                }

                // Fallback when no preferred kind matched: these predicates are tried in numeric,
                // boolean, string, time order against every column in table order.
                List<Func<DataType, bool>> dataTypePredicates = new List<Func<DataType, bool>>();
                if (axisDataTypes.AllowNumeric)
                {
                    dataTypePredicates.Add(type => type.IsNumeric);
                }
                if (axisDataTypes.AllowBoolean)
                {
                    dataTypePredicates.Add(type => type == DataType.Boolean);
                }
                if (axisDataTypes.AllowString)
                {
                    dataTypePredicates.Add(type => type == DataType.String);
                }
                if (axisDataTypes.AllowTimeSpan || axisDataTypes.AllowDateTime)
                {
                    dataTypePredicates.Add(type => type.IsTime);
                }

                // This scan walks all of table.Columns without consulting usedColumns, and it
                // stops at the first column for which any predicate leads to an assignment; Any
                // stops at the first predicate that succeeds.
                foreach (DataColumn view3Column in table.Columns)
                {
                    if (dataTypePredicates.Any(p => AssignAxisExpression(view3Column, axis, p)))
                    {
                        break;
                    }
                }

                // Assign default if nothing else is defined.
                // Do not try to do aggregation on plain column names and use the default one for tables without the aggregation capabilities.
                if (axis.PlotExpression == null && table.Capabilites.PerformsImplicitAggregation)
                {
                    // Last resort for tables that aggregate implicitly: the next unused numeric
                    // column with the default continuous expression, which names no aggregation
                    // method of its own.
                    DataColumn numericCol = ColumnCategories.FindNumericColumn(table, usedColumns);
                    if (numericCol != null)
                    {
                        usedColumns.Add(numericCol);
                        axis.PlotExpression = PlotExpressionParsed.DefaultContinuousUnqualified(numericCol);
                    }
                }
            }

            // Captures usedColumns, aggregationMethods and methodRegistry from the enclosing
            // method. Rejects null and hierarchy columns, then for each candidate asks for a
            // suggested aggregation and looks it up with the column's type as the argument;
            // FindMethod fills resultType through the ref parameter, and the predicate decides on
            // that result type. If one suggestion's result type is rejected, the next candidate is
            // tried.
            bool AssignAxisExpression(DataColumn column, Axis axis, Func<DataType, bool> predicate)
            {
                if (column == null || column.IsHierarchyColumn)
                {
                    return false;
                }

                foreach (string aggregationMethod in aggregationMethods)
                {
                    string methodName = ColumnCategories.GetSuggestedAggregationMethod(column, aggregationMethod, null, false);
                    if (methodName != null)
                    {
                        CalculationType resultType = null;
                        List<CalculationType> argumentTypes = new List<CalculationType> { CalculationType.CreateColumnTypeInternal(column.DataType) };
                        if (methodRegistry.FindMethod(methodName, argumentTypes, DataMethodCategory.AggregationMethod, ref resultType) != null && predicate(resultType.DataType))
                        {
                            // Only on success does the axis become continuous and the column get
                            // marked as used; a failed attempt leaves the axis and usedColumns
                            // unchanged.
                            axis.PlotExpression = PlotExpressionParsed.SingleColumnMethodContinuousUnqualified(methodName, column.Name);
                            axis.AxisMode = AxisMode.Continuous;
                            usedColumns.Add(column);
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Clears data references on every axis from EnumerateAllAxes, the color axis included,
        /// after the base has cleared its own.
        /// </summary>
        internal override void ClearDataReferencesCore()
        {
            base.ClearDataReferencesCore();
            foreach (Axis axis in EnumerateAllAxes())
            {
                axis.ClearDataReferences();
            }
        }

        /// <summary>
        /// Each call gets a new Guid, so every configuration pass produces a distinct view name;
        /// binning on continuous axes and type flags on categorical axes are switched off for mod
        /// plots.
        /// </summary>
        internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf)
        {
            base.ConfigurePlotData(conf);

            conf.ColumnNamesNotUsedMessage = Elteno.Dxp.Application.Properties.Resources.ModVisualization_ConfigurationError_ColumnNamesNotUsed;
            conf.ViewName = "Mod" + Guid.NewGuid().ToString();
            conf.IgnoreDefaultSubsetSortOrder = true;
            conf.AllowBinningOnContinuousAxes = false;
            conf.IgnoreTypeFlagsForCategoricalAxes = true;
        }

        /// <summary>
        /// Fires when a value renderer on an expression detail item changes, or when the column
        /// producer or renderer of virtual renderer settings changes.
        /// </summary>
        internal Trigger CreateTooltipImageTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(Details.Items, typeof(ExpressionDetailItem), ExpressionDetailItem.PropertyNames.ValueRenderer),
                Trigger.CreateSubTreeTrigger(Details.Items, typeof(VirtualValueRendererSettings), VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer,
                    VirtualValueRendererSettings.PropertyNames.ValueRenderer)
            );
        }

        /// <summary>
        /// Plot data is rebuilt when the details' own triggers fire, when any axis data
        /// configuration changes, or when the axes dictionary or the color axis is replaced.
        /// </summary>
        internal override void ConfigurePlotDataTriggers(IList<Trigger> triggers)
        {
            base.ConfigurePlotDataTriggers(triggers);
            details.ConfigurePlotDataTriggers(triggers);
            triggers.Add(Trigger.CreateSubTreeTrigger(this, typeof(Axis), Axis.PropertyNames.DataConfiguration));
            triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.Axes));
            triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.ColorAxis));
        }

        /// <summary>
        /// Color rules come only from the color axis; with no color axis only the base rule
        /// definitions are configured.
        /// </summary>
        internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
        {
            base.ConfigureRuleDefinitions(configurationBuilder);
            ColorAxis?.ConfigureRuleDefinitions(configurationBuilder, null);
        }

        /// <summary>
        /// Watches rule definitions on any ColorAxis in this subtree, independent of whether one is
        /// set now.
        /// </summary>
        internal override void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
        {
            base.ConfigureRuleDefinitionTriggers(triggers);
            triggers.Add(
                Trigger.CreateSubTreeTrigger(this, typeof(ColorAxis), ColorAxis.PropertyNames.RuleDefinition));
        }

        /// <summary>
        /// Empty body: this visualization draws nothing into the graphics here.
        /// </summary>
        internal override void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
        {
        }

        /// <summary>
        /// Yields "mod" before the base classes, so it is always the first class listed.
        /// </summary>
        internal override IEnumerable<string> EnumerateClassesCore()
        {
            yield return "mod";
            foreach (var item in base.EnumerateClassesCore())
            {
                yield return item;
            }
        }

        /// <summary>
        /// Produces one tooltip list per marked row, in view order; with no plot view it returns
        /// without adding anything. The visual content box is built from the current stylesheet and
        /// locked before it backs the view context used by detail generators.
        /// </summary>
        internal override void GeneratePlotDetailsCore(IList<IList<IPlotDetail>> toolTips)
        {
            DataView2WithHierarchies view3 = this.PlotDataModel.View;
            if (view3 == null)
            {
                return;
            }
            
            StyleSheet stylesheet = Context.GetService<StyleManager>().StyleSheet;
            Box visualContent = Box.CreatePath(ContainmentModel.VisualContent, stylesheet);
            visualContent.Lock();
            using (Plot2dViewContext viewContext = new Plot2dViewContext(visualContent))
            {
                // The marking cursor and the detail generators are created from this builder
                // before Build(), so each of them reads the current row as the built cursor
                // advances.
                DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view3);
                IDataColumn column = view3.GetColumn("__Marking__");
                ExpressionCursor<bool> isMarkedCursor = cursorBuilder.Create<bool>(column);
                DetailsCursor detailsCursor = new DetailsCursor(details.GetDetailGenerators(cursorBuilder));
                detailsCursor.ViewContext = viewContext;
                using (DataRowCursor2 cursor = cursorBuilder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        // Unmarked rows add nothing, so toolTips grows by exactly the number of
                        // marked rows.
                        if (isMarkedCursor.CurrentValue)
                        {
                            List<IPlotDetail> newToolTip = new List<IPlotDetail>();
                            detailsCursor.ForCurrent(newToolTip.Add);
                            toolTips.Add(newToolTip);
                            // Cancellation is checked and progress reported once per marked row,
                            // so a long marking can be stopped part way through.
                            ProgressService.CurrentProgress.CheckCancel();
                            ProgressService.CurrentProgress.TryReportProgress();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Includes the color axis, since EnumerateAllAxes yields it last.
        /// </summary>
        internal override IList<IDataAxis> GetAxes()
        {
            return EnumerateAllAxes().OfType<IDataAxis>().ToArray();
        }

        /// <summary>
        /// Appends the details' expression columns to the base list and returns that same list.
        /// </summary>
        internal override IList<IExpressionColumn> GetExpressionColumns()
        {
            IList<IExpressionColumn> expressionColumns = base.GetExpressionColumns();
            Details.AddExpressionColumns(expressionColumns);
            return expressionColumns;
        }

        /// <summary>
        /// A legend can be shown only while a mod is referenced.
        /// </summary>
        internal override bool SupportsVisibleLegend
        {
            get
            {
                return this.ModReference != null;
            }
        }

        /// <summary>
        /// A definition with no reference counts as API level 1.0. If the older format supports an
        /// API level at least as high as that, nothing changes. Example: saved level 1.3 against
        /// supported 1.2, or no supported level at all, replaces the mod with an HTML text area
        /// whose message names the earliest product version that can open it.
        /// </summary>
        void IRewriteForOlderFileVersion.Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion,
            RewriteContext rewriteContext)
        {
            Version savedMinApiLevel = ModReference != null ? ModReference.ModDefinition.ApiVersion : new Version(1, 0);
            Version supportedVersion = ModManifest.GetSupportedModVersion(olderVersion);
            if (supportedVersion != null && savedMinApiLevel <= supportedVersion)
            {
                // Version change did not introduce new API level
                return;
            }

            //Replace mod with HtmlTextArea that says that this file requires at least Elteno <sp>
            string eltenoVersion = ModManifest.GetEarliestProductVersion(savedMinApiLevel);
            string message = StringExtensionMethods.Printf(Elteno.Dxp.Application.Properties.Resources.ModVisualization_RewriteForOlderVersion_Message,
                eltenoVersion);

            // The ancestor Visual is switched to the HTML text area type and its content set to
            // the message wrapped in a paragraph element.
            Visual visual = Context.GetAncestor<Visual>();
            visual.TypeId = VisualTypeIdentifiers.HtmlTextArea;
            visual.As<HtmlTextArea>().HtmlContent = $"{"<p>"}{message}{"</p>"}";
        }


        /// <summary>
        /// Selections go to the first categorical-capable axis with an empty expression; when none
        /// is empty they are not applied.
        /// </summary>
        internal override void HandleMultipleSelectionsCore()
        {
            Axis axis = GetDefaultAxisForColumnNamesOrSelection();
            if (axis != null)
            {
                Visualization.ApplySelectionsOnAxis(axis);
            }
        }

        /// <summary>
        /// Column names use the same axis choice as selections.
        /// </summary>
        internal override void OnApplyColumnNamesLevel(IDataAxis multipleAxis)
        {
            Axis axis = GetDefaultAxisForColumnNamesOrSelection();
            if (axis != null)
            {
                Visualization.ApplyColumnNamesOnAxis(axis);
            }
        }

        /// <summary>
        /// The color axis comes first when it can be categorical; since EnumerateAllAxes also
        /// yields it last, it can appear twice, which does not change first-match lookups.
        /// </summary>
        private IEnumerable<Axis> EnumerateAllAxesAvailableForColumnNamesOrSelection()
        {
            if (ColorAxis?.GetCategoricalAxis() != null)
            {
                yield return ColorAxis;
            }

            foreach (Axis axis in EnumerateAllAxes())
            {
                if (axis.GetCategoricalAxis() != null)
                {
                    yield return axis;
                }
            }
        }

        /// <summary>
        /// Example: if the color axis already has an expression and the first mod axis is empty,
        /// that mod axis is returned; null when every candidate is filled.
        /// </summary>
        internal Axis GetDefaultAxisForColumnNamesOrSelection()
        {
            foreach (Axis axis in EnumerateAllAxesAvailableForColumnNamesOrSelection())
            {
                if (axis.PlotExpression.IsEmpty)
                {
                    return axis;
                }
            }
            return null;
        }

        /// <summary>
        /// True whenever any axis can be categorical, even if all of them already have expressions.
        /// </summary>
        internal override bool SupportsSelections()
        {
            return EnumerateAllAxesAvailableForColumnNamesOrSelection().Any();
        }

        internal override bool SupportsFilterRulesCore()
        {
            return true;
        }

        /// <summary>
        /// Axes stored in the dictionary under names the definition no longer lists are not
        /// yielded; with no definition the sequence is empty and the color axis is not yielded
        /// either.
        /// </summary>
        public IEnumerable<Axis> EnumerateAllAxes()
        {
            ModDefinition definition = ModReference?.ModDefinition;
            if (definition == null)
            {
                yield break;
            }

            //Except if the mod did not expose any properties or axes in the ModulesArea, the order returned should match the order in the modDefinition.
            foreach (ExecutableModDefinition.AxisDefinition axisDefinition in definition.Axes)
            {
                ModAxis value;
                if (TryGetModAxis(axisDefinition.Name, out value))
                {
                    yield return value;
                }
            }

            //always add the color axis so we don't have to look for it at different places.
            if (ColorAxis != null)
            {
                yield return ColorAxis;
            }
        }

        public IEnumerable<ModAxis> EnumerateModAxes()
        {
            return EnumerateAllAxes().OfType<ModAxis>();
        }

        /// <summary>
        /// Yields nothing when no executable definition is available; otherwise pairs each mod axis
        /// whose definition has a visible property control with that definition.
        /// </summary>
        public IEnumerable<Pair<ModAxis,ExecutableModDefinition.AxisDefinition>> EnumerateVisibleModAxesPropertyControls()
        {
            ExecutableModDefinition modDefinition = ModReference?.ModDefinition.GetTrustedModDefinition();
            if (modDefinition != null)
            {
                foreach (ModAxis axis in EnumerateModAxes())
                {
                    ExecutableModDefinition.AxisDefinition axisDefinition;
                    if (modDefinition.TryGetAxis(axis.Name, out axisDefinition) && axisDefinition.PropertyControl.Visible)
                    {
                        yield return new Pair<ModAxis, ExecutableModDefinition.AxisDefinition>(axis, axisDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Legend items are base items, then each mod axis's item in definition order, then the
        /// color axis item.
        /// </summary>
        internal override void GetDefaultLegendItems(IList<LegendItem> items)
        {
            base.GetDefaultLegendItems(items);
            foreach (ModAxis axis in EnumerateModAxes())
            {
                items.Add(axis.LegendItem);
            }
            if (ColorAxis != null)
            {
                items.Add(ColorAxis.LegendItem);
            }
        }

        /// <summary>
        /// Reconciles stored state with the current definition inside a transaction, so the changes
        /// are applied together. Existing properties and axes are reused where compatible so
        /// configured values survive a definition update.
        /// </summary>
        private void BuildProperties()
        {
            ModDefinition modDefinition = ModReference?.ModDefinition;
            if (modDefinition == null)
            {
                // No definition: legend items, properties, color axis and axes are all cleared,
                // then default legend items are recreated.
                Transactions.ExecuteTransaction(delegate
                {
                    Legend.Items.SetItems(new LegendItem[] { });
                    properties.Clear();
                    colorAxis.Value = null;
                    axes.Clear();
                    InitLegendItems();
                });
                return;
            }
            // Unlike AutoConfigureAxes, which returns quietly, a definition without an executable
            // form is treated as an error here.
            ExecutableModDefinition untrustedSafeDefinition = modDefinition.GetTrustedModDefinition();
            if (untrustedSafeDefinition == null)
            {
                throw ExceptionHelper.InvalidOperation("Expected the mod to be trusted");
            }
            Transactions.ExecuteTransaction(
                delegate
                {
                    Legend.Items.SetItems(new LegendItem[] { });
                    HashSet<string> definedPropertyNames = new HashSet<string>();
                    // A property keeps its existing instance, and the values set on it, when the
                    // runtime type matches; a changed type is replaced by the new property and new
                    // names are added.
                    foreach (ModProperty modPropery in untrustedSafeDefinition.CreateProperties())
                    {
                        string name = modPropery.Name;
                        definedPropertyNames.Add(name);
                        ModProperty value;
                        if (properties.TryGetValue(name, out value))
                        {
                            if (modPropery.GetType() != value.GetType())
                            {
                                properties.Remove(name);
                                properties.Add(name, modPropery);
                            }
                        }
                        else
                        {
                            properties.Add(name, modPropery);
                        }
                    }

                    // Keys are copied to an array first because entries are removed during the
                    // loop.
                    foreach (string name in properties.Keys.ToArray())
                    {
                        if (definedPropertyNames.Contains(name) == false)
                        {
                            properties.Remove(name);
                        }
                    }
                    
                    // Axes whose names the definition no longer lists are removed before the
                    // remaining ones are compared.
                    HashSet<string> definedAxesNames = new HashSet<string>(untrustedSafeDefinition.Axes.Select(ad => ad.Name));
                    foreach (ModAxis axis in axes.Values.Where(a => definedAxesNames.Contains(a.Name) == false).ToArray())
                    {
                        axes.Remove(axis.Name);
                    }
      
                    // An existing axis is kept unchanged when its configuration and placement
                    // match the new definition. Otherwise it is replaced, keeping its expression
                    // only if the new definition supports the mode the expression uses.
                    foreach (ExecutableModDefinition.AxisDefinition axisDefinition in untrustedSafeDefinition.Axes)
                    {
                        ModAxis newAxis = axisDefinition.CreateModAxis();
                        ModAxis axis;
                        if (axes.TryGetValue(axisDefinition.Name, out axis))
                        {
                            if (AreMatchingConfigurations(axis.Configuration, newAxis.Configuration) && newAxis.Placement == axis.Placement)
                            {
                                // Keep expression if axis is still compatible with the new definition.
                                continue;
                            }
                            // Example: an axis showing a continuous expression keeps it when the
                            // new definition supports continuous mode; a categorical expression on
                            // an axis that now supports only continuous mode is dropped.
                            if (axis.PlotExpression.IsContinuous && axisDefinition.SupportsContinuous())
                            {
                                newAxis.Expression = axis.Expression;
                            }
                            else if (!axis.PlotExpression.IsContinuous && axisDefinition.SupportsCategorical())
                            {
                                newAxis.Expression = axis.Expression;
                            }
                            axes.Remove(axis.Name);
                        }
                        axes.Add(newAxis.Name, newAxis);
                    }
                    // When both old and new color axes exist, the old one is kept unless its
                    // configuration differs; otherwise the new one is assigned, which adds,
                    // removes or leaves it null.
                    ColorAxis previousColoring = ColorAxis;
                    ColorAxis newColorAxis = untrustedSafeDefinition.CreateColorAxis();
                    //If mod has a color axis, check if configuration has changed
                    if (previousColoring != null && newColorAxis != null)
                    {
                        if (!AreMatchingConfigurations(previousColoring.Configuration, newColorAxis.Configuration))
                        {
                            // configuration of the axes has changed, recreate the axis
                            ColorAxis = newColorAxis;
                        }
                    }
                    else
                    {
                        // add or remove ColorAxis
                        ColorAxis = newColorAxis;
                    }

                    // Detail items for axes that no longer exist are cleared before items for the
                    // current axes are added, then legend items are rebuilt from the new axes.
                    details.ClearInvalidAxisItems();
                    PopulateDetails();
                    InitLegendItems();
                    // With empty metadata the legend takes the definition's dock and visibility,
                    // defaulting to docked right and visible, and the axes are auto-configured.
                    bool modIsNotConfigured = string.IsNullOrEmpty(metadata.Value);
                    if (modIsNotConfigured)
                    {
                        this.Legend.Dock = untrustedSafeDefinition.Legend?.Dock ?? LegendDock.Right;
                        this.Legend.Visible = untrustedSafeDefinition.Legend?.VisibleByDefault ?? true;
                    }

                    if (modIsNotConfigured)
                    {
                        AutoConfigure();
                    }
                });
        }

        /// <summary>
        /// Registers the definition trigger twice: once to rebuild properties and axes, once as the
        /// invariant keeper for Metadata.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            Trigger modTrigger = GetModDefinitionTrigger();
            eventManager.AddEventHandler((DocumentNode node, PropertyName propertyName) => BuildProperties(), modTrigger);
            // When no mod is referenced the metadata is left unchanged rather than cleared.
            eventManager.AddInvariantKeeper(() => {
                ManagedModDefinition mod = ModReference;
                if (mod != null)
                {
                    metadata.Value = mod.ModDefinition.GetMetadata().ToBundle().ToJson();
                }
            }, PrivatePropertyNames.Metadata, modTrigger);
        }

        /// <summary>
        /// A null color axis yields NeverTrigger; otherwise coloring appearance and the
        /// include-color-column flag are watched.
        /// </summary>
        private static Trigger ColorAxisTriggerDelegate(ColorAxis colorAxis)
        {
            if (colorAxis == null)
            {
                return Trigger.NeverTrigger;
            }
            return Trigger.CreateSubTreeTrigger(colorAxis, typeof(Coloring), Coloring.PropertyNames.IncludeColorColumnInPlotView, Coloring.PropertyNames.AppearanceTriggger);
        }
        /// <summary>
        /// Used with a mutable property trigger, so render triggering follows whichever ColorAxis
        /// is set at the time.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<ColorAxis> ColorAxisTrigger =
            ColorAxisTriggerDelegate;

        /// <summary>
        /// Writes the same properties the deserializing constructor reads; Details is written only
        /// for persisting versions of 52,0 or higher, matching the constructor's check.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, modReference);
            SerializeProperty(info, context, properties);
            SerializeProperty(info, context, axes);
            SerializeProperty(info, context, colorAxis);
            SerializeProperty(info, context, metadata);
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(52, 0))
            {
                info.AddValue("Details", details, typeof(Details));
            }
        }

        /// <summary>
        /// Same trigger as GetModDefinitionTrigger: the title follows the definition's name.
        /// </summary>
        internal override Trigger GetAutoTitleTrigger()
        {
            return Trigger.CreateMutablePropertyTrigger<ManagedModDefinition>(this, PropertyNames.ModReference, ManagedModDefinition.PropertyNames.ModDefinition);
        }

        internal override Trigger GetPropertyContainerTrigger()
        {
            // The list of properties can change dynamically and the GetSchema()
            // function might return different values the first time it is called.
            // We call GetSchema() when property container get a reference to us.
            // The property container is ready when the visual repopulate the property container.
            // This way we can make sure that we return the correct properties.
            return GetAutoTitleTrigger();
        }

        /// <summary>
        /// Rendering follows the stylesheet, plot values, marking, plot builds, the marked-item
        /// color setting and the current color axis.
        /// </summary>
        protected override Trigger GetRenderTriggerCore()
        {
            Trigger styleSheetTrigger = Trigger.CreatePropertyTrigger(this.RequireService<StyleManager>(), StyleManager.PropertyNames.StyleSheet);
            // Tooltip-related changes trigger a render only when the definition has tooltips;
            // otherwise that part never fires.
            Trigger annotationTrigger = ModReference?.ModDefinition.HasTooltips ?? false ?
                Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(details, Details.PropertyNames.DisplayMode),
                    Trigger.CreateSubTreeTrigger(details.Items, typeof(DetailItem), DetailItem.PropertyNames.Visible, DetailItem.PropertyNames.DisplayName, DetailItem.PropertyNames.IncludeValueName),
                    Trigger.CreateSubTreeTrigger(details.Items, typeof(ExpressionDetailItem), ExpressionDetailItem.PropertyNames.ImageSize),
                    Trigger.CreateSubTreeTrigger(Details.Items, typeof(ValueRendererSettings), ValueRendererSettings.PropertyNames.Changes),
                    CreateTooltipImageTrigger()
                )
                : Trigger.NeverTrigger;
            return Trigger.CreateCompositeTrigger(
                styleSheetTrigger,
                annotationTrigger,
                PlotDataModel.ValuesTrigger,
                PlotDataModel.MarkingTrigger,
                PlotDataModel.BuildTrigger,
                Trigger.CreatePropertyTrigger(this, PropertyNames.UseSeparateColorForMarkedItems),
                Trigger.CreateMutablePropertyTrigger(this, PropertyNames.ColorAxis, ColorAxisTrigger)
            );
        }

        /// <summary>
        /// While a color axis exists, this visualization answers for color rules and the color axis
        /// answers as coloring and rule host; without one every request goes to the base.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            if (ColorAxis != null)
            {
                if (serviceType == typeof(IColorRuleVisualization))
                {
                    return this;
                }
                if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
                {
                    return ColorAxis;
                }
            }

            return base.GetService(serviceType);
        }

        public Details Details
        {
            get
            {
                return details;
            }
        }

        /// <summary>
        /// Inserts each missing default item right after the preceding default; that predecessor is
        /// already present, having been kept or inserted in the previous iteration. Example:
        /// defaults [A, B, C] and current [A, X, C] give [A, B, X, C], and items not among the
        /// defaults keep their places.
        /// </summary>
        internal override void ResolveLegendCompatibility()
        {
            // legacy support
            List<LegendItem> defaultItems = new List<LegendItem>();
            GetDefaultLegendItems(defaultItems);

            // make sure that we keep any unknown items that are not part of our mod APIs
            List<LegendItem> items = new List<LegendItem>(Legend.Items);
            for(int i=0; i<defaultItems.Count; i++)
            {
                if (!items.Contains(defaultItems[i]))
                {
                    // add missing item
                    int index = (i==0) ? 0 : items.IndexOf(defaultItems[i-1]) +1;
                    items.Insert(index, defaultItems[i]);
                }
            }
            Legend.Items.SetItems(items);
        }

        /// <summary>
        /// Compares fifteen capability and preference flags; differing in any one, such as only
        /// PreferredAxisMode, makes BuildProperties replace the axis.
        /// </summary>
        internal static bool AreMatchingConfigurations(AxisConfiguration c1, AxisConfiguration c2)
        {      
            return c1.IsAnnotating == c2.IsAnnotating &&
                   c1.SupportsAggregation == c2.SupportsAggregation &&
                   c1.SupportsAxisModes == c2.SupportsAxisModes &&
                   c1.SupportsBoolean == c2.SupportsBoolean &&
                   c1.SupportsComplex == c2.SupportsComplex &&
                   c1.SupportsDateTime == c2.SupportsDateTime &&
                   c1.SupportsMultipleExpressions == c2.SupportsMultipleExpressions &&
                   c1.SupportsMultipleScalings == c2.SupportsMultipleScalings &&
                   c1.SupportsNumeric == c2.SupportsNumeric &&
                   c1.SupportsSplit == c2.SupportsSplit &&
                   c1.SupportsString == c2.SupportsString &&
                   c1.SupportsTimeSpan == c2.SupportsTimeSpan &&
                   c1.SupportsTransformations == c2.SupportsTransformations &&
                   c1.PreferredAxisMode == c2.PreferredAxisMode &&
                   c1.PreferredCategoryMode == c2.PreferredCategoryMode;
        }

        /// <summary>
        /// Adds an AxisDetailItem for each axis that has none, matched with ==; running it again
        /// adds no duplicates.
        /// </summary>
        private void PopulateDetails()
        {
            foreach (Axis axis in EnumerateAllAxes())
            {
                if (details.Items.OfType<AxisDetailItem>().FirstOrDefault(a => a.Axis == axis) == null)
                {
                    details.Items.AddNamedItem(new AxisDetailItem(axis));
                }
            }
        }

        /// <summary>
        /// Matches the compatibility callback signature registered in ResolveCompatibility and
        /// forwards to the instance method.
        /// </summary>
        private static void PopulateDetails(CompatibilityItemCollection collection, DocumentNode node)
        {
            var mvn = (ModVisualization)node;
            mvn.PopulateDetails();
        }

        /// <summary>
        /// Public property names used for document properties and triggers; CreatePropertyName
        /// registers each string as a PropertyName.
        /// </summary>
        public abstract class PropertyNames : Visualization.PropertyNames
        {
            protected PropertyNames()
            {
                //Nop
            }
            public static readonly PropertyName Axes = CreatePropertyName("Axes");
            public static readonly PropertyName ColorAxis = CreatePropertyName("ColorAxis");
            public static readonly PropertyName DeveloperMode = CreatePropertyName("DeveloperMode");
            public static readonly PropertyName FileSystem = CreatePropertyName("FileSystem");
            public static readonly PropertyName ModReference = CreatePropertyName("ModReference");
            public static readonly PropertyName Properties = CreatePropertyName("Properties");
        }

        /// <summary>
        /// Names for properties not exposed publicly: the stored metadata JSON and the Details
        /// object.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
                // Nop
            }
            public static readonly PropertyName Metadata = CreatePropertyName("Metadata");
            public static readonly PropertyName Details = CreatePropertyName("Details");
        }
    }
}
