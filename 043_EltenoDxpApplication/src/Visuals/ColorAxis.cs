/*
 * Keeps the color settings of one visualization axis: a Coloring rule collection, default
 * categorical and continuous rule collections, and one categorical and/or one continuous sub-axis
 * that hold older color schemes. When the plot expression changes, PerformReset runs as an
 * invariant keeper and rebuilds the rules from a preferred template or a default scheme. The
 * Coloring getter runs that keeper first, so readers see rules that match the current expression.
 * CreateColorCursor turns the rules into a per-row color cursor. A rule index column picks which
 * rule's cursor colors each row, and a runtime map caches the resulting per-leaf colors for
 * GetColorForLeafIndex. The serialization constructor reads older persisted versions and flags
 * pre-6.0 documents, whose schemes ResolveCompatibility later converts into rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A color axis that can switch between categorical and continuous mode. It serves itself as
    /// the IColoringHost, IRuleHost and IColorMap for its subtree, and its IColorMap calls go to
    /// the first categorical rule in Coloring.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(8, 0)]
    public sealed class ColorAxis : Axis, IAxisConfigureService, IRuleHost, IColoringHost, IColorMap
    {
        /// <summary>
        /// Created only when the configuration prefers categorical mode or supports several axis
        /// modes; otherwise null, which several members below check for.
        /// </summary>
        private readonly CategoricalColorAxis categoricalAxis;
        /// <summary>
        /// Created only when the configuration prefers continuous mode or supports several axis
        /// modes; otherwise null.
        /// </summary>
        private readonly ContinuousColorAxis continuousAxis;
        private readonly LegendColorItem legendItem;
        /// <summary>
        /// The live rule collection. Public readers go through the Coloring property, which first
        /// enforces the KeptExpression invariant. Trigger declarations use Coloring_TriggerUseOnly,
        /// which skips that check.
        /// </summary>
        private readonly Coloring rules;
        /// <summary>
        /// Template rules copied into the live rules by GetDefaultScheme when a categorical reset
        /// finds no preferred template. Also the source of the palette used when ResetColoring
        /// builds a categorical rule for binned or text data.
        /// </summary>
        private readonly Coloring defaultCategoricalRules;
        /// <summary>
        /// Template rules returned by GetDefaultScheme in continuous mode. ResetColoring copies
        /// each rule from it, so the template itself is not put into the live rules.
        /// </summary>
        private readonly Coloring defaultContinuousRules;
        /// <summary>
        /// Read from the stream only for persisted version 8.0 and later; otherwise starts as
        /// ColorPalette.DefaultColor.
        /// </summary>
        private readonly UndoableProperty<Color> defaultDefaultColor;
        /// <summary>
        /// Text of the plot expression at the last PerformReset, used to detect a real change. It
        /// is null after persistence deserialization, and in that case the next PerformReset only
        /// records the value instead of resetting the rules.
        /// </summary>
        private readonly UndoableProperty<string> keptExpression;
        /// <summary>
        /// Data type at the last PerformReset. A continuous-to-continuous expression change reads
        /// it to see whether the old column was text.
        /// </summary>
        private readonly UndoableProperty<DataType> keptDataType;
        /// <summary>
        /// Runtime cache from zero-based leaf index to a pair of (row colored by the first
        /// categorical rule, color). Recomputed by LeafIndexToColorMapComputer whenever
        /// LeafIndexToColorMapTrigger fires.
        /// </summary>
        private readonly RuntimeProperty<ImmutableDictionary<int, ImmutablePair<bool, ColorInfo>>> leafIndexToColorMap;
        /// <summary>
        /// Runtime value recreated by InitRuntimeProperties in both constructors, so it is not
        /// written to the stream.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableDictionary<string, DataType>> axisExpressionDisplayNameToDataType;

        /// <summary>
        /// A collection of property names associated with the <see cref="ColorAxis"/> type.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : Axis.PropertyNames
        {
            /// <summary>
            /// The name of the <see cref="ColorAxis.DefaultColor"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName DefaultColor = CreatePropertyName("DefaultColor");

            /// <summary>
            /// Event relay fired through RuleDefinitionTrigger; ConfigureRuleDefinitionTriggers
            /// hands it to rule definition consumers.
            /// </summary>
            internal static readonly PropertyName RuleDefinition = CreatePropertyName("RuleDefinition");
        }

        /// <summary>
        /// Names of internal properties. Each name is passed to the matching Create, Serialize and
        /// Deserialize call, so changing a string changes the key read back from a stream.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName CategoricalAxis = CreatePropertyName("CategoricalAxis");
            public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");
            public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
            public static readonly PropertyName Rules = CreatePropertyName("Rules");
            public static readonly PropertyName DefaultCategoricalRules = CreatePropertyName("DefaultCategoricalRules");
            public static readonly PropertyName DefaultContinuousRules = CreatePropertyName("DefaultContinuousRules");
            public static readonly PropertyName DefaultDefaultColor = CreatePropertyName("DefaultDefaultColor");
            public static readonly PropertyName KeptExpression = CreatePropertyName("KeptExpression");
            public static readonly PropertyName KeptDataType = CreatePropertyName("KeptDataType");
            public static readonly PropertyName LeafIndexToColorMap = CreatePropertyName("LeafIndexToColorMap");
            public static readonly PropertyName AxisExpressionDisplayNames = CreatePropertyName("AxisExpressionDisplayNames");
        }

        #region Nested types

        /// <summary>
        /// Refers to the static method DefaultColorTrigger_ so the DefaultColor relay fires when
        /// the rules' DefaultColor changes.
        /// </summary>
        private static readonly StatelessDependencyDeclarer DefaultColorTrigger = DefaultColorTrigger_;

        /// <summary>
        /// Recomputes the leaf color map when the row mapper changes or the rules' appearance
        /// changes. It reads the rules through Coloring_TriggerUseOnly, so declaring the trigger
        /// does not run PerformReset.
        /// </summary>
        private static readonly StatelessDependencyDeclarer LeafIndexToColorMapTrigger = node =>
        {
            ColorAxis colorAxis = (ColorAxis)node;
            return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(colorAxis, PropertyNames.RowMapper), colorAxis.Coloring_TriggerUseOnly.AppearanceTrigger);
        };

        /// <summary>
        /// Builds the leaf color map in one of two ways. If the only rule is categorical, each
        /// category is colored straight from that rule, with no row scan. Otherwise a cursor walks
        /// every row of the view and stores the row's leaf, its color from CreateColorCursor, and
        /// whether the row's rule index points at the first categorical rule.
        /// </summary>
        private static readonly StatelessPropertyComputer<ImmutableDictionary<int, ImmutablePair<bool, ColorInfo>>> LeafIndexToColorMapComputer = documentNode =>
        {
            var colorAxis = (ColorAxis)documentNode;
            var builder = new DataRowCursorBuilder(colorAxis.View);
            CategoryMapper rowMapper = colorAxis.Categorical.RowMapper;
            // Sized for LeafCount entries, one per leaf of the row mapper.
            var immutableDictionaryBuilder = new ImmutableDictionaryBuilder<int, ImmutablePair<bool, ColorInfo>>(rowMapper.LeafCount);
            // Reads through Coloring, so the KeptExpression invariant is enforced before the rules
            // are inspected.
            if (colorAxis.Coloring.Count == 1 && colorAxis.Coloring[0] is CategoricalColorRule)
            {
                var categoricalColorRule = (CategoricalColorRule) colorAxis.Coloring[0];
                int categoryIndex = 0;
                int firstLeaf = rowMapper.FirstLeaf;
                foreach (var categories in rowMapper.GetCategoriesKeySet())
                {
                    var categoryKey = new CategoryKey(categories);
                    // Category positions are turned into leaf numbers and shifted so the first
                    // leaf is 0. For example, with FirstLeaf 3 and category 0 mapped to leaf 3,
                    // the key is 0. This matches the zeroBasedLeafIndex used by
                    // GetColorForLeafIndex.
                    int index = rowMapper.MapCategoryToLeaf(categoryIndex) - firstLeaf;
                    // Every leaf on this path is marked as colored by a categorical rule, which is
                    // also what IsColoredByCategoricalRule returns for this single-rule case
                    // without reading the map.
                    immutableDictionaryBuilder[index] = new ImmutablePair<bool, ColorInfo>(true, ColorInfo.FromColor(categoricalColorRule[categoryKey]));
                    categoryIndex++;
                }
                return immutableDictionaryBuilder.Build();
            }
            // Both cursors come from the same builder, so they advance together with the row
            // cursor built below.
            var leafIndicesCursor = rowMapper.CreateLeafIndicesCursor(builder);
            // The same per-row color cursor that rendering uses. Here it is evaluated without
            // trellising.
            var colorCursor = colorAxis.CreateColorCursor(isTrellising: false, trellisFeatureIndex: 0, cursorBuilder: builder);
            // Chooses the measure name the same way CreateColorCursor does, so both look up the
            // same rule index column.
            string measureName = colorAxis.ForceIncludeAsMeasureCore ? colorAxis.ForcedMeasureNameCore : colorAxis.Name;
            IDataColumn ruleIndexColumn = colorAxis.View.GetColumn(PlotDataModelNames.GetRuleIndexColumnName(measureName));
            ExpressionCursor<int> ruleIndexCursor = builder.Create<int>(ruleIndexColumn);
            // A one-based position matching the rule index column, where value 0 means the default
            // color. For rules [conditional, categorical, continuous] it ends as 2. It stays -1
            // when there is no categorical rule, which leaves every entry disabled.
            int categoricalRuleIndex = -1;
            int ruleIndex = 0;
            foreach (ColorRule colorRule in colorAxis.Coloring)
            {
                ruleIndex++;
                if (colorRule is CategoricalColorRule)
                {
                    categoricalRuleIndex = ruleIndex;
                    break;
                }
            }
            using (DataRowCursor2 dataRowCursor = builder.Build())
            {
                // Several rows can share a leaf; the last row visited for a leaf decides its
                // stored pair.
                while (dataRowCursor.MoveNext())
                {
                    bool enabled = (ruleIndexCursor.CurrentValue == categoricalRuleIndex);
                    immutableDictionaryBuilder[leafIndicesCursor.CurrentValue] = new ImmutablePair<bool, ColorInfo>(enabled, colorCursor.CurrentValue);
                }
            }
            return immutableDictionaryBuilder.Build();
        };

        /// <summary>
        /// Fires when the axis mode changes or when any CalculationTrigger property changes
        /// anywhere under the rule collection.
        /// </summary>
        private static readonly StatelessDependencyDeclarer RuleDefinitionTrigger = colorAxis => Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(colorAxis, Axis.PropertyNames.AxisMode),
                Trigger.CreateSubTreeTrigger(((ColorAxis)colorAxis).rules, typeof(Coloring), Coloring.PropertyNames.CalculationTrigger));

        /// <summary>
        /// Continuous-mode sub-axis that keeps the obsolete ContinuousColorScheme values. Actual
        /// coloring comes from ColorAxis.Coloring. HandlePre31Compatibility reads these schemes to
        /// build rules and then clears DefaultScheme.
        /// </summary>
        [ApiVersion("2.0")]
        [Serializable]
        [PersistenceVersion(2, 0)]
        public sealed class ContinuousColorAxis : ContinuousAxis, IContinuousAxis
        {
            /// <summary>
            /// Starts as null in new axes. Only meaningful in documents loaded from the older
            /// format, and set back to null after conversion.
            /// </summary>
            private readonly UndoableProperty<ContinuousColorScheme> defaultScheme;
            /// <summary>
            /// Starts as a scheme named by the DefaultSchemeName resource.
            /// </summary>
            private readonly UndoableProperty<ContinuousColorScheme> colorScheme;
            #region Public instance interface

            /// <summary>
            /// A collection of property names associated with the <see cref="ColorAxis.ContinuousColorAxis"/> type.
            /// </summary>      
            [ApiVersion("2.0")]
            public new abstract class PropertyNames : ContinuousAxis.PropertyNames
            {
                [DoNotUseOutsideAssembly]
                internal static readonly PropertyName DefaultScheme = CreatePropertyName("DefaultScheme");

                /// <summary>
                /// The name of the <see cref="ColorAxis.ContinuousAxis"/> &gt; <see cref="ColorAxis.ContinuousColorAxis.ColorScheme"/> property.
                /// </summary>
                [ApiVersion("2.0")]
                [Obsolete("Use Coloring instead.")]
                public static readonly PropertyName ColorScheme = CreatePropertyName("ColorScheme");
            }

            /// <summary>
            /// The currently active color scheme for this axis. (for continuous axis)
            /// </summary>
            [ApiVersion("2.0")]
            [Obsolete("Use Coloring instead.")]
            public ContinuousColorScheme ColorScheme
            {
                get { return this.colorScheme.Value; }
                // The setter rejects null, so the getter only returns null if a stream held one.
                internal set
                {
                    Robustness.ValidateArgumentNotNull("ColorScheme", value);
                    this.colorScheme.Value = value;
                }
            }
            [DoNotUseOutsideAssembly]
            internal ContinuousColorScheme DefaultScheme
            {
                get { return this.defaultScheme.Value; }
                set { this.defaultScheme.Value = value; }
            }
            #endregion

            #region Internal instance interface
            internal ContinuousColorAxis(AxisConfiguration configuration)
                : base(configuration)
            {
                this.CreateProperty(PropertyNames.DefaultScheme, out this.defaultScheme, null);
                // DefaultScheme starts empty and ColorScheme starts with a named default, so code
                // converting an old scheme can expect ColorScheme to exist.
                this.CreateProperty(PropertyNames.ColorScheme, out this.colorScheme, new ContinuousColorScheme(Resources.DefaultSchemeName));
            }

            private ContinuousColorAxis(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Reads the properties under the same names GetObjectData writes them with.
                this.DeserializeProperty(info, context, PropertyNames.DefaultScheme, out this.defaultScheme);
                this.DeserializeProperty(info, context, PropertyNames.ColorScheme, out this.colorScheme);
            }

            /// <inheritdoc cref="Element.GetObjectData"/>
            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                // The base data is written first, then both schemes, mirroring the deserialization
                // constructor.
                this.SerializeProperty(info, context, this.defaultScheme);
                this.SerializeProperty(info, context, this.colorScheme);
            }
            #endregion
        }

        /// <summary>
        /// Represents the settings for axis in an Axis with <see cref="Elteno.Dxp.Application.Visuals.AxisMode"/> <b>Categorical</b>.
        /// </summary>
        [Serializable]
        [ApiVersion("2.0")]
        [PersistenceVersion(3, 0)]
        public sealed class CategoricalColorAxis : CategoricalAxis, ICategoricalAxis
        {
            /// <summary>
            /// Starts as null in new axes. HandlePre31Compatibility copies it into the default
            /// categorical rules and then clears it.
            /// </summary>
            private readonly UndoableProperty<CategoricalColorScheme> defaultScheme;
            /// <summary>
            /// Starts as CreateDefaultCategoricalColorScheme. After pre-3.1 conversion its
            /// implementation is cleared, since the rules now hold the mapping.
            /// </summary>
            private readonly UndoableProperty<CategoricalColorScheme> colorScheme;
            #region Public instance interface

            /// <summary>
            /// Declares when the obsolete ColorMap relay fires; see ColorMap_.
            /// </summary>
            private static readonly StatelessDependencyDeclarer ColorMapTrigger = ColorMap_;

            /// <summary>
            /// A collection of property names associated with the <see cref="ColorAxis.CategoricalColorAxis"/> type.
            /// </summary>
            [ApiVersion("2.0")]
            public new abstract class PropertyNames : CategoricalAxis.PropertyNames
            {
                [DoNotUseOutsideAssembly]
                internal static readonly PropertyName DefaultScheme = CreatePropertyName("DefaultScheme");

                /// <summary>
                /// The name of the <see cref="ColorAxis.CategoricalAxis"/> &gt; <see cref="ColorAxis.CategoricalColorAxis.ColorScheme"/> property.
                /// </summary>
                [ApiVersion("2.0")]
                [Obsolete("Use Coloring instead.")]
                public static readonly PropertyName ColorScheme = CreatePropertyName("ColorScheme");

                /// <summary>
                /// The name of the <see cref="ColorAxis.CategoricalAxis"/> &gt; <see cref="ColorAxis.CategoricalColorAxis.ColorMap"/> property.
                /// </summary>    
                [ApiVersion("2.2.0")]
                [Obsolete("Use Coloring instead.")]
                public new static readonly PropertyName ColorMap = CreatePropertyName("ColorRelay");
            }

            /// <summary>
            /// Event relays are not part of the serialized state, so both constructors call this.
            /// </summary>
            private void InitEventRelays()
            {
                this.CreateEventRelay(PropertyNames.ColorMap, ColorMapTrigger);
            }

            /// <summary>
            /// Fires when the parent ColorAxis's rule list changes, or when the Items of any
            /// categorical rule inside it change. It finds that parent through Context, so it
            /// relies on this sub-axis sitting under a ColorAxis.
            /// </summary>
            private static Trigger ColorMap_(DocumentNode node)
            {
                var me = (CategoricalColorAxis) node;
                var colorAxis = me.Context.GetAncestor<ColorAxis>();
                return Trigger.CreateCompositeTrigger(
                    Trigger.CreatePropertyTrigger(colorAxis.Coloring_TriggerUseOnly, Coloring.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(colorAxis.Coloring_TriggerUseOnly, typeof(CategoricalColorRule), CategoricalColorRule.PropertyNames.Items));
            }

            /// <summary>
            /// The currently active color scheme for this axis. (for categorical axis)
            /// </summary>
            [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
            [ApiVersion("2.0")]
            [Obsolete("Use ColorMap instead.")]
            public CategoricalColorScheme ColorScheme
            {
                get { return this.colorScheme.Value; }
                internal set
                {
                    // Rejects null. The internal ColorAxis.ColorScheme setter calls this with a
                    // value that has already been checked there.
                    Robustness.ValidateArgumentNotNull("ColorScheme", value);
                    this.colorScheme.Value = value;
                }
            }

            /// <summary>
            /// The color map associated to this axis
            /// </summary>
            [ApiVersion("2.2.0")]
            [Obsolete("Use Coloring instead")]
            public ColorMap ColorMap => ColorScheme.ColorMap;

            [DoNotUseOutsideAssembly]
            internal CategoricalColorScheme DefaultScheme
            {
                get { return this.defaultScheme.Value; }
                set { this.defaultScheme.Value = value; }
            }
            #endregion

            #region Internal instance interface
            internal CategoricalColorAxis(AxisConfiguration configuration)
                : base(configuration)
            {
                // The relay is set up after both properties are created, since it is the last step
                // of both constructors.
                this.CreateProperty(PropertyNames.DefaultScheme, out this.defaultScheme, null);
                this.CreateProperty(PropertyNames.ColorScheme, out this.colorScheme, CategoricalColorScheme.CreateDefaultCategoricalColorScheme());
                this.InitEventRelays();
            }

            private CategoricalColorAxis(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Reads the properties under the same names GetObjectData writes them with.
                this.DeserializeProperty(info, context, PropertyNames.DefaultScheme, out this.defaultScheme);
                this.DeserializeProperty(info, context, PropertyNames.ColorScheme, out this.colorScheme);
                // Recreated after deserialization because relays are not stored.
                this.InitEventRelays();
            }

            /// <inheritdoc cref="Element.GetObjectData"/>
            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                // The base data is written first, then both schemes, mirroring the deserialization
                // constructor.
                this.SerializeProperty(info, context, this.defaultScheme);
                this.SerializeProperty(info, context, this.colorScheme);
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Uses a general single-axis configuration in categorical mode, so only the categorical
        /// sub-axis is created.
        /// </summary>
        internal ColorAxis(string name)
            : this(name, AxisConfiguration.GeneralSingleAxis(AxisMode.Categorical))
        {
        }

        /// <summary>
        /// Creates the sub-axes, rule collections and kept values in order, then the event relays
        /// and runtime properties, which read those fields.
        /// </summary>
        internal ColorAxis(string name, AxisConfiguration configuration)
            : base(name, configuration)
        {
            this.CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendColorItem(true, true), out this.legendItem);

            // A configuration that supports several modes gets both sub-axes, so switching
            // AxisMode later finds a sub-axis for either mode.
            if (configuration.PreferredAxisMode == AxisMode.Categorical || configuration.SupportsAxisModes)
            {
                this.CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new CategoricalColorAxis(configuration), out this.categoricalAxis);
            }

            if (configuration.PreferredAxisMode == AxisMode.Continuous || configuration.SupportsAxisModes)
            {
                this.CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new ContinuousColorAxis(configuration), out this.continuousAxis);
            }

            // The live rules start empty here; rules are filled in when PerformReset later sees a
            // changed expression.
            this.CreateReadOnlyProperty(PrivatePropertyNames.Rules, new Coloring(), out this.rules);
            this.CreateReadOnlyProperty(PrivatePropertyNames.DefaultCategoricalRules, Coloring.CreateCategoricalDefaultColoring(), out this.defaultCategoricalRules);
            this.CreateReadOnlyProperty(PrivatePropertyNames.DefaultContinuousRules, Coloring.CreateContinuousDefaultColoring(), out this.defaultContinuousRules);
            this.CreateProperty(PrivatePropertyNames.DefaultDefaultColor, out this.defaultDefaultColor, ColorPalette.DefaultColor);
            // Seeded with the current expression. The first PerformReset therefore compares
            // against it rather than seeing null, which would skip the reset.
            this.CreateProperty(PrivatePropertyNames.KeptExpression, out this.keptExpression, this.Expression);
            this.CreateProperty(PrivatePropertyNames.KeptDataType, out this.keptDataType, this.DataType);
            // Runs last because the relays and computers read the fields assigned above.
            this.InitRuntimeProperties(out leafIndexToColorMap, out axisExpressionDisplayNameToDataType);
        }

        /// <summary>
        /// Shared by both constructors. The out parameters let a helper assign the readonly runtime
        /// property fields, and the relays are created here as well because relays are not
        /// serialized.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<ImmutableDictionary<int, ImmutablePair<bool, ColorInfo>>> leafIndexToColorMap, out RuntimeProperty<ImmutableDictionary<string, DataType>> axisExpressionDisplayNameToDataType)
        {
            this.CreateEventRelay(PropertyNames.DefaultColor, DefaultColorTrigger);
            this.CreateEventRelay(PropertyNames.RuleDefinition, RuleDefinitionTrigger);
            this.CreateRuntimeProperty(PrivatePropertyNames.LeafIndexToColorMap, out leafIndexToColorMap, LeafIndexToColorMapTrigger, LeafIndexToColorMapComputer);
            this.CreateRuntimeProperty(PrivatePropertyNames.AxisExpressionDisplayNames, out axisExpressionDisplayNameToDataType, AxisExpressionDisplayNameToDataTypeTrigger, AxisExpressionDisplayNameToDataTypeCompute);
        }

        /// <summary>
        /// Fires on Coloring.DefaultColor of the raw rules, which keeps the public DefaultColor
        /// relay in step with the rule collection.
        /// </summary>
        private static Trigger DefaultColorTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ColorAxis) node).Coloring_TriggerUseOnly, Coloring.PropertyNames.DefaultColor);
        }

        #region Internal and protected instance interface

        #region Event handlers

        /// <inheritdoc cref="DocumentNode.DeclareInternalEventHandlers" />
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);

            // PerformReset keeps the KeptExpression invariant and is triggered by PlotExpression
            // changes. The Coloring getter calls EnsureInvariantHolds with the same name, so rules
            // are brought up to date before anyone reads them.
            eventManager.AddInvariantKeeper(PerformReset,
                PrivatePropertyNames.KeptExpression,
                Trigger.CreatePropertyTrigger(this, PropertyNames.PlotExpression));
        }
        #endregion

        internal void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
        {
            // Consumers recompute rule definitions when the RuleDefinition relay fires, that is,
            // on an axis mode change or a rule calculation change.
            triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.RuleDefinition));
        }

        internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, Trellis trellis)
        {
            // Nothing is configured for an axis with no expression.
            if (this.PlotExpression.IsEmpty)
            {
                return;
            }

            // If the axis cannot be added to the type check context, its rules are left out of the
            // configuration.
            if (!RuleDefinitionConfigurationBuilder.TryAddAxisToTypeCheckContext(this, configurationBuilder))
            {
                return;
            }

            // The rule results are keyed by ColorRuleCalculationColumn, which is "ColorColumn"
            // when the axis is forced in as a measure and the axis name otherwise.
            var contextBuilder = RuleDefinitionContextBuilder.CreateForSingleColumn(this.rules.DocumentNodeId, this.ColorRuleCalculationColumn, Coloring.ColoringPlaceHolderColumn);

            this.rules.ConfigureRuleDefinitions(configurationBuilder, contextBuilder, trellis, this);
        }

        [Protected]
        internal override bool ForceIncludeAsMeasureCore
        {
            // True only for a single expression in categorical mode whose rules ask for the color
            // column in the plot view. The measure is then named ForcedMeasureNameCore.
            get { return PlotExpression.IsSingle && this.AxisMode == AxisMode.Categorical && this.rules.IncludeColorColumnInPlotView; }
        }

        [Protected]
        internal override string ForcedMeasureNameCore
        {
            get { return "ColorColumn"; }
        }

        internal override bool InitFrom(Axis sourceAxis)
        {
            // A false result from the base stops the copy before any rules are touched.
            if (!base.InitFrom(sourceAxis)) return false;
            var colorAxis = sourceAxis as ColorAxis;
            if (colorAxis == null)
                return false;

            // Copies the source axis's rules into this axis's existing collection instead of
            // sharing the source's instance.
            this.Coloring.Apply(colorAxis.Coloring);
            return true;
        }

        /// <summary>
        /// Rules can be added only for a single expression. A continuous one qualifies if none of
        /// its parts bins or bins by time span. A categorical one qualifies only if it is exactly
        /// one simple column, so two columns such as a region and a year return false.
        /// </summary>
        internal bool CanAddRules()
        {
            var plot = PlotExpressionParsed.Create(this.Expression, this);
            if (plot.IsEmpty || plot.IsMultiple)
            {
                return false;
            }
            if (plot.IsContinuous)
            {
                if (plot.AxisExpressions.Any(aep => aep.IsBinning || aep.IsBinByTimeSpan))
                {
                    return false;
                }
                return true;
            }
            return plot.AxisExpressions.Count == 1 && plot.AxisExpressions[0].IsSimpleColumn;
        }

        /// <summary>
        /// Brings the rules in line with a changed plot expression, then records the current
        /// expression and data type. Changes that leave the grouping the same keep the user's
        /// rules.
        /// </summary>
        internal void PerformReset()
        {
            var parsed = this.PlotExpression;
            // A null kept expression, as after persistence loading, skips every reset branch and
            // only records the current state.
            if (this.keptExpression.Value != null)
            {
                // Returns without recording, so once the syntax error is fixed the new text is
                // compared with the last valid expression.
                if (!String.IsNullOrEmpty(parsed.ErrorDisplayMessage))
                {
                    // Syntax error.
                    return;
                }
                // The text is unchanged, so there is nothing to reset and nothing to record.
                if (this.keptExpression.Value.Equals(parsed.ToString()))
                {
                    return;
                }
                PlotExpressionParsed oldPlot = PlotExpressionParsed.Create(this.keptExpression.Value, this);
                DataManager dataManager = this.Context.GetService<DataManager>();
                DataTable table = this.Context.GetService<VisualizationData>().DataTableReference;

                // An emptied expression clears all rules. Going from empty to non-empty forces a
                // full default reset.
                if (parsed.IsEmpty)
                {
                    this.rules.Clear();
                }
                else if (oldPlot.IsEmpty)
                {
                    ((IColoringHost)this).ResetColoring(this.rules, true);
                }
                else if (table == null || !GroupMarkedModel.GroupedColumnEquivalent(parsed, oldPlot, dataManager, table))
                {
                    // Continuous to continuous: the reset is forced only if text data or time-span
                    // binning is involved on either side. Otherwise ResetColoring is called with
                    // enforce false and applies only a preferred template, if there is one.
                    if (oldPlot.IsContinuous && this.AxisMode == AxisMode.Continuous)
                    {
                        bool isContinuousColumnGrouping = this.DataType == DataType.String ||
                            keptDataType.Value == DataType.String ||
                            parsed.AxisExpressions.Any(delegate (AxisExpressionParsed aep) { return aep.IsBinByTimeSpan; }) ||
                            oldPlot.AxisExpressions.Any(delegate (AxisExpressionParsed aep) { return aep.IsBinByTimeSpan; });
                        ((IColoringHost) this).ResetColoring(this.rules, isContinuousColumnGrouping);
                    }
                    else
                    {
                        ((IColoringHost)this).ResetColoring(this.rules, true);
                    }
                }
            }
            // Recorded in every branch that gets this far, including when nothing was reset.
            this.keptExpression.Value = parsed.ToString();
            this.keptDataType.Value = this.DataType;
        }
        #endregion

        #region Public members

        [ApiVersion("2.0")]
        public LegendColorItem LegendItem
        {
            // Created once as a read-only property, shown in the legend and serialized with the
            // axis.
            get { return this.legendItem; }
        }

        /// <summary>
        /// Gets greater access to <see cref="ColorAxis"/> when the <see cref="Elteno.Dxp.Application.Visuals.AxisMode"/>
        /// is <b>Categorical</b>. Otherwise the property is null.
        /// </summary>
        [ApiVersion("2.0")]
        public CategoricalColorAxis Categorical
        {
            get { return this.categoricalAxis; }
        }

        /// <summary>
        /// Gets greater access to <see cref="ColorAxis"/> when the <see cref="Elteno.Dxp.Application.Visuals.AxisMode"/>
        /// is <b>Continuous</b>. Otherwise the property is null.
        /// </summary>
        [ApiVersion("2.0")]
        public ContinuousColorAxis Continuous
        {
            get { return this.continuousAxis; }
        }

        /// <summary>
        /// Gets or sets the Color for this axis when no marking is applied.
        /// </summary>
        [ApiVersion("2.0")]
        public Color DefaultColor
        {
            // Reads through Coloring, so the KeptExpression invariant is enforced first; the value
            // lives in the rule collection.
            get { return this.Coloring.DefaultColor; }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                this.Coloring.DefaultColor = value;
            }
        }

        /// <summary>
        /// Returns the Coloring collection.
        /// </summary>
        [ApiVersion("3.1.0")]
        public Coloring Coloring
        {
            get
            {
                // May run PerformReset, which can replace the rules, before the collection is
                // returned.
                EnsureInvariantHolds(PrivatePropertyNames.KeptExpression);
                return this.rules;
            }
        }

        /// <summary>
        /// Returns the rules without enforcing the invariant. It is for trigger declarations and
        /// relays, which must not cause a reset while they are being set up.
        /// </summary>
        internal Coloring Coloring_TriggerUseOnly
        {
            get { return this.rules; }
        }

        internal Coloring DefaultCategoricalColoring
        {
            get { return this.defaultCategoricalRules; }
            // The readonly field keeps its instance; SetColoring copies the given collection's
            // contents into it.
            set { this.defaultCategoricalRules.SetColoring(value, true); }
        }

        internal Coloring DefaultContinuousColoring
        {
            get { return this.defaultContinuousRules; }
            // Copies into the existing collection, as the categorical setter does.
            set { this.defaultContinuousRules.SetColoring(value, true); }
        }

        internal Color DefaultDefaultColor
        {
            get { return this.defaultDefaultColor.Value; }
            set
            {
                this.defaultDefaultColor.Value = value;
            }
        }

        internal ImmutableDictionary<string, DataType> AxisExpressionDisplayNameToDataType
        {
            get { return axisExpressionDisplayNameToDataType.Value; }
        }

        /// <summary>
        /// The getter picks the scheme for the current mode. The setter sends a value to the
        /// sub-axis matching its runtime type and throws if that sub-axis was never created.
        /// </summary>
        internal ColorScheme ColorScheme
        {
            get
            {
                return Raw_ColorScheme;
            }
            set
            {
                Robustness.ValidateArgumentNotNull("ColorScheme", value);

                var cont = value as ContinuousColorScheme;
                if (cont != null)
                {
                    if (this.continuousAxis == null)
                        throw new InvalidOperationException("Cannot set a continuous color scheme on a categorical axis.");
                    this.continuousAxis.ColorScheme = cont;
                }

                // A scheme that is neither continuous nor categorical matches no branch and
                // changes nothing.
                var cat = value as CategoricalColorScheme;
                if (cat != null)
                {
                    if (this.categoricalAxis == null)
                        throw new InvalidOperationException("Cannot set a categorical color scheme on a continuous axis.");
                    this.categoricalAxis.ColorScheme = cat;
                }
            }
        }

        /// <summary>
        /// In continuous mode this returns the continuous scheme when that sub-axis exists.
        /// Otherwise it falls back to the categorical scheme, and returns null only when neither
        /// sub-axis exists.
        /// </summary>
        private ColorScheme Raw_ColorScheme
        {
            get
            {
                if (this.AxisMode == AxisMode.Continuous && this.continuousAxis != null)
                    return this.continuousAxis.ColorScheme;
                if (this.categoricalAxis != null)
                    return this.categoricalAxis.ColorScheme;
                return null;
            }
        }

        /// <inheritdoc cref="Element.GetService"/>
        protected override object GetService(Type serviceType)
        {
            // Inside a CrossTablePlot these lookups fall through to the base, so the plot's own
            // host is found.
            if (serviceType == typeof(IColoringHost) || serviceType == typeof(IRuleHost))
            {
                // The economy view shares the same axes between the inner and outer plots for performance reasons
                // Don't let it share rule collections and color host too though.
                if (Context.GetAncestor<CrossTablePlot>() == null)
                    return this;
            }
            if (serviceType == typeof(IColorMap))
            {
                // IColorMap is answered by this axis in every context, including inside a
                // CrossTablePlot.
                return this;
            }
            return base.GetService(serviceType);
        }

        #endregion

        #region Internal and private instance interface

        #region Persistence support

        private ColorAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The sub-axes and legend item are read by name; a sub-axis that was never created is
            // read back as whatever was stored for it.
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out this.categoricalAxis);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out this.continuousAxis);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out this.legendItem);

            // The version the stream was written with decides which of the branches below read the
            // data.
            PersistenceVersionAttribute persistedVersion = this.GetPersistedVersion(info, context, typeof(ColorAxis));
            // Streams older than 6.0 have no rule collections: the live rules are built from the
            // stored DefaultColor value, the defaults are recreated, and the Pre31Coloring flag
            // tells ResolveCompatibility to convert the old schemes.
            if (persistedVersion.IsLessThan(6, 0))
            {
                // A pre-DataScheme version.
                this.CreateReadOnlyProperty(PrivatePropertyNames.Rules, new Coloring(), out this.rules);
                this.rules.DefaultColor = (Color)info.GetValue("DefaultColor", typeof(Color));
                this.CreateReadOnlyProperty(PrivatePropertyNames.DefaultCategoricalRules, Coloring.CreateCategoricalDefaultColoring(), out this.defaultCategoricalRules);
                this.CreateReadOnlyProperty(PrivatePropertyNames.DefaultContinuousRules, Coloring.CreateContinuousDefaultColoring(), out this.defaultContinuousRules);
                this.AddCompatibilityItem(context, "Pre31Coloring", true);
            }
            else
            {
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, out this.rules);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultCategoricalRules, out this.defaultCategoricalRules);
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultContinuousRules, out this.defaultContinuousRules);
            }

            // DefaultDefaultColor exists only from version 8.0; older streams get the palette
            // default.
            if (persistedVersion.GreaterThanOrEqual(8, 0))
            {
                this.DeserializeProperty(info, context, PrivatePropertyNames.DefaultDefaultColor, out this.defaultDefaultColor);
            } else
            {
                this.CreateProperty(PrivatePropertyNames.DefaultDefaultColor, out this.defaultDefaultColor, ColorPalette.DefaultColor);
            }

            // A persistence load starts the kept values as null, so the first PerformReset records
            // the loaded expression instead of resetting the loaded rules. Other serialization
            // contexts carry the kept values over.
            if (context.IsPersistenceSerialization())
            {
                this.CreateProperty(PrivatePropertyNames.KeptExpression, out this.keptExpression, null);
                this.CreateProperty(PrivatePropertyNames.KeptDataType, out this.keptDataType, null);
            }
            else
            {
                this.DeserializeProperty(info, context, PrivatePropertyNames.KeptExpression, out this.keptExpression);
                this.DeserializeProperty(info, context, PrivatePropertyNames.KeptDataType, out this.keptDataType);
            }
            // Relays and runtime properties are recreated last, as in the normal constructor.
            this.InitRuntimeProperties(out leafIndexToColorMap, out axisExpressionDisplayNameToDataType);
        }

        /// <inheritdoc cref="Element.GetObjectData"/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the same names the deserialization constructor reads. The kept values are
            // left out for persistence, matching the null values created when loading.
            base.GetObjectData(info, context);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, this.categoricalAxis);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, this.continuousAxis);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, this.legendItem);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, this.rules);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultCategoricalRules, this.defaultCategoricalRules);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultContinuousRules, this.defaultContinuousRules);
            this.SerializeProperty(info, context, this.defaultDefaultColor);
            if (!context.IsPersistenceSerialization())
            {
                this.SerializeProperty(info, context, this.keptExpression);
                this.SerializeProperty(info, context, this.keptDataType);
            }
        }

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // The flag is set only by the pre-6.0 branch of the deserialization constructor.
            if (compatibilityItems.Get(this, "Pre31Coloring") != null)
            {
                this.HandlePre31Compatibility(compatibilityItems);
            }
        }

        /// <summary>
        /// Converts pre-3.1 schemes into rules. The active scheme becomes the live rules, or,
        /// inside a CrossTablePlot with continuous color shown, the plot's shared default numeric
        /// rules. The default schemes become the default rule collections, and the old scheme data
        /// is then cleared.
        /// </summary>
        private void HandlePre31Compatibility(CompatibilityItemCollection compatibilityItems)
        {
            // Initial rules
            if (!this.PlotExpression.IsEmpty)
            {
                if (this.AxisMode == AxisMode.Continuous && this.continuousAxis != null)
                {
                    CrossTablePlot crosstablePlot = this.Context.GetAncestor<CrossTablePlot>();

                    if (crosstablePlot != null)
                    {
                        // Reads the stored ShowContinuousColor value of the plot from the
                        // compatibility items; without it, nothing is converted for the plot.
                        if (((bool)compatibilityItems.Get(crosstablePlot, CrossTablePlot.PropertyNames.ShowContinuousColor.Internals.Name)))
                        {
                            // Creates the plot's default numeric rule collection if missing, so
                            // the conversion has a target and later lookups reuse it.
                            if (crosstablePlot.Colorings.DefaultNumericReference == null)
                            {
                                Coloring rulesDefault = crosstablePlot.Colorings.AddNew(Resources.ColorRuleCollectionsDefaultNumeric);
                                crosstablePlot.Colorings.DefaultNumericReference = rulesDefault;
                            }

                            InitRulesFromScheme(crosstablePlot.Colorings.DefaultNumericReference, this.continuousAxis.ColorScheme);
                            // The plot's shared legend item takes this axis's legend visibility.
                            crosstablePlot.Colorings.LegendItem.Visible = this.LegendItem.Visible;
                        }
                    }
                    else
                    {
                        InitRulesFromScheme(this.Coloring, this.continuousAxis.ColorScheme);
                    }
                }
                else if (this.AxisMode == AxisMode.Categorical && this.categoricalAxis != null)
                {
                    InitRulesFromScheme(this.Coloring, this.categoricalAxis.ColorScheme);
                }
            }

            // Default rule collections
            if (this.continuousAxis != null)
            {
                // Inside a CrossTablePlot the axes are shared between rule sets, so the continuous
                // default collection is left alone.
                if (this.Context.GetAncestor<CrossTablePlot>() == null)
                {
                    // The economy view shares set of color axes between all the rule sets, don't try to set them in that case.
                    InitRulesFromScheme(this.DefaultContinuousColoring, this.continuousAxis.DefaultScheme);
                }
            }
            if (this.categoricalAxis != null)
            {
                InitRulesFromScheme(this.DefaultCategoricalColoring, this.categoricalAxis.DefaultScheme);
            }

            // Clear old color info that is no longer used
            if (this.continuousAxis != null)
            {
                // Clearing the old schemes after conversion means only the rule collections carry
                // the color data from here on.
                this.continuousAxis.DefaultScheme = null;
            }
            if (this.categoricalAxis != null)
            {
                this.categoricalAxis.DefaultScheme = null;
                // The categorical ColorScheme object stays, but its mapping is emptied because the
                // categorical rule now holds it.
                this.categoricalAxis.ColorScheme.ClearImplementation();
            }
        }

        /// <summary>
        /// Copies the scheme's empty color and title, then adds one continuous rule with a
        /// breakpoint per entry. Value entries become literals, and Min and Max entries become the
        /// open-ended sentinels.
        /// </summary>
        private static void InitRulesFromScheme(Coloring rules, ContinuousColorScheme colorScheme)
        {
            rules.EmptyColor = colorScheme.Raw_EmptyColor;
            rules.DisplayName = colorScheme.Title;
            var rule = rules.AddContinuousColorRule();
            foreach (ContinuousColorEntry entry in colorScheme.Entries.InternalGetArray())
            {
                ConditionValue breakpoint;
                switch (entry.Method)
                {
                    case ColorSchemeMethod.Value:
                        try
                        {
                            // An entry whose value cannot be made into a literal throws
                            // ArgumentException and is skipped, so the rule gets fewer breakpoints
                            // than the scheme had entries.
                            breakpoint = ConditionValue.CreateLiteral(entry.Value);
                        }
                        catch (ArgumentException)
                        {
                            continue;
                        }
                        break;
                    case ColorSchemeMethod.Min:
                        breakpoint = ConditionValue.MinValue;
                        break;
                    case ColorSchemeMethod.Max:
                        breakpoint = ConditionValue.MaxValue;
                        break;
                    default:
                        // An unknown method stops the conversion with an exception instead of
                        // adding a breakpoint.
                        throw new EnumNotImplementedException<ColorSchemeMethod>(entry.Method);
                }
                rule.Breakpoints.Add(breakpoint, entry.Color);
            }
        }

        /// <summary>
        /// Copies the title and adds one categorical rule filled from the scheme's
        /// category-to-color map and category order.
        /// </summary>
        private static void InitRulesFromScheme(Coloring rules, CategoricalColorScheme colorScheme)
        {
            rules.DisplayName = colorScheme.Title;
            var rule = rules.AddCategoricalColorRule();
            IDictionary<CategoryKey, Color> map;
            IList<CategoryKey> categories; // okay to get the map directly as we've just created it from scratch
            colorScheme.GetImplementation(out map, out categories);
            rule.InitializeFromPre31(map, categories);
        }
        #endregion

        #region Coloring support

        /// <summary>
        /// Builds a per-row color cursor. Cursor 0 is the default color cursor and cursor k belongs
        /// to the k-th rule. The rule index column chooses among them, so a row with value 2 takes
        /// its color from the second rule's cursor.
        /// </summary>
        internal IDataRowCompatibleCursor<ColorInfo> CreateColorCursor(bool isTrellising, int trellisFeatureIndex, DataRowCursorBuilder cursorBuilder)
        {
            // With no column, or when trellising is asked for with a negative feature index, every
            // row gets the rules' default color.
            if (Column == null || (isTrellising && trellisFeatureIndex < 0))
            {
                return ConditionalColoring.ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(rules.DefaultColor), cursorBuilder, Visualization.GetTransparency(this));
            }

            DataView2 view = this.View;

            IDataColumn ruleIndexColumn;
            // Looks for the rule index column under the same measure name that
            // LeafIndexToColorMapComputer uses.
            bool hasRuleIndexColumn = view.TryGetColumn(PlotDataModelNames.GetRuleIndexColumnName(ForceIncludeAsMeasureCore ? ForcedMeasureNameCore : Name), out ruleIndexColumn);
            if (!hasRuleIndexColumn)
            {
                // Without a rule index column no rule can be chosen per row, so only the default
                // cursor is returned.
                return this.CreateDefaultColorCursor(cursorBuilder);
            }

            if (!isTrellising || !Coloring.EvaluatePerTrellis)
            {
                // If we're evaluating the coloring once for all trellises, use the trellis feature index 0.
                // Currently, trellising is the only thing that depends on more the one feature index, but in principle it could also be hierarchical axes.
                trellisFeatureIndex = 0;
            }

            using (Timing.BeginBlock("ColorAxis.CreateColorCursor"))
            {
                // Order matters: the default cursor must sit at index 0 so that rule positions
                // line up with the one-based rule index values.
                var cursors = new List<IDataRowCompatibleCursor<ColorInfo>>();
                IDataRowCompatibleCursor<ColorInfo> defaultColorCursor = CreateDefaultColorCursor(cursorBuilder);
                cursors.Add(defaultColorCursor);

                // Exactly one cursor is added per rule, because an unknown rule type throws, so
                // the list stays aligned with the rule index values.
                foreach (var rule in Coloring)
                {
                    if (rule is ContinuousColorRule)
                    {
                        var continuousRule = (ContinuousColorRule)rule;
                        // Results are keyed by the axis name and the trellis feature index, which
                        // is 0 unless per-trellis evaluation applies.
                        var ruleResultKey = new RuleResultKey(new CategoryKey(Name), trellisFeatureIndex);
                        if (this.AxisMode == AxisMode.Continuous)
                        {
                            IDataRowCompatibleCursor<ColorInfo> cursor = continuousRule.CreateColorCursor(Column, ruleResultKey, ColorInfo.FromColor(Coloring.EmptyColor), cursorBuilder);
                            cursors.Add(cursor);
                        }
                        else
                        {
                            // A continuous rule cannot color categorical values, so its rows get
                            // the empty color.
                            cursors.Add(ConditionalColoring.ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(Coloring.EmptyColor), cursorBuilder, Visualization.GetTransparency(this)));
                        }
                    }
                    else if (rule is CategoricalColorRule)
                    {
                        var categoricalRule = (CategoricalColorRule)rule;
                        if (this.AxisMode == AxisMode.Categorical)
                        {
                            CategoryMapper categoryMapper = this.Categorical.RowMapper;
                            // Without a hierarchy there are no categories to index, so a fixed
                            // default color is used.
                            if (categoryMapper.Hierarchy == null)
                            {
                                IDataRowCompatibleCursor<ColorInfo> colorCursor = ConditionalColoring.ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(Coloring.DefaultColor), cursorBuilder, Visualization.GetTransparency(this));
                                cursors.Add(colorCursor);
                            }
                            else
                            {
                                // Colors are listed in category order and chosen per row by
                                // category index, so the list order must match
                                // CreateCategoryIndicesCursor.
                                List<ColorInfo> colors = categoricalRule.GetColorsForCategories(categoryMapper.GetCategoriesKeySet()).ToList();
                                IDataRowCompatibleCursor<ColorInfo> colorCursor = ConditionalColoring.ColorCursors.CreateIndexedColorCursor(categoryMapper.CreateCategoryIndicesCursor(cursorBuilder), colors, cursorBuilder, Visualization.GetTransparency(this));
                                cursors.Add(colorCursor);
                            }
                        }
                        else
                        {
                            // In continuous mode a categorical rule colors by raw value. The
                            // cursor reads the implementation column, or a formatted "[a].[b]"
                            // hierarchy path when there is none, and unknown values get the empty
                            // color.
                            CategoricalColorRule.CategoricalColorMap valueToColorMap = categoricalRule.CreateValueToColorMap();
                            CxxDataColumn implColumn = DataColumn.GetImplementationColumn(Column);
                            IDataRowCompatibleCursor<ColorInfo> colorCursor = ConditionalColoring.ColorCursors.CreateByValueColorCursor(implColumn == null ? (IDataRowCompatibleCursor)cursorBuilder.CreateFormattedNodePath(DataColumn.GetImplementationHierarchy(Column), "[", "].[", "]", false) : cursorBuilder.Create(implColumn), Column.Properties.DataType, ColorInfo.FromColor(Coloring.EmptyColor), valueToColorMap.GetColorForValue, cursorBuilder, Visualization.GetTransparency(this));
                            cursors.Add(colorCursor);
                        }
                    }
                    else if (rule is ConditionalColorRule)
                    {
                        IDataRowCompatibleCursor<ColorInfo> cursor = ConditionalColoring.ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(((ConditionalColorRule)rule).Color), cursorBuilder, Visualization.GetTransparency(this));
                        cursors.Add(cursor);
                    }
                    else
                    {
                        throw new System.NotImplementedException("Unsupported rule type");
                    }
                }

                // EmptyColor is given to the composite as its fallback color.
                return ConditionalColoring.ColorCursors.CreateCompositeColorCursor(cursorBuilder.Create<int>(ruleIndexColumn), cursors, ColorInfo.FromColor(Coloring.EmptyColor), cursorBuilder);
            }
        }

        private IDataRowCompatibleCursor<ColorInfo> CreateDefaultColorCursor(DataRowCursorBuilder cursorBuilder)
        {
            // Modes other than categorical use the continuous default.
            if (this.AxisMode == AxisMode.Categorical)
            {
                return this.CreateDefaultCategoricalColorCursor(cursorBuilder);
            }
            return this.CreateDefaultContinuousColorCursor(cursorBuilder);
        }

        /// <summary>
        /// Uses the row mapper's transformed numeric values when available. Otherwise every row
        /// gets the fixed default color.
        /// </summary>
        private IDataRowCompatibleCursor<ColorInfo> CreateDefaultContinuousColorCursor(DataRowCursorBuilder cursorBuilder)
        {
            ExpressionCursorBuilder<double> numericCursorBuilder;
            bool numericBins = this.RowMapper.TryCreateTransformedNumericCursor(out numericCursorBuilder);
            if (!numericBins)
            {
                return ConditionalColoring.ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(rules.DefaultColor), cursorBuilder, Visualization.GetTransparency(this));
            }
            return ConditionalColoring.ColorCursors.CreateDefaultColorCursor(numericCursorBuilder, ColorInfo.FromColor(Coloring.DefaultColor), ColorInfo.FromColor(Coloring.EmptyColor), cursorBuilder, Visualization.GetTransparency(this));
        }

        /// <summary>
        /// When there is no categorical rule, one level and at least one leaf, and the last leaf's
        /// key is the null category, the cursor is told that category together with the default and
        /// empty colors. In every other case rows get the default color.
        /// </summary>
        private IDataRowCompatibleCursor<ColorInfo> CreateDefaultCategoricalColorCursor(DataRowCursorBuilder cursorBuilder)
        {
            CategoryMapper categoryMapper = this.Categorical.RowMapper;
            if ((this.Coloring.GetCategoricalColorRule() == null) &&
                (categoryMapper.LevelCount == 1) &&
                (categoryMapper.LeafCount > 0))
            {
                // A leaf index, not a category index: with LeafCount 4 it is 3, and
                // MapLeafToCategory converts it below.
                int lastCategoryIndex = this.Categorical.RowMapper.LeafCount - 1;
                if (new CategoryKey(new object[] { null }).Equals(CategoryKey.CreateCategoryKeyFromHierarchyNodeIndex(categoryMapper.Hierarchy, lastCategoryIndex)))
                {
                    int lastCategory = categoryMapper.MapLeafToCategory(lastCategoryIndex);
                    return ConditionalColoring.ColorCursors.CreateDefaultColorCursor(
                        categoryMapper.CreateCategoryIndicesCursor(cursorBuilder),
                        lastCategory,
                        ColorInfo.FromColor(Coloring.DefaultColor),
                        ColorInfo.FromColor(Coloring.EmptyColor),
                        cursorBuilder,
                        Visualization.GetTransparency(this)
                    );
                }
            }
            return ConditionalColoring.ColorCursors.CreateFixedColorCursor(ColorInfo.FromColor(Coloring.DefaultColor), cursorBuilder, Visualization.GetTransparency(this));
        }

        internal ColorInfo GetColorForLeafIndex(int zeroBasedLeafIndex)
        {
            // With no rules the cached map is skipped and the default color is returned directly.
            if (this.Coloring.Count == 0)
            {
                return ColorInfo.FromColor(this.Coloring.DefaultColor);
            }

            // The index is zero-based from the first leaf, matching the keys written by
            // LeafIndexToColorMapComputer.
            return this.leafIndexToColorMap.Value[zeroBasedLeafIndex].Second;
        }

        /// <summary>
        /// Answers without the map when the result is fixed: a single categorical rule gives true,
        /// and no rules or no categorical rule gives false. Mixed rule sets read the flag cached
        /// per leaf.
        /// </summary>
        internal bool IsColoredByCategoricalRule(int zeroBasedLeafIndex)
        {
            if (this.Coloring.Count == 1 && this.Coloring[0] is CategoricalColorRule)
            {
                return true;
            }

            if (this.Coloring.Count == 0 || !this.Coloring.OfType<CategoricalColorRule>().Any())
            {
                return false;
            }

            return this.leafIndexToColorMap.Value[zeroBasedLeafIndex].First;
        }

        #endregion

        internal override IContinuousAxis GetContinuousAxis()
        {
            return continuousAxis;
        }

        internal override ICategoricalAxis GetCategoricalAxis()
        {
            return categoricalAxis;
        }

        /// <summary>
        /// Continuous mode returns the default collection itself, and categorical mode returns a
        /// copy. ResetColoring copies each rule either way, so the templates stay unchanged. The
        /// built-in fallback with one rule is used only if the chosen template is null.
        /// </summary>
        private Coloring GetDefaultScheme()
        {
            Coloring defaultScheme = null;

            if (this.AxisMode == AxisMode.Continuous)
            {
                defaultScheme = this.DefaultContinuousColoring;
            }
            else
            {
                defaultScheme = this.DefaultCategoricalColoring.Copy();
            }

            if (defaultScheme != null)
            {
                return defaultScheme;
            }

            defaultScheme = new Coloring(((IColoringHost)this).DefaultColor, ((IColoringHost)this).DefaultEmptyColor);
            if (this.AxisMode == AxisMode.Categorical)
            {
                defaultScheme.AddCategoricalColorRule();
            }
            else
            {
                defaultScheme.AddDefaultContinuousColorRule();
            }
            return defaultScheme;
        }

        #region DataScheme support

        internal CategoryKey ColorRuleCalculationColumn
        {
            get
            {
                // Matches the measure naming in ForceIncludeAsMeasureCore and
                // ForcedMeasureNameCore, so the rule results line up with the column the rules
                // were evaluated on.
                if (this.ForceIncludeAsMeasureCore)
                {
                    return new CategoryKey(this.ForcedMeasureNameCore);
                }
                return new CategoryKey(this.Name);
            }
        }

        /// <summary>
        /// Reads a string property from the data table column behind the first axis expression that
        /// names a qualified column. It returns null when there is no table, no such column, or the
        /// property is not a string.
        /// </summary>
        private string GetDataPropertyValue(string propertyName)
        {
            string expressionColumnName = null;
            string result = null;
            DataTable table = this.Context.GetService<VisualizationData>().DataTableReference;
            if (table != null)
            {
                foreach (AxisExpressionParsed axis in PlotExpression.AxisExpressions)
                {
                    if (axis.ColumnNamesQualified.Count > 0)
                    {
                        expressionColumnName = axis.FirstColumnNameQualified.Name;
                        break;
                    }
                }
                DataColumn column;
                if (expressionColumnName != null &&
                    table.Columns.TryGetValue(expressionColumnName, out column))
                {
                    result = column.Properties.GetProperty(propertyName) as string;
                }
            }
            return result;
        }

        private bool TryGetPreferredColorScheme(out Coloring collection)
        {
            collection = null;
            // Categorical mode looks for a categorical scheme; every other mode looks for a
            // continuous one.
            if (this.AxisMode == AxisMode.Categorical)
            {
                return this.TryGetPreferredCategoricalColorScheme(out collection);
            }
            else
            {
                return this.TryGetPreferredContinuousColorScheme(out collection);
            }
        }

        private bool TryGetPreferredCategoricalColorScheme(out Coloring collection)
        {
            collection = null;
            // A scheme name stored on the data column, if any, names the preferred coloring.
            string defaultName = GetDataPropertyValue("DefaultCategoricalColorScheme");
            if (!String.IsNullOrEmpty(defaultName))
            {
                ColoringTemplateCollection templates = this.Context.GetService<ColoringTemplateCollection>();
                // A coloring template with that name wins. Otherwise a stored categorical scheme
                // with that name is loaded and converted into a fresh rule collection.
                if (templates != null && templates.Contains(defaultName))
                {
                    collection = templates[defaultName];
                }
                else
                {
                    ColorScheme fallback = ColorSchemeManager.LoadCategoricalColorScheme(defaultName, this);
                    if (fallback != null)
                    {
                        collection = new Coloring();
                        InitRulesFromScheme(collection, (CategoricalColorScheme)fallback);
                    }
                }
            }

            // return true if we found something
            return (collection != null);
        }

        private bool TryGetPreferredContinuousColorScheme(out Coloring collection)
        {
            collection = null;
            // Same lookup as the categorical one, but with the continuous scheme property and
            // loader.
            string defaultName = this.GetDataPropertyValue("DefaultContinuousColorScheme");
            if (!String.IsNullOrEmpty(defaultName))
            {
                ColoringTemplateCollection templates = this.Context.GetService<ColoringTemplateCollection>();
                if (templates != null && templates.Contains(defaultName))
                {
                    // The template collection is handed out as is; callers copy from it instead of
                    // adding it.
                    collection = templates[defaultName];
                }
                else
                {
                    ColorScheme fallback = ColorSchemeManager.LoadContinuousColorScheme(defaultName, this);
                    if (fallback != null)
                    {
                        collection = new Coloring();
                        InitRulesFromScheme(collection, (ContinuousColorScheme)fallback);
                    }
                }
            }
            // return true if we found something
            return (collection != null);
        }

        #endregion

        #region IRuleHost Members

        PlaceHolderColumn IRuleHost.PlaceHolderColumn
        {
            // Rule definitions for this axis use the coloring placeholder column, the same one
            // passed in ConfigureRuleDefinitions.
            get { return Coloring.ColoringPlaceHolderColumn; }
        }

        #endregion

        #region IColoringHost Members

        void IColoringHost.ImportColoring(Coloring coloring, bool applyCategoricalAsPalette)
        {
            // Copies the given coloring into the existing rule collection; the flag decides how
            // categorical rules are applied.
            Coloring.SetColoring(coloring, applyCategoricalAsPalette);
        }

        Color IColoringHost.DefaultColor => DefaultColor;

        /// <summary>
        /// Empty color comes from the palette and does not depend on this axis.
        /// </summary>
        Color IColoringHost.DefaultEmptyColor => ColorPalette.DefaultEmptyColor;

        /// <summary>
        /// Runs as one transaction on the rules. A preferred template from the data column is
        /// applied whatever the value of enforce. Without one, nothing changes unless enforce is
        /// true, in which case the rules are rebuilt from the expression and data type.
        /// </summary>
        void IColoringHost.ResetColoring(Coloring rules, bool enforce)
        {
            rules.Transactions.ExecuteTransaction(delegate
            {
                // Search for default color scheme
                Coloring colors;
                if (this.TryGetPreferredColorScheme(out colors))
                {
                    rules.SetColoring(colors, false);
                }
                else if (enforce)
                {
                    // A continuous expression whose first part bins or bins by time span, or
                    // boolean or text data, gets a single categorical rule instead of a gradient.
                    if (this.PlotExpression.IsContinuous &&
                        (((this.PlotExpression.IsEmpty == false) &&
                        ((this.PlotExpression.AxisExpressions[0].IsBinning) ||
                        (this.PlotExpression.AxisExpressions[0].IsBinByTimeSpan))) ||
                        (this.DataType == DataType.Boolean || this.DataType == DataType.String)))
                    {
                        rules.Clear();
                        var rule = rules.AddCategoricalColorRule();
                        var defaultCategoricalRuleCollection = this.DefaultCategoricalColoring;
                        if (defaultCategoricalRuleCollection != null && defaultCategoricalRuleCollection.GetCategoricalColorRule() != null)
                        {
                            var colorPalette = defaultCategoricalRuleCollection.GetCategoricalColorRule().GetPalette();
                            // An empty palette leaves the new rule's own colors in place.
                            if (colorPalette.Count > 0)
                            {
                                // Just setting the color component of the colors from a color palette.
                                // All type and coloring definitions are identical anyway since we just created the rule.
                                rule.SetColors(colorPalette);
                            }
                        }
                    }
                    else if (!this.PlotExpression.IsEmpty)
                    {
                        // Copies the scalar settings and a copy of each rule, so the default
                        // template is never put into the live rules.
                        var newRules = this.GetDefaultScheme();

                        rules.Clear();
                        rules.DefaultColor = newRules.DefaultColor;
                        rules.EmptyColor = newRules.EmptyColor;
                        rules.EvaluatePerColumn = newRules.EvaluatePerColumn;
                        rules.EvaluatePerTrellis = newRules.EvaluatePerTrellis;
                        rules.DisplayName = newRules.DisplayName;
                        foreach (var rule in newRules)
                        {
                            rules.Add(rule.Copy());
                        }
                    }
                    else
                    {
                        // Reached only for an empty expression with no preferred template: all
                        // rules are dropped.
                        rules.Clear();
                    }
                }
            });
        }

        void IColoringHost.ResetColoring()
        {
            ((IColoringHost)this).ResetColoring(this.rules, true);
        }

        List<Pair<Coloring, RuleResultKey>> IColoringHost.GetColoringsAndKeys()
        {
            // Exactly one pair: the live rules keyed by the rule calculation column.
            return new List<Pair<Coloring, RuleResultKey>> { new Pair<Coloring, RuleResultKey>(Coloring, new RuleResultKey(ColorRuleCalculationColumn)) };
        }

        /// <summary>
        /// Removes background rules and adds one rule for the given mode in a single transaction.
        /// Categorical adds a categorical rule, while Gradient and Segment add a continuous rule.
        /// Any other mode only removes.
        /// </summary>
        void IColoringHost.ResetBackgroundColoring(Coloring rules, RuleMode ruleMode)
        {
            rules.Transactions.ExecuteTransaction(delegate
            {
                rules.RemoveAllBackgroundRules();
                if (ruleMode == RuleMode.Categorical)
                {
                    rules.AddCategoricalColorRule();
                }
                else if (ruleMode == RuleMode.Gradient)
                {
                    ((IColoringHost)this).SetDefaultGradient(rules, IntervalMode.Gradient);
                }
                else if (ruleMode == RuleMode.Segment)
                {
                    ((IColoringHost)this).SetDefaultGradient(rules, IntervalMode.Segments);
                }
            });
        }

        /// <summary>
        /// Takes a copy of the continuous rule from the preferred continuous template when there is
        /// one. If that template has no continuous rule, or there is no template, a default
        /// continuous rule is added. The given interval mode is set in every case.
        /// </summary>
        void IColoringHost.SetDefaultGradient(Coloring rules, IntervalMode intervalMode)
        {
            Coloring colors;
            if (TryGetPreferredContinuousColorScheme(out colors))
            {
                var rule = colors.GetContinuousColorRule();
                if (rule == null)
                {
                    rule = rules.AddDefaultContinuousColorRule();
                    rule.IntervalMode = intervalMode;
                }
                else
                {
                    rule = (ContinuousColorRule)rule.Copy();
                    rule.IntervalMode = intervalMode;
                    rules.Add(rule);
                }
            }
            else
            {
                var rule = rules.AddDefaultContinuousColorRule();
                rule.IntervalMode = intervalMode;
            }
        }

        DataType IColoringHost.GetTypeForCategory(ICategoryKey category)
        {
            // Categories carry no column type in categorical mode or without a column, so
            // Undefined is returned.
            if ((this.Column == null) || (this.AxisMode == AxisMode.Categorical))
            {
                return DataType.Undefined;
            }
            return this.Column.Properties.DataType;
        }

        IDataFormatter IColoringHost.GetFormatterForColoring(Coloring coloring)
        {
            var column = this.Column;
            if (column != null)
            {
                // Formats with the column's row value formatter; null when the axis has no column.
                return column.RowValues.Formatter;
            }

            return null;
        }
        #endregion

        #region IColorMap Members

        /// <summary>
        /// Returns the first categorical rule in order. When ensure is true and none exists, a new
        /// categorical rule is added so the caller can write to it.
        /// </summary>
        private IColorMap GetColorMapRuleImplementation(bool ensure)
        {
            foreach (var rule in Coloring)
            {
                var colorMap = rule as CategoricalColorRule;
                if (colorMap != null) return colorMap;
            }

            if (ensure)
            {
                return Coloring.AddCategoricalColorRule();
            }

            return null;
        }

        Color IColorMap.this[CategoryKey category]
        {
            get
            {
                // Reading never creates a rule; with no categorical rule the indexer throws
                // KeyNotFoundException.
                var implementation = this.GetColorMapRuleImplementation(false);
                if (implementation != null)
                    return implementation[category];
                throw new KeyNotFoundException();
            }
            set
            {
                // Writing creates a categorical rule if none exists, so setting a color can add a
                // rule to Coloring.
                this.GetColorMapRuleImplementation(true)[category] = value;
            }
        }

        bool IColorMap.TryGetColor(CategoryKey category, out Color color)
        {
            var implementation = this.GetColorMapRuleImplementation(false);
            if (implementation != null)
                return implementation.TryGetColor(category, out color);
            // With no categorical rule the output is Color.Empty and the result is false.
            color = Color.Empty;
            return false;
        }

        bool IColorMap.Contains(CategoryKey category)
        {
            var implementation = this.GetColorMapRuleImplementation(false);
            return implementation != null && implementation.Contains(category);
        }

        int IColorMap.Count
        {
            get
            {
                var implementation = this.GetColorMapRuleImplementation(false);
                if (implementation != null)
                    return implementation.Count;
                return 0;
            }
        }

        IList<CategoryKey> IColorMap.GetCategories()
        {
            var implementation = this.GetColorMapRuleImplementation(false);
            if (implementation != null)
                return implementation.GetCategories();
            // Returns a new empty list when there is no categorical rule, never null.
            return new List<CategoryKey>();
        }

        int IColorMap.GetIndexByKey(CategoryKey key)
        {
            var implementation = this.GetColorMapRuleImplementation(false);
            if (implementation != null)
                return implementation.GetIndexByKey(key);
            // -1 signals that the key cannot be found because there is no categorical rule.
            return -1;
        }

        CategoryKey IColorMap.GetKeyByIndex(int index)
        {
            var implementation = this.GetColorMapRuleImplementation(false);
            if (implementation != null)
                return implementation.GetKeyByIndex(index);
            // Like the indexer, this throws instead of returning a default when there is no
            // categorical rule.
            throw new KeyNotFoundException();
        }

        void IColorMap.Add(CategoryKey category, Color color)
        {
            // Adds a categorical rule first if none exists.
            this.GetColorMapRuleImplementation(true).Add(category, color);
        }

        void IColorMap.Clear()
        {
            // Clears the first categorical rule's entries. If there is none, one is added first,
            // so clearing an empty map can add a rule.
            this.GetColorMapRuleImplementation(true).Clear();
        }

        IList<KeyValuePair<CategoryKey, Color>> IColorMap.GetItems()
        {
            var implementation = this.GetColorMapRuleImplementation(false);
            if (implementation != null)
                return implementation.GetItems();
            // Returns a new empty list when there is no categorical rule.
            return new List<KeyValuePair<CategoryKey, Color>>();
        }

        Trigger IColorMap.GetChangedTrigger()
        {
            // Uses the same triggers as the sub-axis ColorMap relay: changes to the rule list or
            // to the Items of any categorical rule.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(this.Coloring_TriggerUseOnly, Coloring.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(this.Coloring_TriggerUseOnly, typeof(CategoricalColorRule), CategoricalColorRule.PropertyNames.Items));
        }

        #endregion
        #endregion
    }
}
