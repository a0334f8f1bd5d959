/*
 * Supplies the property-name constants for Visualization and the static computations behind its
 * derived data configuration: PartialDataConfiguration is built from the subclass's
 * ConfigurePlotData and ConfigureRuleDefinitions, and DataConfiguration is derived from it, adding
 * secondary expressions only when several tables are involved. Each computation is a stateless
 * delegate created once in the static constructor, paired with a dependency declarer that returns
 * the triggers it depends on. A nested registry layers the visualization's implicit document-class
 * properties over a snapshot of an outer registry. The marking and highlighting operation classes
 * hold document node handles and act only on the live nodes those handles resolve to when Apply is
 * called.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Abstract class which is the base class for all visualizations.
    /// </summary>
    [ApiVersion("2.0")]
    [PersistenceCompatibilityFieldAdded(56, 0, "HorizontalLegend", typeof(bool))]
    [PersistenceVersion(56, 0), Serializable]
    [ToolContext]
    public abstract partial class Visualization : VisualContent, IPlotConfigureService, IPlotDataConfigurationProvider, IPlotActiveRangeProvider, IPlotSortOrderProvider, IDefinesImplicitDataProperties
    {
        /// <summary>Names of properties in a <see cref="Visualization"/> object.</summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : VisualContent.PropertyNames
        {
            /// <summary>
            /// The name of the <see cref="Description"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Description = CreatePropertyName(nameof(Description));

            /// <summary>
            /// The name of the <see cref="ShowDescription"/> property.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName ShowDescription = CreatePropertyName(nameof(ShowDescription));

            /// <summary>
            /// The name of the <see cref="Transparency"/> property.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName Transparency = CreatePropertyName(nameof(Transparency));

            /// <summary>
            /// The name of the <see cref="UseSeparateColorForMarkedItems"/> property.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName UseSeparateColorForMarkedItems = CreatePropertyName(nameof(UseSeparateColorForMarkedItems));

            internal static readonly PropertyName DescriptionExpression = CreatePropertyName(nameof(DescriptionExpression));

            internal static readonly PropertyName HighlightMask = CreatePropertyName(nameof(HighlightMask));

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName DescriptionStyle = CreatePropertyName(nameof(DescriptionStyle));

            /// <summary>
            /// Name under which the first-stage configuration is stored; DataConfigurationTrigger
            /// depends on it together with MultipleTableMatches.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName PartialDataConfiguration = CreatePropertyName(nameof(PartialDataConfiguration));

            /// <summary>
            /// Name of the final configuration produced by DataConfigurationCompute from the
            /// partial one.
            /// </summary>
            internal static readonly PropertyName DataConfiguration = CreatePropertyName(nameof(DataConfiguration));

            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName SelectorStyle = CreatePropertyName(nameof(SelectorStyle));

            /// <summary>
            /// Read by PartialDataConfigurationCompute and copied into the builder before the
            /// subclass configures plot data.
            /// </summary>
            internal static readonly PropertyName FillTimeSeriesGaps = CreatePropertyName(nameof(FillTimeSeriesGaps));

            /// <summary>
            /// Built as a FontPropertyName with a font category rather than through
            /// CreatePropertyName, so it carries the description-text category with it.
            /// </summary>
            internal static readonly PropertyName DescriptionFont = new FontPropertyName("DescriptionFont", FontCategory.DescriptionText);

            /// <summary>
            /// DataConfigurationTrigger depends on this name, and DataConfigurationCompute calls
            /// EnsureInvariantHolds on it before checking for multiple tables.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName MultipleTableMatches = CreatePropertyName(nameof(MultipleTableMatches));

            internal static readonly PropertyName ShowMultipleTablesMismatchWarnings = CreatePropertyName(nameof(ShowMultipleTablesMismatchWarnings));
        }

        /// <summary>
        /// Derives from DocumentNode.PropertyNames rather than the public PropertyNames class, so
        /// these names are reachable only inside Visualization.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Data = CreatePropertyName(nameof(Data));

            public static readonly PropertyName PlotDataModel = CreatePropertyName(nameof(PlotDataModel));
            public static readonly PropertyName Legend = CreatePropertyName(nameof(Legend));
            /// <summary>
            /// Matches the bool field declared by the PersistenceCompatibilityFieldAdded attribute
            /// for persistence version 56.
            /// </summary>
            public static readonly PropertyName HorizontalLegend = CreatePropertyName(nameof(HorizontalLegend));
            public static readonly PropertyName LegendTitleItem = CreatePropertyName(nameof(LegendTitleItem));
            public static readonly PropertyName LegendDescriptionItem = CreatePropertyName(nameof(LegendDescriptionItem));
            public static readonly PropertyName Appearance = CreatePropertyName(nameof(Appearance));
            public static readonly PropertyName Rules = CreatePropertyName(nameof(Rules));
            public static readonly PropertyName RuleLegendItem = CreatePropertyName(nameof(RuleLegendItem));
            public static readonly PropertyName PropertyContainer = CreatePropertyName(nameof(PropertyContainer));
        }

        internal bool TryGetAlertUri(out Uri uri)
        {
            // Assigned first so the out parameter is null when there is no data table and the &&
            // short-circuits.
            uri = null;
            DataTable dataTable = this.Data.DataTableReference;
            return (dataTable != null) && dataTable.TryGetAlertUri(out uri);
        }

        /// <summary>
        /// Gets the value of the <see cref="ShowDescription"/> property and that there is a description to show.
        /// </summary>
        internal bool IsDescriptionVisible
        {
            // Both must hold: with ShowDescription true but Description null or "", the result is
            // false.
            get { return ShowDescription && !string.IsNullOrEmpty(Description); }
        }

        /// <summary>
        /// Initialised inline from FillGapsTrigger_, while the other computers and declarers below
        /// are assigned in the static constructor.
        /// </summary>
        internal static readonly StatelessDependencyDeclarer FillTimeSeriesGapsTrigger = new StatelessDependencyDeclarer(FillGapsTrigger_);
        private static readonly StatelessPropertyComputer<PlotDataConfiguration> PartialDataConfigurationCompute;
        private static readonly StatelessDependencyDeclarer PartialDataConfigurationTrigger;
        private static readonly StatelessPropertyComputer<PlotDataConfiguration> DataConfigurationCompute;
        private static readonly StatelessDependencyDeclarer DataConfigurationTrigger;
        private static readonly StatelessDependencyDeclarer PropertyContainerTrigger;
        private static readonly StatelessPropertyComputer<VisualizationDataPropertyContainer> PropertyContainerCompute;

        /// <summary>
        /// The delegates are created once and shared by every instance; each casts its DocumentNode
        /// argument to Visualization, so passing any other node type throws an
        /// InvalidCastException.
        /// </summary>
        static Visualization()
        {
            PartialDataConfigurationTrigger = new StatelessDependencyDeclarer((DocumentNode node) =>
            {
                var node_ = (Visualization)node;
                // The subclass adds its triggers to this list through ConfigurePlotDataTriggers;
                // they are then merged into one composite trigger.
                var triggers = new List<Trigger>();
                node_.ConfigurePlotDataTriggers(triggers);
                return Trigger.CreateCompositeTrigger(triggers.ToArray());
            });

            PartialDataConfigurationCompute = new StatelessPropertyComputer<PlotDataConfiguration>((DocumentNode node) =>
            {
                var node_ = (Visualization)node;
                PlotDataConfigurationBuilder builder = new PlotDataConfigurationBuilder();
                // Set before ConfigurePlotData runs, so the subclass's configuration sees the
                // current value and could still change it on the builder.
                builder.FillTimeSeriesGaps = node_.FillTimeSeriesGaps;
                node_.ConfigurePlotData(builder);
                var partialDataConfiguration = builder.Build();
                // Only a valid configuration gets rule definitions; an invalid one is returned as
                // built, with no rules attached.
                if (partialDataConfiguration.IsValid)
                {
                    var dataPropertyRegistry = node_.Context.GetService<IDataPropertyRegistry>();
                    var globalMethodRegistry = node_.Context.GetService<GlobalMethodRegistry>();
                    // The rules builder takes the Cxx session, data property and method registries
                    // from the node's context, plus the partial configuration, so rules are built
                    // against the columns just configured.
                    var rulesBuilder = new RuleDefinitionConfigurationBuilder(node_.Context.GetService<Elteno.Dxp.Data.Cxx.CxxSession>(), dataPropertyRegistry, globalMethodRegistry, partialDataConfiguration);
                    node_.ConfigureRuleDefinitions(rulesBuilder);
                    // Wraps the partial configuration together with the built rules into a new
                    // configuration.
                    return new PlotDataConfiguration(partialDataConfiguration, rulesBuilder.Build());
                }
                return partialDataConfiguration;
            });

            // The final configuration is recomputed from just these two properties, not from the
            // subclass's own triggers directly.
            DataConfigurationTrigger = new StatelessDependencyDeclarer((DocumentNode node) =>
                Trigger.CreatePropertyTrigger(node, PropertyNames.MultipleTableMatches, PropertyNames.PartialDataConfiguration));

            DataConfigurationCompute = new StatelessPropertyComputer<PlotDataConfiguration>((DocumentNode node) =>
            {
                Visualization node_ = (Visualization)node;
                PlotDataConfiguration dataConfiguration = node_.PartialDataConfiguration;
                // An invalid partial configuration passes through unchanged, skipping the
                // multiple-table handling.
                if (!dataConfiguration.IsValid)
                {
                    return dataConfiguration;
                }

                // Called on MultipleTableMatches before HasMultipleTables is tested and before
                // AddSecondaryExpressions reads the matches.
                node_.EnsureInvariantHolds(PropertyNames.MultipleTableMatches);
                // Single-table configurations are returned as is, so AddSecondaryExpressions runs
                // only when several tables are involved.
                if (!dataConfiguration.HasMultipleTables)
                {
                    return dataConfiguration;
                }

                return node_.AddSecondaryExpressions(dataConfiguration);
            });

            // The container's dependencies come from the instance method
            // GetPropertyContainerTrigger.
            PropertyContainerTrigger = new StatelessDependencyDeclarer((DocumentNode node) => ((Visualization)node).GetPropertyContainerTrigger());
            // Each computation builds a new container wrapping the visualization.
            PropertyContainerCompute = new StatelessPropertyComputer<VisualizationDataPropertyContainer>((DocumentNode node) => new VisualizationDataPropertyContainer((Visualization)node));
        }

        /// <summary>
        /// Immutable holder pairing a main expression and transform with an optional secondary
        /// expression and transform, plus a UseKeyOf flag.
        /// </summary>
        class MatchedExpressionParsed
        {
            private readonly ColumnExpressionParsed mainExpression;
            private readonly ColumnExpressionParsed mainTransform;
            private readonly ColumnExpressionParsed secondaryExpression;
            private readonly ColumnExpressionParsed secondaryTransform;
            private readonly bool useKeyOf;

            public MatchedExpressionParsed(ColumnExpressionParsed mainExpression, ColumnExpressionParsed mainTransform, ColumnExpressionParsed secondaryExpression, ColumnExpressionParsed secondaryTransform, bool useKeyOf)
            {
                // Only the main pair is checked for null; the secondary expression and transform
                // may be null.
                Robustness.ValidateArgumentNotNull("mainExpression", mainExpression);
                Robustness.ValidateArgumentNotNull("mainTransform", mainTransform);
                this.mainExpression = mainExpression;
                this.mainTransform = mainTransform;
                this.secondaryExpression = secondaryExpression;
                this.secondaryTransform = secondaryTransform;
                this.useKeyOf = useKeyOf;
            }

            public ColumnExpressionParsed MainExpression
            {
                get
                {
                    return mainExpression;
                }
            }

            public ColumnExpressionParsed MainTransform
            {
                get
                {
                    return mainTransform;
                }
            }

            public ColumnExpressionParsed SecondaryExpression
            {
                get
                {
                    return secondaryExpression;
                }
            }

            public ColumnExpressionParsed SecondaryTransform
            {
                get
                {
                    return secondaryTransform;
                }
            }

            public bool UseKeyOf
            {
                get
                {
                    return useKeyOf;
                }
            }
        }

        /// <summary>
        /// Resolves document-class properties by looking first in the visualization's implicit
        /// properties and then in a snapshot of the outer registry; other property classes go
        /// straight to the snapshot.
        /// </summary>
        sealed class VisualizationDataPropertyRegistry :
            IDataPropertyRegistry
        {
            readonly IDataPropertyRegistry registryInOuterScope;
            readonly VisualizationDataPropertyContainer implicitProperties;

            public VisualizationDataPropertyRegistry(VisualizationDataPropertyContainer implicitProperties, IDataPropertyRegistry registryInOuterScope)
            {
                // A snapshot is made of the gloabal registry to avoid that inner properties (primary/secondary) shadow the enclosing properties.
                this.registryInOuterScope = registryInOuterScope.CreateSnapshotSafe();
                this.implicitProperties = implicitProperties;
            }

            public bool ContainsProperty(DataPropertyClass propertyClass, string propertyName)
            {
                // Implicit properties shadow outer ones only for the Document class; a
                // Document-class name not found there falls through to the outer snapshot.
                if (propertyClass == DataPropertyClass.Document && implicitProperties.PropertyExists(propertyName))
                {
                    return true;
                }

                return this.registryInOuterScope.ContainsProperty(propertyClass, propertyName);
            }

            public IDataProperty GetProperty(DataPropertyClass propertyClass, string propertyName)
            {
                IDataProperty property;
                // The boolean result is ignored, so on a miss this returns whatever out value the
                // outer registry's TryGetProperty leaves.
                this.TryGetProperty(propertyClass, propertyName, out property);
                return property;
            }

            public bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property)
            {
                if (propertyClass == DataPropertyClass.Document && implicitProperties.PropertyExists(propertyName))
                {
                    property = implicitProperties.GetProperty(propertyName);
                    return true;
                }

                return this.registryInOuterScope.TryGetProperty(propertyClass, propertyName, out property);
            }

            public IDataPropertyContainer GetStandardProperties()
            {
                // Standard properties come only from the outer snapshot; implicit properties are
                // not added here.
                return this.registryInOuterScope.GetStandardProperties();
            }

            public IEnumerable<IDataProperty> GetProperties(DataPropertyClass propertyClass)
            {
                // Case-insensitive, so an implicit property "Rate" hides an outer property "rate"
                // in the enumeration below.
                HashSet<string> innerPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (propertyClass == DataPropertyClass.Document)
                {
                    foreach (var implicitProperty in implicitProperties.GetProperties())
                    {
                        yield return implicitProperty;
                        innerPropertyNames.Add(implicitProperty.Name);
                    }
                }

                // Outer properties follow the implicit ones, minus any whose name was already
                // yielded from the implicit container.
                foreach (IDataProperty property in this.registryInOuterScope.GetProperties(propertyClass))
                {
                    // If no implicit property was declared then use the property declared in outer scope.
                    // Note that name here is case insensitive.
                    if (!innerPropertyNames.Contains(property.Name))
                        yield return property;
                }
            }

            public IDataPropertyRegistry CreateSnapshotSafe()
            {
                // Returns the same instance rather than a copy; the outer registry was already
                // snapshotted in the constructor.
                return this;
            }

            public IEnumerable<string> FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate)
            {
                // Document-class names are checked through this registry's own TryGetProperty, so
                // an implicit property is tested by the predicate in place of an outer one of the
                // same name.
                if (propertyClass == DataPropertyClass.Document)
                {
                    // We cannot use the outer scope to filter all properties since only those visible from here should be returned
                    foreach (string propertyName in propertyNames)
                    {
                        IDataProperty property;
                        if (TryGetProperty(propertyClass, propertyName, out property) && predicate(property))
                        {
                            yield return propertyName;
                        }
                    }
                }
                else
                {
                    // Other property classes have no implicit layer, so filtering is delegated
                    // whole to the outer snapshot.
                    foreach (string propertyName in registryInOuterScope.FilterProperties(propertyClass, propertyNames, predicate))
                    {
                        yield return propertyName;
                    }
                }
            }
        }

        /// <summary>
        /// Represents an operation for marking or unmarking rows.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class MarkingOperation : IDisposable
        {
            /// <summary>
            /// Held as handles rather than direct references; Apply resolves the live nodes and
            /// does nothing if either one no longer resolves.
            /// </summary>
            private readonly DocumentNodeHandle<DataTable> dataTable;
            private readonly DocumentNodeHandle<DataMarkingSelection> dataMarkingSelection;
            readonly Selection selection;
            readonly DataSelectionOperation dataSelectionOperation;
            /// <summary>
            /// Not readonly: it is cleared once handed to SetSelection or disposed, which keeps
            /// Dispose from releasing it a second time.
            /// </summary>
            LazyUndoableComputer<Selection> lazyIndexSetComputer;
            private readonly PlotViewIndexSetMarking plotViewIndexSetMarking;

            /// <summary>
            /// Reported only when the operation has neither a lazy computer nor a selection.
            /// </summary>
            private readonly string errorMessage;

            public MarkingOperation(DataTable dataTable, DataMarkingSelection dataMarkingSelection, Selection selection,
                DataSelectionOperation dataSelectionOperation, PlotViewIndexSetMarking plotViewIndexSetMarking, string errorMessage)
            {
                this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
                this.dataMarkingSelection = new DocumentNodeHandle<DataMarkingSelection>(dataMarkingSelection);
                this.selection = selection;
                this.dataSelectionOperation = dataSelectionOperation;
                this.plotViewIndexSetMarking = plotViewIndexSetMarking;
                this.errorMessage = errorMessage;
            }

            public MarkingOperation(DataTable dataTable, DataMarkingSelection dataMarkingSelection,
                LazyUndoableComputer<Selection> lazyIndexSetComputer, DataSelectionOperation dataSelectionOperation, PlotViewIndexSetMarking plotViewIndexSetMarking, string errorMessage)
                : this(dataTable, dataMarkingSelection, (Selection)null, dataSelectionOperation, plotViewIndexSetMarking, errorMessage)
            {
                this.lazyIndexSetComputer = lazyIndexSetComputer;
            }

            /// <summary>
            /// Takes the first case that applies: the lazy computer if present, otherwise the
            /// selection, otherwise the error message.
            /// </summary>
            public void Apply(bool validInLive)
            {
                var liveDataTable = dataTable.LiveNode;
                var liveDataMarkingSelection = dataMarkingSelection.LiveNode;
                if (liveDataTable == null || liveDataMarkingSelection == null)
                    return;

                if (lazyIndexSetComputer != null)
                {
                    // When not valid in live, the computer is kept rather than cleared, so a later
                    // Apply or Dispose still owns it.
                    if (!validInLive)
                        return;

                    LazyUndoableComputer<Selection> computer = lazyIndexSetComputer;
                    // Cleared before hand-off, so Dispose does not dispose a computer the marking
                    // selection now holds; a second Apply then finds no computer and no selection
                    // and only reports the error message, if any.
                    lazyIndexSetComputer = null;
                    liveDataMarkingSelection.SetSelection(computer, liveDataTable, dataSelectionOperation, plotViewIndexSetMarking);
                    return;
                }
                if (selection != null)
                {
                    // Row-index based selections are skipped when not valid in live; other
                    // selections still go through validation below.
                    if (!validInLive && selection.IsRowIndexBased())
                        return;

                    // Tables collected while parsing the where query are disposed when this block
                    // ends, after validation.
                    using (DisposableCollection tables = new DisposableCollection())
                    {
                        try
                        {
                            // The type-check context is rooted at the table's DataManager
                            // ancestor, and the callback registers each extra column the parsed
                            // query refers to.
                            QualifiedTypeCheckContext tcc = new QualifiedTypeCheckContext(liveDataTable.Context.GetAncestor<DataManager>(), null);
                            ColumnExpressionParsed expressionParsed = selection.GetParsedWhereQuery(liveDataTable, tables, (s, dt, id, o) => tcc.AddAdditionalColumn(s, dt.DefaultProperties, o));
                            // A query that does not parse validly leaves the marking untouched.
                            if (!expressionParsed.IsValid)
                                return;
                            // Type-checking against the table's name throws ExpressionException on
                            // failure, which is caught below so the marking is left untouched.
                            expressionParsed.CreateTypecheckedExpression(tcc, liveDataTable.Name);
                        }
                        catch (ExpressionException)
                        {
                            return;
                        }
                    }

                    // The plot view index-set marking is passed only when valid in live; otherwise
                    // null is passed.
                    liveDataMarkingSelection.SetSelection(selection, liveDataTable, dataSelectionOperation, validInLive ? plotViewIndexSetMarking : null);
                    return;
                }
                // An empty or null message sets nothing, so the call then has no effect.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    liveDataMarkingSelection.SetSelectionError(liveDataTable, errorMessage);
                }
            }

            public void Dispose()
            {
                // Disposes only a computer that was never handed to SetSelection.
                if (lazyIndexSetComputer != null)
                {
                    lazyIndexSetComputer.Dispose();
                    lazyIndexSetComputer = null;
                }
            }
        }

        /// <summary>
        /// Represents an operation for highlighting rows.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class HighlightOperation
        {
            /// <summary>
            /// Not readonly, but assigned only in the constructor.
            /// </summary>
            private DocumentNodeHandle<DataTable> dataTable;
            private Selection selection;

            public HighlightOperation(DataTable dataTable, Selection selection)
            {
                this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
                this.selection = selection;
            }

            public void Apply(Visualization visualization, bool validInLive)
            {
                var liveDataTable = dataTable.LiveNode;
                // Does nothing if the table no longer resolves or is no longer the visualization's
                // current data table.
                if (liveDataTable == null || liveDataTable != visualization.Data.DataTableReference)
                    return;

                var selectionToUse = selection;
                // When not valid in live, a selection containing an index set is replaced by an
                // empty one, so the highlight is cleared instead of applied.
                if (!validInLive && selection.ContainsIndexSet)
                {
                    selectionToUse = Selection.CreateEmpty();
                }
                visualization.Data.Highlighting.SetSelection(selectionToUse, liveDataTable);
            }
        }
    }
}
