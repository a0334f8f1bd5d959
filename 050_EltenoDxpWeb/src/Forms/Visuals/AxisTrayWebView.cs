/*
 * Serves a browser-side axis tray: the list of axis expressions held by a document node, sent to
 * the page as a JSON bundle with a laid-out box, and edited through read and modify calls that the
 * page makes by method name. Every read or write of expressions goes through an expression
 * adapter, picked by the runtime type of the node. The live adapter is built lazily and cached,
 * while each read call builds a fresh adapter over the snapshot node it is given. CreateSettings
 * turns adapter state into the bundle. EnqueueUpdate pushes that bundle to the page whenever the
 * adapter reports a change. A select-columns child view is created on demand, registered with the
 * web view registry, and torn down when it closes or when this view is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Web.Utilities;
using ColorTranslator = Elteno.Dxp.Web.Utilities.ColorTranslator;
using EmbeddedJavaScript = System.String;

namespace Elteno.Dxp.Web.Forms.Visuals {
    /// <summary>
    /// A <see cref="NestingWebView{T}"></see> accessing a <see cref="DocumentNode"></see> that holds axis expressions.
    /// </summary>
    internal sealed class AxisTrayWebView : NestingWebView<DocumentNode> {
        /// <summary>
        /// Settings for the AxisTray
        /// </summary>
        public sealed class AxisTraySettings {
            /// <summary>
            /// Creates an axis tray settings instance with default settings.
            /// </summary>
            public AxisTraySettings() {
                // The default delegate always returns true, so a tray keeps receiving updates
                // unless a caller swaps the delegate. EnqueueUpdate checks it on every update and
                // stops there when it returns false.
                IsVisible = () => true;
                // With the default horizontal layout and no dock, GetAlignmentPseudoClass yields
                // "bottom".
                Horizontal = true;
                // A null dock means the tray is not tied to one side of a scale axis.
                // CreateExpressionAdapter then skips the scale-axis adapter, and CreateSettings
                // applies no per-dock filtering of items.
                ScaleAxisDock = null;
                // The two error-bar defaults give index 0 with the lower bar.
                // CreateExpressionAdapter uses them when it builds an error-bar adapter without
                // caller settings.
                ErrorBarsIndex = 0;
                ErrorBarsUpper = false;
            }
            /// <summary>
            /// Error Bars Index, only used if this axis tray is used to edit error bars.
            /// </summary>
            public int ErrorBarsIndex { get; set; }

            /// <summary>
            /// ErrorBars Upper boolean, only used if this axis tray is used to edit error bars.
            /// </summary>
            public bool ErrorBarsUpper { get; set; }

            /// <summary>
            /// If true, the axis tray content has a horizontal layout. If false, the content has a vertical layout.
            /// </summary>
            public bool Horizontal { get; set; }

            /// <summary>
            /// A delegate that returns whether this axis tray is visible. This is frequently used by trays associated with a 
            /// ScaleAxis to indicate that it should no longer accept input and should no longer be updated after a Scale Axis
            /// has been moved.
            /// </summary>
            public Func<bool> IsVisible { get; set; }

            /// <summary>
            /// The dock of the scale axis expected to use the axis tray.  
            /// </summary>
            public ScaleDock? ScaleAxisDock { get; set; }

            /// <summary>
            /// The adapter that is expected to be used when this is set to a detached mode. This has been done to avoid 
            /// reparenting code to accomodate the dummy instance can be used instead of the actual instance.
            /// </summary>
            public DetachedColumnExpressionAdapter DetachedExpressionAdapter { get; set; }

            /// <summary>
            /// If set to false, overrides the decision not to render the slider bar if scale-axis expression sub-setting is
            /// in use. This is the case for the axis tray used by the Trellis Metro Bar where no item sliders should be shown.
            /// </summary>
            public bool SuppressSlider { get; set; }

            /// <summary>
            /// Gets the alignment pseudo class corresponding to the <see cref="Horizontal"/> and <see cref="ScaleAxisDock"/> properties.
            /// </summary>
            public string GetAlignmentPseudoClass() {
                // The layout picks the axis pair and the dock picks the side. Horizontal with dock
                // null or Near gives "bottom", and horizontal with any other dock gives "top".
                // Vertical gives "left" or "right" by the same rule.
                if (this.Horizontal) {
                    // A null dock is treated the same as Near, so only an explicit non-Near dock
                    // moves the tray to the far side.
                    if (this.ScaleAxisDock != null && this.ScaleAxisDock != ScaleDock.Near)
                        return "top";
                    else
                        return "bottom";
                } else {
                    // This mirrors the horizontal case. For example, Horizontal = false with
                    // ScaleAxisDock = Far returns "right".
                    if (this.ScaleAxisDock != null && this.ScaleAxisDock != ScaleDock.Near)
                        return "right";
                    else
                        return "left";
                }
            }
        }

        /// <summary>
        /// Stays null for static views. It is passed to every AxisExpressionListBoxController this
        /// view builds, so controllers in static views receive no aggregation menu preferences.
        /// </summary>
        private readonly AggregationMenuSettings aggregationMenuSettings;
        /// <summary>
        /// Either supplied through the constructor or filled on first access to LiveAdapter. After
        /// that it is reused for all modify calls and event wiring.
        /// </summary>
        private IExpressionAdapter liveAdapter;
        /// <summary>
        /// Never null after construction, because the constructor falls back to
        /// CreateExpressionAdapter. It builds both the cached live adapter and the throwaway
        /// per-read adapters over snapshot nodes.
        /// </summary>
        private readonly Func<DocumentNode, AxisTraySettings, IExpressionAdapter> adapterFactory;
        /// <summary>
        /// Backing field for the lazily created SelectColumnsWebView property. It is reset to null
        /// whenever the child view closes or this view is disposed, so the next access builds a new
        /// one.
        /// </summary>
        private SelectColumnsWebView selectColumnsWebView;

        /// <summary>
        /// Occurs when the web control around this AxisTraySettings has been updated.
        /// </summary>
        public event Action OnUpdate;

        /// <summary>
        /// Indicates whether the axis tray is located in the visualization properties dialog.
        /// </summary>
        public bool IsLocatedInVisPropPanel { set; get; }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="model">The model node.</param>
        public AxisTrayWebView(DocumentNode model)
          : this(model, null, null) {
        }

        /// <summary>
        /// The field initializer runs before any constructor body, so Settings is never null.
        /// Callers change this one instance in place rather than replacing it.
        /// </summary>
        private readonly AxisTraySettings traySettings = new AxisTraySettings();

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="model">The model node.</param>
        /// <param name="liveAdapter">The live adapter, or null to create it on demand.</param>
        /// <param name="adapterFactory">The adapter factory, or null to use the default one.</param>
        public AxisTrayWebView(DocumentNode model, IExpressionAdapter liveAdapter, Func<DocumentNode, AxisTraySettings, IExpressionAdapter> adapterFactory)
          : base(model) {
            // May be null; LiveAdapter then builds the adapter on first use.
            this.liveAdapter = liveAdapter;
            // The method group fits the factory's delegate type because its optional settings
            // parameter is still an ordinary second parameter.
            this.adapterFactory = adapterFactory ?? CreateExpressionAdapter;

            // IsStatic comes from the base view.
            if (this.IsStatic) {
                this.aggregationMenuSettings = null;
            } else {
                // The model's context is expected to provide a PreferenceManager, because the
                // result is used without a null check.
                var preferenceManager = model.Context.GetService<PreferenceManager>();
                this.aggregationMenuSettings = preferenceManager.GetPreference<AggregationMenuSettings>();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Axis Tray is operating in authoring mode.
        /// </summary>
        /// <returns><c>true</c> if the Axis Tray is operating in author mode; otherwise, <c>false</c>.</returns>
        public bool IsInAuthorMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether post aggregate expressions used in drop data should be validated to be allowed.
        /// </summary>
        /// <returns><c>true</c> if post aggregate expression validation is enabled; otherwise, <c>false</c>.</returns>
        public bool ValidateDropExpression { get; set; }

        /// <summary>
        /// Gets the live <see cref="IExpressionAdapter"></see> that axis specific control is bound to.
        /// </summary>
        public IExpressionAdapter LiveAdapter {
            // The first access calls the factory with the current Model and Settings and caches
            // the result. Changing Settings afterwards, such as setting ScaleAxisDock, does not
            // rebuild an adapter that already exists.
            get { return this.liveAdapter ?? (this.liveAdapter = this.adapterFactory(Model, Settings)); }
        }

        /// <summary>
        /// Returns true if the live adapter has been created.
        /// </summary>
        public bool HasLiveAdapter {
            // Lets callers test for the adapter without creating it as a side effect, unlike
            // reading LiveAdapter.
            get { return this.liveAdapter != null; }
        }

        /// <summary>
        /// The current settings.
        /// </summary>
        public AxisTraySettings Settings {
            get { return this.traySettings; }
        }

        /// <summary>
        /// Collapse threshold used both when rendering and when handling drops. With the toggle off
        /// it is 3, so a tray holding 4 expressions renders as one collapsed item. With the toggle
        /// on, collapsing starts above 100.
        /// </summary>
        private static int MaxNumberOfItems {
            get {
                return FeatureToggles.IgnoreAxisTrayCollapseLimit
           ? 100
           : 3;
            }
        }

        /// <summary>
        /// On first access this creates the child view, routes its Updated scripts into this view's
        /// own Update channel, and tears it down on Closed. It also registers the child with the
        /// context's WebViewRegistry, and every path that clears the field unregisters it.
        /// </summary>
        private SelectColumnsWebView SelectColumnsWebView {
            get {
                if (this.selectColumnsWebView == null) {
                    this.selectColumnsWebView = new SelectColumnsWebView(this.Model);
                    this.selectColumnsWebView.Updated += this.OnSelectColumnsWebViewUpdated;
                    this.selectColumnsWebView.Closed += this.DisposeSelectColumnsWebView;
                    this.Model.Context.GetService<WebViewRegistry>().Register(this.selectColumnsWebView);
                }
                return this.selectColumnsWebView;
            }
        }

        /// <summary>
        /// The event payload is a script string produced by the child view, and it is forwarded to
        /// the page unchanged.
        /// </summary>
        private void OnSelectColumnsWebViewUpdated(object sender, EventArgs<string> args) {
            this.Update(args.Value);
        }

        /// <summary>
        /// The null guard makes a repeated Closed event harmless. The steps run in order: unhook
        /// both handlers, unregister, dispose, then clear the field, so the next property access
        /// starts from scratch.
        /// </summary>
        private void DisposeSelectColumnsWebView(object sender, EventArgs args) {
            if (this.selectColumnsWebView == null)
                return;

            this.selectColumnsWebView.Updated -= this.OnSelectColumnsWebViewUpdated;
            this.selectColumnsWebView.Closed -= this.DisposeSelectColumnsWebView;
            this.Model.Context.GetService<WebViewRegistry>().Unregister(this.selectColumnsWebView);
            this.selectColumnsWebView.Dispose();
            this.selectColumnsWebView = null;
        }

        #region Adapter and Settings Factories
        /// <summary>
        /// Creates and returns a new <see cref="IExpressionAdapter"/> instance appropriate for <paramref name="model"/>.
        /// </summary>
        public static IExpressionAdapter CreateExpressionAdapter(DocumentNode model, AxisTraySettings settings = null) {
            //depending on the type of the model, returns a different "expression adapter"

            var scaleAxis = model as ScaleAxis;
            // The scale-axis adapter is chosen only when both settings and a dock are supplied.
            // Otherwise the node is tried against the later types in this order, and the first
            // cast that succeeds decides the adapter.
            if (settings != null && settings.ScaleAxisDock != null && scaleAxis != null)
                return new ScaleAxisExpressionAdapter(scaleAxis, settings.ScaleAxisDock.Value);

            var axis = model as Axis;
            if (axis != null)
                return new PlotAxisExpressionAdapter(axis);

            var column = model as ExpressionColumn;
            if (column != null)
                return new PlotColumnExpressionAdapter(column, true, false);

            // Error bars are reached only when the node is neither a scale axis with a dock, an
            // Axis, nor an ExpressionColumn.
            var errorBars = model as ErrorBars;

            // Without caller settings, a default instance is used, which selects error-bar index 0
            // and the lower bar.
            if (errorBars != null) {
                if (settings == null) {
                    settings = new AxisTraySettings();
                }
                return new ErrorBarExpressionAdapter(new ErrorBarsWrapper(errorBars, settings.ErrorBarsIndex),
                  settings.ErrorBarsUpper);
            }

            var filterRuleCollection = model as FilterRuleCollection;
            //only used by MapChartColorDialog to simulate a ColorBy - column without axis.
            if (filterRuleCollection != null) {
                // A fresh detached adapter over the rule collection, with an empty expression, is
                // built only when no settings were passed. When settings are given, their
                // DetachedExpressionAdapter is returned exactly as the caller set it.
                if (settings == null) {
                    settings = new AxisTraySettings {
                        DetachedExpressionAdapter =
              new DetachedColumnExpressionAdapter(string.Empty,
                filterRuleCollection)
                    };
                }
                return settings.DetachedExpressionAdapter;
            }

            // A plain DataColumn gets a label adapter. This is the last type tried before giving
            // up.
            var dataColumn = model as DataColumn;
            if (dataColumn != null)
                return new LabelExpressionAdapter(dataColumn);

            // Any other node type ends here with an InvalidOperation that names the node's full
            // type name.
            throw ExceptionHelper.InvalidOperation("Unknown expression adapter type '{0}'.", model.GetType().FullName);
        }

        /// <summary>
        /// Creates and returns a JSON bundle that describes the appearance of this control.
        /// </summary>
        /// <param name="parent2">Parent box (to know width, etc).</param>
        /// <param name="axisTrayBox">Resulting box.</param>
        /// <param name="adapter">Adapter to base settings on.</param>
        /// <param name="isInAuthorMode">Author mode?</param>
        /// <param name="settings">Settings</param>
        public static JsonBundle CreateSettings(Box parent2, out Box axisTrayBox, IExpressionAdapter adapter, bool isInAuthorMode, AxisTraySettings settings = null) {
            // Only the parent box is checked for null here. The adapter is dereferenced straight
            // away below.
            Robustness.ValidateArgumentNotNull("parent2", parent2);

            // Missing settings fall back to the defaults, which give a horizontal layout, no dock
            // and no slider suppression.
            if (settings == null) {
                settings = new AxisTraySettings();
            }

            //create the child data bundles
            var axisTrayItems = new List<JsonBundle>();

            // Stays 0 when the expressions are empty or invalid, and the bundle reports it as
            // expressionCount. A collapsed tray therefore still tells the client how many
            // expressions it hides.
            var expressionCount = 0;

            var visualization = adapter.Visualization;
            var dataTable = adapter.DataTable;
            var collapsed = false;
            var showBinningBoundsEditor = false;

            // There are three outcomes. Empty expressions produce one placeholder item carrying
            // the adapter's EmptyText. Valid expressions produce one item per shown expression, or
            // a single collapsed item. Invalid expressions produce no items at all, and
            // errorMessage carries the problem instead.
            if (adapter.InternalExpressions.IsEmpty) {
                var itemData = new JsonBundle();
                // The placeholder reports index 0 even though no expression exists at that
                // position.
                itemData["index"] = 0;
                itemData["text"] = adapter.EmptyText;
                axisTrayItems.Add(itemData);
            } else if (adapter.InternalExpressions.IsValid) {
                var expressionCollection = adapter.InternalExpressions.AxisExpressions;

                expressionCount = expressionCollection.Count;
                // For example, with a limit of 3, five expressions collapse into one item with
                // empty text. The per-item keys such as index, binCount and levels are then never
                // sent.
                collapsed = expressionCount > MaxNumberOfItems;

                if (collapsed) {
                    // The collapsed item has no index key. hasFx is the only extra flag it can
                    // carry.
                    var itemData = new JsonBundle();
                    itemData["text"] = string.Empty;
                    axisTrayItems.Add(itemData);

                    // The collapsed item gets hasFx if any one of the hidden expressions,
                    // qualified with the main table name, can show the tuning popout.
                    if (isInAuthorMode && dataTable != null) {
                        // The data table is cast to DocumentNode only to reach its context, from
                        // which the DataManager ancestor is looked up.
                        var dataManager = ((DocumentNode)dataTable).Context.GetAncestor<DataManager>();
                        if (expressionCollection.Any(e => DataFunctionInputWebView.CanShowTuningPopout(dataManager, e.QualifyNames(dataTable.Name))))
                            itemData["hasFx"] = true;
                    }
                } else {
                    //build description items
                    Predicate<string> includeInDesignMode = _ => true;
                    // By default every item is shown. When this tray is docked to a scale axis
                    // that subsets expressions, only expressions whose display name maps to this
                    // tray's dock are kept. For example, with A docked Near and B docked Far, the
                    // Far tray lists only B.
                    if (settings.ScaleAxisDock != null) {
                        var node = adapter.Node;
                        var scaleNode = node as ScaleAxis;
                        if (scaleNode != null && scaleNode.IsSubsettingExpressions()) {
                            includeInDesignMode = s =>
                              scaleNode.Scale.IndexedDock[s] == settings.ScaleAxisDock.Value;
                        }
                    }

                    // Only author mode gets a tooltip. It is computed once and shared by every
                    // item.
                    var tooltip = isInAuthorMode ? adapter.GetParameterizedTooltip() : null;

                    for (var i = 0; i < expressionCollection.Count; i++) {
                        var expression = expressionCollection[i];
                        // The display name serves both as the item text and as the key for the
                        // per-dock filter above.
                        var name = adapter.GetDisplayName(i, false, false);

                        if (includeInDesignMode(name)) {
                            var itemData = new JsonBundle();
                            // The index is the position in the full expression collection, not in
                            // the filtered list. A Far tray showing only the second expression
                            // therefore sends index 1, which the modify methods resolve against
                            // the full collection.
                            itemData["index"] = i;
                            itemData["text"] = name;
                            if (tooltip != null)
                                itemData["tooltip"] = tooltip;
                            if (dataTable != null)
                                itemData["qualifiedExpression"] = expression.QualifyNames(dataTable.Name).PrettyPrint();

                            DataColumn dataColumn;
                            // When the syntax tree is not a function call, the function name is
                            // null, which differs from "AutoBinNumeric", so the slider is shown.
                            // Any simple binning, along with the hierarchy and time cases below,
                            // adds the bin-slider CSS class to the tray box.
                            if (expression.IsSimpleBinning) {
                                itemData["binCount"] = expression.BinCount;
                                var expression1 = expression.SyntaxTree.As<ParsedFunctionCall>()?.FunctionName;
                                itemData["showSlider"] = expression1 != "AutoBinNumeric";

                                showBinningBoundsEditor = true;
                            }

                            // Needs a pruned hierarchy level, a data table, and a column found
                            // under the expression's first hierarchy name. If any of these is
                            // missing, the item gets no level data.
                            if (expression.IsSimplePrunedHierarchyLevel &&
                              dataTable != null &&
                              dataTable.Columns.TryGetValue(expression.DataTableHierarchyNames.First().Name, out dataColumn)) {
                                var metaDataHierarchy = dataColumn.GetMetadataHierarchy();
                                if (metaDataHierarchy != null) {
                                    // The prune level is clamped into the range 0 to LevelCount-1.
                                    // With 3 levels, 5 becomes 2 and -1 becomes 0. With 0 levels,
                                    // Min gives -1 and Max lifts that to 0.
                                    var pruneLevel = Math.Max(0, Math.Min(expression.PruneLevel, metaDataHierarchy.LevelCount - 1));
                                    var levels = new List<string>();
                                    for (var lvl = 0; lvl < metaDataHierarchy.LevelCount; lvl++) {
                                        levels.Add(metaDataHierarchy.GetLevelDisplayName(lvl));
                                    }
                                    itemData["pruneLevel"] = pruneLevel;
                                    itemData["levels"] = levels.ToArray();
                                    showBinningBoundsEditor = true;
                                }
                            }

                            // Date-time binning gets a level slider only when its level set is
                            // valid and has more than one level. A single-level binning shows no
                            // slider.
                            if (expression.IsBinByDateTime) {
                                var parameters = expression.BinByDateTimeParameters;

                                if (parameters != null && parameters.Levels.IsValid && parameters.Levels.Levels.Count > 1) {
                                    // The fiscal flag of the parameters picks which display-name
                                    // function labels each level.
                                    itemData["timeLevel"] = parameters.PruneLevel;
                                    // Display name for bin by datetime
                                    itemData["levels"] = parameters.Levels.Levels
                                      .Select(l => parameters.IsFiscalBinByDateTime
                                        ? Dxp.Data.Hierarchies.TimeHierarchy.GetFiscalDisplayName(l)
                                        : Dxp.Data.Hierarchies.TimeHierarchy.GetDisplayName(l)).ToArray();
                                    showBinningBoundsEditor = true;
                                }
                            }
                            if (expression.IsBinByTimeSpan) {
                                var parameters = expression.BinByTimeSpanParameters;
                                // Time-span binning follows the same rule: it needs at least two
                                // levels to get timeLevel and levels.
                                if (parameters != null && parameters.Levels.Count > 1) {
                                    itemData["timeLevel"] = parameters.PruneLevel;
                                    itemData["levels"] = parameters.Levels.Select(BinByTimeSpanMethod.GetDisplayName).ToArray();
                                    showBinningBoundsEditor = true;
                                }
                            }
                            // Only categorical expressions send the flag. Its absence on the
                            // client means continuous or unknown.
                            if (expression.IsCategorical)
                                itemData["categorical"] = true;

                            // HasColor is a property of the adapter, so every item carries the
                            // same value.
                            itemData["hasColor"] = adapter.HasColor;

                            // Unlike the collapsed case, this hasFx reflects only the single
                            // expression of this item.
                            if (isInAuthorMode && dataTable != null) {
                                var dataManager = ((DocumentNode)dataTable).Context.GetAncestor<DataManager>();
                                var qualifiedExpression = expression.QualifyNames(dataTable.Name);
                                if (DataFunctionInputWebView.CanShowTuningPopout(dataManager, qualifiedExpression))
                                    itemData["hasFx"] = true;
                            }

                            axisTrayItems.Add(itemData);
                        }
                    }
                }
            } // else there is a parse error to show - no child boxes, the parse error will be shown in the description.

            // An invalid expression never shows the add button, whatever the adapter's
            // ShowAddButton says.
            var addButton = false;
            if (adapter.InternalExpressions.IsValid) {
                addButton = adapter.ShowAddButton;
            }

            // The license manager comes from the adapter's node context, which is not necessarily
            // this view's model, because the adapter may be detached.
            var licenseManager = adapter.Node.Context.GetService<LicenseManager>();
            // Holding any one of the three features is enough to make the column selector
            // licensed.
            var columnSelectorLicensed = licenseManager.IsEnabled(LicensedFeatures.ChangeColumnSelector)
              || licenseManager.IsEnabled(LicensedFeatures.SimpleVisualizationProperties) ||
              licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties);

            // The non-short-circuiting & evaluates both operands, and for booleans gives the same
            // result as &&. Editing needs both author mode and a column-selector license.
            var editable = isInAuthorMode & columnSelectorLicensed;
            // Custom expressions additionally need their own license, and are never allowed when
            // the tray is not editable.
            var allowCustomExpressions = editable && licenseManager.IsEnabled(LicensedFeatures.CustomExpressions);
            var needsAttention = false;

            // needsAttention is raised only for the geocoding axis of a feature layer, or of a
            // marker layer positioned by identifier, and only while that axis has an empty plot
            // expression.
            var targetAxis = adapter.Node as Axis;
            var activeLayerVisualization = adapter.Visualization as LayerVisualization;
            if (activeLayerVisualization != null && targetAxis == activeLayerVisualization.GeocodingAxis) {
                var target = activeLayerVisualization as MarkerLayerVisualization;
                if (activeLayerVisualization is FeatureLayerVisualization ||
                  (target != null && target.PositioningMethod == PositioningMethod.Identifier)) {
                    needsAttention = activeLayerVisualization.GeocodingAxis.PlotExpression.IsEmpty;
                }
            }

            // These keys form the contract with the client-side tray. The box bundle and the
            // data-table flags are appended after layout.
            var json = new JsonBundle();
            json["expression"] = adapter.Expression;
            json["horizontal"] = settings.Horizontal;
            json["supportsAggregation"] = adapter.SupportsAggregation();
            json["isParameterized"] = adapter.IsParameterized;
            json["editMode"] = editable;
            json["allowCustomExpressions"] = allowCustomExpressions;
            json["showAddButton"] = addButton;
            json["allowMultiple"] = adapter.AllowMultiple;
            json["canBeMergedIntoHierarchy"] = adapter.TryMergeIntoHierarchy(true);
            json["expressionCount"] = expressionCount;
            json["items"] = axisTrayItems.ToArray();
            var errorMessage = adapter.ErrorMessage;
            // Validity is derived from whether the adapter has an error message, not from
            // InternalExpressions.IsValid. A null or empty message counts as valid.
            json["isValid"] = string.IsNullOrEmpty(errorMessage);
            json["errorMessage"] = errorMessage;
            json["needsAttention"] = needsAttention;
            json["isCollapsed"] = collapsed;
            json["suppressSlider"] = settings.SuppressSlider;
            json["isAxisBound"] = targetAxis != null && targetAxis.IsBound;
            // A null visualization is sent as null rather than omitted.
            json["visualizationId"] = visualization?.DocumentNodeId;

            //create the data, layout and add it to the style
            var axisTray = AxisTray[parent2.StyleNode];
            // Each item, including the placeholder or collapsed item, becomes a text-and-button
            // box under the tray's style node. The colour button starts transparent, and real
            // colours are fetched later through the GetColor read.
            var axisTrayBowWithButtons = new HorizontalSequenceContainerBox(axisTray, parent2);
            // The alignment class comes from the Horizontal and ScaleAxisDock settings.
            axisTrayBowWithButtons.AddPseudoClass(settings.GetAlignmentPseudoClass());

            if (showBinningBoundsEditor) {
                axisTrayBowWithButtons.AddClasses(new List<string> { "axis-tray-with-bin-slider" });
            }

            // The text comes back out of each item bundle. A missing "text" key gives null, and
            // the collapsed item's text is empty.
            foreach (var itemData in axisTrayItems) {
                var text = itemData.GetString("text", null);
                var trayItemNode = AxisTrayItem[axisTray];
                var box = new TextButtonBox(trayItemNode, axisTrayBowWithButtons,
                    b => new TextValueBox(TextBox[trayItemNode], b, text),
                    b => new ColorBox(Button[trayItemNode], b, ColorInfo.Transparent));
                axisTrayBowWithButtons.AddChild(box);
            }

            // Layout uses a fixed 1000x1000 bound, the same size GetPreferredOuterHeight measures
            // with.
            axisTrayBowWithButtons.PerformLayout(1000, 1000);

            // The box is both serialized into the bundle and returned through the out parameter,
            // so callers that need only the box reuse this whole method.
            var boxBundle = axisTrayBowWithButtons.ToBundle(true);
            json["box"] = boxBundle;
            json["isExternalData"] = dataTable?.IsExternal ?? false;
            json["isStreamingData"] = dataTable?.IsContinuousStreaming ?? false;
            json["isColumnFromMarkedEnabled"] = licenseManager.IsEnabled(LicensedFeatures.SetColumnFromMarked);

            axisTrayBox = axisTrayBowWithButtons;
            return json;
        }
        #endregion

        /// <summary>
        /// Attach event handlers as necessary.
        /// </summary>
        public void AttachEventHandlers() {
            // Reading LiveAdapter here creates the adapter if it does not yet exist. Detached
            // adapters raise their own change event, and all others expose a modification trigger
            // that the base view subscribes to.
            var adapter = this.LiveAdapter;
            var detachedColumnExpressionAdapter = adapter as DetachedColumnExpressionAdapter;
            if (detachedColumnExpressionAdapter != null) {
                detachedColumnExpressionAdapter.OnExpressionChanged += (o, a) => EnqueueUpdate();
            } else {
                AddEventHandler(EnqueueUpdate, adapter.ModificationTrigger);
            }
        }

        /// <summary>
        /// Creates and returns settings for this Axis Tray
        /// </summary>
        public JsonBundle CreateSettings() {
            // The same check guards GetAxisTrayBox. Both need a container box, which becomes the
            // parent passed to the static CreateSettings.
            var parent = this.ContainerBox;
            if (parent == null)
                throw ExceptionHelper.InvalidOperation("Attempt to get Axis Tray settings when container box is not set.");

            Box box;
            // The laid-out box is discarded here, and only the JSON bundle is returned.
            return CreateSettings(parent, out box, this.LiveAdapter, this.IsInAuthorMode, this.Settings);
        }

        /// <summary>
        /// Gets the Axis Tray box.
        /// </summary>
        public Box GetAxisTrayBox() {
            // Builds the entire settings bundle only to return the box laid out alongside it.
            var parent = this.ContainerBox;
            if (parent == null) {
                throw ExceptionHelper.InvalidOperation("Attempt to get Axis Tray box when container box is not set.");
            }

            Box axisTrayBox;
            CreateSettings(parent, out axisTrayBox, this.LiveAdapter, this.IsInAuthorMode, this.Settings);
            return axisTrayBox;
        }

        /// <summary>
        /// Gets the Axis Tray's preferred outer height.
        /// </summary>
        public int GetPreferredOuterHeight() {
            // Requires the live adapter to have a visualization. Reading LiveAdapter may create
            // the adapter.
            if (this.LiveAdapter.Visualization == null) {
                throw ExceptionHelper.InvalidOperation(
                    "Attempt to use AxisWebView on an expression adapter without a visualization.");
            }

            // Measured against the same 1000x1000 bound used during layout in CreateSettings.
            return GetAxisTrayBox().GetPreferredOuterSize(new Size(1000, 1000)).Height;
        }

        #region Read Methods

        /// <summary>
        /// Invoke Read on static or live nodes
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, DocumentNode snapshotNode,
          WebView<DocumentNode>.ReadContext readContext) {
            // Live views ask the base to cancel the read when the snapshot is not valid in live
            // mode. Static views never do.
            readContext.CancelOnNotValidInLive = !this.IsStatic;
            // Each read gets a fresh adapter over the snapshot node rather than the cached live
            // adapter. Read results therefore describe the snapshot being read.
            var adapter = this.adapterFactory(snapshotNode, this.Settings);

            // The controller is rebuilt on every read, so nothing carries over between calls. Each
            // branch must invalidate it, set the search pattern and refresh before indexing items.
            var controller = new AxisExpressionListBoxController(adapter, aggregationMenuSettings: this.aggregationMenuSettings);
            // Table indices sent by the client refer to this array. Index 0 is the main table,
            // followed by the secondary tables that are included in axis controls. For example,
            // main T with secondaries A (included), B (excluded) and C (included) gives [T, A, C].
            // The array stays empty when there is no main table.
            var dataTables = new DataTable[0];
            var tablesGiven = adapter.DataTable != null;
            if (tablesGiven) {
                dataTables = new[] { adapter.DataTable }.Concat(adapter.SecondaryDataTables.Where(t => t.IncludeInAxisControls)).
                    ToArray();
            }

            // Dispatch compares method names ordinally, so case matters. Unmatched names fall
            // through to the base read handler.
            if ("ProvideIntellisense".Equals(method, StringComparison.Ordinal)) {
                return ProvideIntellisense(args, adapter).AsReadResult();
            } else if ("GetColor".Equals(method, StringComparison.Ordinal)) {
                var outer = JsonBundle.Deserialize(args);
                var items = new List<JsonBundle>();

                // Each colour gets a border colour with every channel scaled to three quarters
                // using integer division. For example, (200,100,40) becomes (150,75,30). FromArgb
                // with three arguments gives an opaque border, whatever the original alpha.
                var indexes = outer.GetIntegerArray("indexes");

                foreach (var index in indexes) {
                    var color = adapter.GetColor(index);
                    var item = new JsonBundle();
                    item["index"] = index;
                    item["color"] = ColorTranslator.ConvertToJavaScriptColor(color);
                    item["borderColor"] = ColorTranslator.ConvertToJavaScriptColor(
                        Color.FromArgb(color.R * 3 / 4, color.G * 3 / 4,
                          color.B * 3 / 4));
                    items.Add(item);
                }

                // The generation value from the request is echoed back unchanged, defaulting to 0
                // when absent.
                return new JsonBundle {
                    { "generation", outer.GetInt("generation", 0) },
                    { "items", items }
                }.AsReadResult();
            } else if ("Invalidate".Equals(method, StringComparison.Ordinal)) {
                // Invalidate returns the state of the column picker for one axis position: its
                // calculations, the selected calculation and table, the column count, and the
                // alias data.
                var argsBundle = JsonBundle.Deserialize(args);
                var axisIndex = argsBundle.GetInt("axisIndex", 0);
                var searchExpression = argsBundle.GetString("searchExpression", null);
                var displayName = string.Empty;
                var tableIndex = argsBundle.GetInt("tableIndex", 0);
                var selectedCalculationIndex = -1;
                var calculations = new List<JsonBundle>();
                AxisExpressionParsed expression = null;
                if (tablesGiven) {
                    // A negative tableIndex asks the server to resolve the table from the
                    // expression's first column. GetDataTable then writes the resolved index back,
                    // and it is returned as selectedTableIndex. A non-negative index is used
                    // directly against dataTables.
                    var t = tableIndex < 0 ? GetDataTable(adapter, axisIndex, out tableIndex) : dataTables[tableIndex];
                    expression = GetExpression(adapter, axisIndex);
                    // A display name is produced only when the expression exists, the adapter has
                    // a visualization, and the expression carries a display name. The
                    // visualization's axis name map is passed to it.
                    displayName = expression != null && adapter.Visualization != null && expression.HasDisplayName
                      ? expression.GetDisplayName(t, false, false, adapter.Visualization.GetAxisNameMap())
                      : string.Empty;

                    // The controller is first invalidated without columns so the calculations can
                    // be listed. It is invalidated again with columns afterwards, so the column
                    // count below reflects the column list.
                    controller.Invalidate(t, expression, false);

                    if (adapter.SupportsAggregation()) {
                        foreach (var item in controller.GetCalculations(expression)) {
                            var calculation = new JsonBundle();

                            // Every matching calculation overwrites the index, so the last match
                            // wins. The value stays -1 when nothing matches or aggregation is
                            // unsupported.
                            if (item.Matches(expression)) {
                                selectedCalculationIndex = calculations.Count;
                            }

                            calculation["name"] = item.GetDisplayName();
                            calculations.Add(calculation);
                        }
                    }
                    controller.Invalidate(t, expression, true);
                }
                // The search pattern is set after both invalidations and before RefreshColumnList,
                // so the returned count reflects the filtered list.
                controller.SearchPattern = searchExpression;

                // hasAxisValue is true only when axisIndex addresses an existing expression. An
                // empty expression list always gives false.
                var valid = !adapter.InternalExpressions.IsEmpty && axisIndex >= 0 &&
                  axisIndex < adapter.InternalExpressions.AxisExpressions.Count;

                var columnCount = controller.RefreshColumnList();
                // The table names go through a HashSet, so duplicate names appear once.
                // displayName is blanked whenever the adapter does not support aliases.
                return new JsonBundle {
                    { "columnCount", columnCount },
                    { "selectedCalculationIndex", selectedCalculationIndex },
                    { "calculations", calculations.ToArray() },
                    { "selectedTableIndex", tableIndex },
                    { "tables", new HashSet<string>(dataTables.Select(t => t.Name)) },
                    { "hasAxisValue", valid },
                    { "supportsAutoBin", adapter.SupportsAutoBinning(axisIndex) },
                  { "isAutoBin", expression != null && expression.IsSimpleBinning },
                    { "displayName", adapter.SupportsAlias ? displayName : string.Empty },
                    { "supportsDisplayName", adapter.SupportsAlias }
                }.AsReadResult();
            } else if ("GetColumns".Equals(method, StringComparison.Ordinal)) {
                // Returns a window of column-list items starting at low. The loop runs up to
                // high+1 inclusive, so low 0 with high 9 asks for 11 items, and it stops early at
                // the first index the controller cannot supply.
                var argsBundle = JsonBundle.Deserialize(args);
                var lowIndex = argsBundle.GetInt("low", 0);
                var highIndex = argsBundle.GetInt("high", 0);
                var axisIndex = argsBundle.GetInt("axisIndex", 0);
                var searchExpression = argsBundle.GetString("searchExpression", null);
                var tableIndex = argsBundle.GetInt("tableIndex", 0);

                // tableIndex indexes the dataTables array built above, in the same order as
                // Invalidate reports.
                var dataTable = dataTables[tableIndex];
                var items = new List<JsonBundle>();

                var alreadySelectedExpression = GetExpression(adapter, axisIndex);

                // The order matters: invalidate against the current expression, then apply the
                // search pattern, then refresh. Item indices only line up with what the client
                // listed when they are produced the same way.
                controller.Invalidate(dataTable, alreadySelectedExpression, displayColumns: true);
                controller.SearchPattern = searchExpression;
                controller.RefreshColumnList();

                for (var c = lowIndex; c <= highIndex + 1; c++) {
                    AxisExpressionListBoxController.ListItem item;
                    if (!controller.TryGetItemAtIndex(c, out item))
                        break;

                    var itemData = new JsonBundle();
                    itemData["Text"] = item.GetDisplayName();
                    // An item is flagged as selected when it matches the expression already at
                    // this axis position. With no expression there, the null is passed to Matches.
                    itemData["Selected"] = item.Matches(alreadySelectedExpression);
                    itemData["ContextMenu"] = item.DrawRightArrow;
                    items.Add(itemData);
                }
                // TopIndex echoes the requested low bound, letting the client place the items.
                return new JsonBundle { ["TopIndex"] = lowIndex, ["Items"] = items.ToArray() }.AsReadResult();
            } else if ("GetContextMenuItems".Equals(method, StringComparison.Ordinal)) {
                // The list is prepared exactly as in GetColumns, so listIndex addresses the same
                // item the client clicked.
                var argsBundle = JsonBundle.Deserialize(args);
                var axisIndex = argsBundle.GetInt("axisIndex", 0);
                var searchExpression = argsBundle.GetString("searchExpression", null);
                var tableIndex = argsBundle.GetInt("tableIndex", 0);
                var listIndex = argsBundle.GetInt("listIndex", 0);


                var dataTable = dataTables[tableIndex];

                var alreadySelectedExpression = GetExpression(adapter, axisIndex);

                controller.Invalidate(dataTable, alreadySelectedExpression, displayColumns: true);
                controller.SearchPattern = searchExpression;
                controller.RefreshColumnList();
                var items = new List<JsonBundle>();
                AxisExpressionListBoxController.ListItem listItem;
                // An out-of-range listIndex yields an empty item list.
                if (controller.TryGetItemAtIndex(listIndex, out listItem)) {
                    foreach (var contextMenuItem in listItem.GetContextMenuItems(controller.AlreadySelectedExpression)) {
                        var itemBundle = new JsonBundle();
                        itemBundle["separator"] = contextMenuItem.IsSeparator;
                        if (!contextMenuItem.IsSeparator) {
                            itemBundle["text"] = contextMenuItem.DisplayName;
                            itemBundle["checked"] = contextMenuItem.Checked;
                            // Separators are counted in index, so index equals the position in the
                            // full menu. For [A, separator, B], B gets index 2. SelectColumn looks
                            // items up with ElementAtOrDefault over the same full sequence, so the
                            // numbering matches.
                            itemBundle["index"] = items.Count;
                            itemBundle["enabled"] = true;
                        }
                        items.Add(itemBundle);
                    }
                }
                return items.AsReadResult();
            } else if ("ValidateExpression".Equals(method, StringComparison.Ordinal)) {
                // Here args is the raw expression text, not JSON.
                var valid = true;
                var message = string.Empty;
                try {
                    // Only ExpressionException marks the text invalid, with the user-facing
                    // message. Any other exception propagates out of the read.
                    adapter.CreatePlotExpression(args);
                } catch (ExpressionException x) {
                    valid = false;
                    message = ExceptionHelper.GetUserMessageOrMessage(x);
                }
                return new JsonBundle { ["valid"] = valid, ["message"] = message }.AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        #endregion

        /// <summary>
        /// Unlike the Closed handler, this path tolerates a missing registry. It still disposes the
        /// child and clears the field.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && this.selectColumnsWebView != null) {
                var registry = this.Model.Context.GetService<WebViewRegistry>();
                if (registry != null) {
                    registry.Unregister(this.selectColumnsWebView);
                }
                this.selectColumnsWebView.Dispose();
                this.selectColumnsWebView = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This view contributes no script of its own. Its initialization is the concatenated
        /// scripts of its descendant views.
        /// </summary>
        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DocumentNode modelSnapshot) {
            this.ForEachDescendant(view => scriptBuilder.Append(view.GetInitializationScripts()));
        }

        #region Modify methods
        /// <summary>
        /// Occurs when a web page forwards a modification.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args) {
            // The first access to the property creates and registers the child view. Its
            // initialization script is then pushed to the page through this view's Update.
            if ("ShowSelectColumnsDialog".Equals(method, StringComparison.Ordinal)) {
                this.Update(this.SelectColumnsWebView.GetInitializationScript());
            } else if ("SelectCalculation".Equals(method, StringComparison.Ordinal)) {
                // The table array is rebuilt from the live adapter in the same order as in the
                // reads, so a client tableIndex taken from Invalidate selects the same table.
                var argsBundle = JsonBundle.Deserialize(args);
                var axisIndex = argsBundle.GetInt("axisIndex", 0);
                var calculationIndex = argsBundle.GetInt("calculationIndex", 0);
                var tableIndex = argsBundle.GetInt("tableIndex", 0);
                var dataTable = new[] { this.LiveAdapter.DataTable }.Concat(this.LiveAdapter.SecondaryDataTables.Where(t => t.IncludeInAxisControls)).
                    ToArray()[tableIndex];
                var controller = new AxisExpressionListBoxController(this.LiveAdapter, aggregationMenuSettings: this.aggregationMenuSettings);

                var alreadySelectedExpression = GetExpression(this.LiveAdapter, axisIndex);

                // Invalidating without columns is enough, because only the calculation list is
                // needed. calculationIndex must follow the order that Invalidate reported.
                controller.Invalidate(dataTable, alreadySelectedExpression,
                  displayColumns: false);
                var newExpression = controller.GetCalculations(alreadySelectedExpression).ToList()[calculationIndex].Expression;
                // A calculation with no expression leaves the axis untouched and logs nothing.
                if (newExpression == null) {
                    return;
                }
                var calculatedExpression = newExpression.AsPlotExpressionWithoutPreprocessor();
                var oldExpression = this.LiveAdapter.Expression;
                // The expression is set without heuristics. axisIndex is passed by ref, and the
                // call may update it.
                ExpressionAdapterExtensions.SetExpression(calculatedExpression, this.LiveAdapter, ref axisIndex, false);

                var newExpressionAfter = this.LiveAdapter.Expression;
                // The old and new whole-adapter expression strings are logged around the change.
                AnalysisApplication.LogAction(AnalysisAction.ChangeColumnOrAggregation, true, oldExpression, newExpressionAfter, "Aggregation");
            } else if ("HandleDrop".Equals(method, StringComparison.Ordinal)) {
                // HandleDrop merges dropped columns into the expression list at the drop row,
                // either replacing the expression there or inserting before it.
                var argsBundle = JsonBundle.Deserialize(args);
                var axisIndex = argsBundle.GetInt("axisIndex", 0);
                var droppedDataBundle = argsBundle.GetBundle("droppedData");
                var insert = argsBundle.GetBool("insert", false);

                //from here axisIndex only refers to drop row
                var columnNames = droppedDataBundle.GetStringArray("columnNames", true);
                // A drop without column names is ignored.
                if (columnNames == null) {
                    return;
                }

                var dataTable = this.LiveAdapter.DataTable;

                // Dropped columns are turned into expressions against the main data table only. An
                // invalid result aborts the drop.
                var droppedExpression = DragDrop.DropTarget.GetDragExpressions(droppedDataBundle, dataTable);

                if (!droppedExpression.IsValid) {
                    return;
                }
                // Only compounds with no AggregatedColumns
                if (!this.LiveAdapter.AllowContinuous) {
                    // When the adapter does not allow continuous expressions, a drop containing
                    // any post-aggregate part is rejected entirely.
                    if (droppedExpression.AxisExpressions.Any(aep => aep.HasPostAggregateExpression)) {
                        return;
                    }
                }

                //add to existing expression.
                var oldExpression = this.LiveAdapter.InternalExpressions;
                // Indices below refer to the expression list before the drop.
                var oldCount = oldExpression.AxisExpressions.Count;

                // Clamping makes a drop past the end an append. With 2 existing expressions, an
                // axisIndex of 7 becomes 2.
                axisIndex = Math.Min(axisIndex, oldCount);

                // In a collapsed tray the rows are not visible. A non-zero index appends at the
                // end, and a replace at index 0 discards all existing expressions. For example,
                // with a limit of 3 and 5 expressions, a replace drop leaves only the dropped
                // columns.
                if (oldCount > MaxNumberOfItems) {
                    if (axisIndex > 0) {
                        //if the point is over the box, axis index will be 0
                        axisIndex = oldCount;
                    } else if (!insert && axisIndex == 0) {
                        oldExpression = PlotExpressionParsed.EmptyContinuous;
                    }
                }

                // In replace mode the expression at axisIndex is removed first, and the drop is
                // then inserted at the same place. [A,B,C] with a replace at 1 by D gives [A,D,C],
                // while an insert at 1 gives [A,D,B,C].
                if (!insert && axisIndex < oldCount) {
                    oldExpression = oldExpression.IsEmpty
                      ? oldExpression
                      : oldExpression.RemoveAt(axisIndex);
                }

                PlotExpressionParsed newExpression;
                // Into an empty list, the dropped expression is used as is, keeping its own kind.
                // Otherwise it is converted to match the old expression's kind first.
                if (oldExpression.IsEmpty) {
                    newExpression = droppedExpression;
                } else {
                    // If users drop a column from a hierarchy we will change to categorical or it will fail, for
                    // example when using it in color. Now the dropped expression gets categorical if the old is.
                    droppedExpression = oldExpression.IsContinuous ? droppedExpression.MakeContinuous() : droppedExpression.MakeCategorical();

                    // Insert places the dropped parts starting at axisIndex.
                    newExpression = oldExpression.Insert(axisIndex, droppedExpression);
                }

                // Only the dropped part is validated, not the merged expression. A validation
                // failure abandons the drop silently.
                if (this.ValidateDropExpression) {
                    // Validate the expression using the adapter
                    try {
                        this.LiveAdapter.Validate(droppedExpression);
                    } catch (ExpressionException) {
                        return; // Expression not validated
                    }
                }

                // The last two arguments span the inserted parts. Dropping two columns at index 1
                // passes 1 and 2.
                DragDrop.DropTarget.ExecuteDropExpressionTransaction(this.LiveAdapter, droppedDataBundle, newExpression, axisIndex, axisIndex + droppedExpression.AxisExpressions.Count - 1);
            } else if ("SelectColumn".Equals(method, StringComparison.Ordinal)) {
                // SelectColumn applies the column picked in the list, or one of its context-menu
                // entries, to one axis position.
                AggregatedTransactionHandle handle = null;

                // Avoid nesting transactions
                if (!CommandHistory.IsExecuting) {
                    // Only a call made outside a running command opens the aggregated transaction.
                    // Inside one, handle stays null, and commit, rollback and logging are skipped.
                    handle = this.Model.Transactions.BeginAggregatedTransaction();
                }

                var success = false;

                var argsBundle = JsonBundle.Deserialize(args);
                // When the expressions are invalid or empty, axisIndex becomes -1. GetExpression
                // then returns null, so the picker is prepared with no current expression.
                var axisIndex = LiveAdapter.InternalExpressions.IsValid && !LiveAdapter.InternalExpressions.IsEmpty
                ? argsBundle.GetInt("axisIndex", 0)
                : -1;
                var searchExpression = argsBundle.GetString("searchExpression", null);
                var selectedIndex = argsBundle.GetInt("selectedIndex", 0);
                var tableIndex = argsBundle.GetInt("tableIndex", 0);
                // A contextMenuIndex above -1 picks an entry from the item's context menu, and -1
                // picks the list item itself.
                var contextMenuIndex = argsBundle.GetInt("contextMenuIndex", 0);
                // Same table ordering as the reads, so the client's tableIndex addresses the same
                // table.
                var dataTables = new[] { LiveAdapter.DataTable }.Concat(LiveAdapter.SecondaryDataTables.Where(t => t.IncludeInAxisControls)).ToArray();
                var dataTable = dataTables[tableIndex];

                var controller = new AxisExpressionListBoxController(LiveAdapter, aggregationMenuSettings: aggregationMenuSettings);

                var current = GetExpression(LiveAdapter, axisIndex);

                var oldExpression = string.Empty;
                var newExpression = string.Empty;

                try {
                    // The controller is prepared in the same order as GetColumns, so selectedIndex
                    // matches the row the client showed. success is set even when nothing was
                    // selected, so the aggregated transaction still commits.
                    Model.Transactions.ExecuteTransaction(() => {
                        controller.Invalidate(dataTable, current, displayColumns: true);
                        controller.SearchPattern = searchExpression;
                        controller.RefreshColumnList();

                        AxisExpressionParsed selectedExpression = null;
                        AxisExpressionListBoxController.ListItem listItem;
                        if (controller.TryGetItemAtIndex(selectedIndex, out listItem)) {
                            if (contextMenuIndex > -1) {
                                // ElementAtOrDefault returns null for an index past the end, which
                                // leaves the axis unchanged.
                                var contextMenuItem = listItem.GetContextMenuItems(controller.AlreadySelectedExpression).ElementAtOrDefault(contextMenuIndex);
                                if (contextMenuItem != null) {
                                    selectedExpression = contextMenuItem.Expression;
                                }
                            } else {
                                selectedExpression = listItem.Expression;
                            }
                        }

                        if (selectedExpression != null) {
                            // Unlike SelectCalculation, this sets the expression with heuristics
                            // enabled.
                            ExpressionAdapterExtensions.SetExpression(selectedExpression.AsPlotExpressionWithoutPreprocessor(), LiveAdapter, ref axisIndex, true);
                            newExpression = LiveAdapter.Expression;
                        }

                        success = true;
                    });

                    // Auto configures geocoding axis for the layer visualization if geocoding axis has changed.
                    var target = Model.Context.GetAncestor<LayerVisualization>();

                    // After the change, when this view's model is the geocoding axis of an
                    // enclosing layer visualization, geocoding is reconfigured. This applies to
                    // any non-marker layer, or a marker layer positioned by identifier. It runs
                    // inside the aggregated transaction when one was opened.
                    if (target != null) {
                        var markerLayerVisualization = target as MarkerLayerVisualization;
                        if (markerLayerVisualization == null || markerLayerVisualization.PositioningMethod == PositioningMethod.Identifier) {
                            if (Model.Equals(target.GeocodingAxis)) {
                                target.AutoConfigureGeocodingWithProgress(true, false, true);
                            }
                        }
                    }

                    // Commit transaction
                    if (handle != null && success) {
                        // Commit and logging happen only when this call owns the transaction and
                        // the inner transaction completed.
                        handle.Commit();
                        AnalysisApplication.LogAction(AnalysisAction.ChangeColumnOrAggregation, true, oldExpression, newExpression, "Column");
                    }
                } catch (Exception)
  {
                    // Rollback if anything went wrong
                    if (handle != null) {
                        // Any failure rolls back the owned transaction, and the exception is
                        // rethrown with its original stack.
                        handle.Rollback();
                    }
                    throw;
                }
            } else if ("MoveExpression".Equals(method, StringComparison.Ordinal)) {
                // sourceIndex and targetIndex come from the page as positions in the expression
                // list.
                var argsBundle = JsonBundle.Deserialize(args);
                var sourceIndex = argsBundle.GetInt("sourceIndex", 0);
                var targetIndex = argsBundle.GetInt("targetIndex", 0);

                // Moving left -> remaining insert index is 1 too high.
                if (sourceIndex < targetIndex)
                    targetIndex -= 1;

                // Moving right needs the adjustment above because removing the source shifts later
                // positions down by one. Moving A from 0 to 3 in [A,B,C,D] gives target 2, and
                // removing then inserting yields [B,C,A,D].
                var expression = LiveAdapter.InternalExpressions;

                // Both indices are clamped into the range 0 to Count-1, so out-of-range requests
                // move the nearest existing item.
                targetIndex = Math.Max(0, Math.Min(targetIndex,
                                    expression.AxisExpressions.Count - 1));
                sourceIndex = Math.Max(0, Math.Min(sourceIndex,
                                    expression.AxisExpressions.Count - 1));

                var result = expression.GetPartAsPlotExpression(sourceIndex);
                expression = expression.RemoveAt(sourceIndex);
                expression = expression.Insert(targetIndex, result);
                // The reordered expression is stored without heuristics.
                LiveAdapter.SetExpressionsWithoutHeuristics(expression);
            } else if ("CustomExpression".Equals(method, StringComparison.Ordinal)) {
                try {
                    // The attempt is logged before parsing, so a failed parse still produces a log
                    // entry. Here args is the raw expression text.
                    AnalysisApplication.LogAction(AnalysisAction.SetCustomExpression, true, this.LiveAdapter.Expression, args, "CustomExpressionDialogWeb");
                    var customExpr = this.LiveAdapter.CreatePlotExpression(args);
                    // Text with preprocessor entities is stored verbatim. Everything else is
                    // stored in its pretty-printed form with comments kept.
                    if (customExpr.IsPreprocessorEntitiesUsed) {
                        this.LiveAdapter.Expression = customExpr.InputString;
                    } else {
                        this.LiveAdapter.Expression = customExpr.PrettyPrint(Dxp.Data.Expressions.SyntaxTree.PrettyPrintContext.DefaultWithComments);
                    }
                } catch (ExpressionException) {
                    // ignore (there is already an error message beneath the DEBox - we leave the DEBox open
                }
            } else if ("Remove".Equals(method, StringComparison.Ordinal)) {
                // Here args is a bare integer in invariant culture. Non-numeric text makes
                // int.Parse throw, and an out-of-range index is ignored.
                var index = int.Parse(args, CultureInfo.InvariantCulture);
                var count = this.LiveAdapter.InternalExpressions.AxisExpressions.Count;
                if (index >= 0 && index < count)
                    this.LiveAdapter.RemoveExpression(index);
            } else if ("RemoveAll".Equals(method, StringComparison.Ordinal)) {
                // Replaces everything with the empty continuous expression, applying heuristics
                // and passing -1 for both index arguments.
                this.LiveAdapter.SetExpressionsWithHeuristics(PlotExpressionParsed.EmptyContinuous, -1, -1);
            } else if ("SetBinCount".Equals(method, StringComparison.Ordinal)) {
                var bundle = JsonBundle.Deserialize(args);
                var axisIndex = bundle.GetInt("index", 0);
                var value = bundle.GetInt("value", 0);
                var dblClick = bundle.GetBool("dblClick", false);

                // An out-of-range index is ignored.
                if (axisIndex < 0 || axisIndex >= this.LiveAdapter.InternalExpressions.AxisExpressions.Count)
                    return;

                // The bin count is clamped to the range 1 to 1000, so 0 becomes 1 and 5000 becomes
                // 1000.
                value = Math.Max(1, Math.Min(1000, value));


                var oldExpression = this.LiveAdapter.InternalExpressions.AxisExpressions[axisIndex];
                // A double click also switches the binning method to "BinByEvenIntervals".
                // Otherwise null is passed as the method name.
                this.LiveAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewBinCount(value, dblClick ? "BinByEvenIntervals" : null), axisIndex);
            } else if ("ToggleAutoBin".Equals(method, StringComparison.Ordinal)) {
                var bundle = JsonBundle.Deserialize(args);
                var axisIndex = bundle.GetInt("index", 0);
                if (axisIndex < 0 || axisIndex >= this.LiveAdapter.InternalExpressions.AxisExpressions.Count)
                    return;

                var oldExpression = this.LiveAdapter.InternalExpressions.AxisExpressions[axisIndex];
                // Toggling flips the current state: a simply binned expression loses its
                // auto-binning, and anything else gains it.
                var useAutoBin = !oldExpression.IsSimpleBinning;

                //Set the Autobin expression to the axis.
                ExpressionAdapterExtensions.SetExpressionDelegate setExpressionDelegate = (plotExpressionParsed, useHeuristics) => ExpressionAdapterExtensions.SetExpression(plotExpressionParsed, this.LiveAdapter, ref axisIndex, useHeuristics);
                // The delegate captures axisIndex, so the by-ref update made inside SetExpression
                // lands on this local.
                ExpressionAdapterExtensions.ChangeAutobinState(useAutoBin, oldExpression, this.LiveAdapter, axisIndex, setExpressionDelegate);
            } else if ("SetPruneLevel".Equals(method, StringComparison.Ordinal)) {
                var bundle = JsonBundle.Deserialize(args);
                var axisIndex = bundle.GetInt("index", 0);
                var value = bundle.GetInt("value", 0);

                if (axisIndex < 0 || axisIndex >= this.LiveAdapter.InternalExpressions.AxisExpressions.Count)
                    return;

                var oldExpression = this.LiveAdapter.InternalExpressions.AxisExpressions[axisIndex];
                // The prune level from the page is applied unclamped. CreateSettings clamps the
                // value only when displaying it.
                this.LiveAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewPruneLevel(value), axisIndex);
            } else if ("MergeIntoHierarchy".Equals(method, StringComparison.Ordinal)) {
                this.LiveAdapter.TryMergeIntoHierarchyWithProgress();
            } else if ("SetTimeLevel".Equals(method, StringComparison.Ordinal)) {
                var bundle = JsonBundle.Deserialize(args);
                var axisIndex = bundle.GetInt("index", 0);
                var value = bundle.GetInt("value", 0);

                if (axisIndex < 0 || axisIndex >= this.LiveAdapter.InternalExpressions.AxisExpressions.Count)
                    return;

                var oldExpression = this.LiveAdapter.InternalExpressions.AxisExpressions[axisIndex];
                // The time level reuses WithNewPruneLevel. A null result leaves the axis
                // unchanged.
                oldExpression = oldExpression.WithNewPruneLevel(value);
                if (oldExpression != null) {
                    this.LiveAdapter.SetExpressionWithoutHeuristics(oldExpression, axisIndex);
                }
            } else if ("FxButtonClicked".Equals(method, StringComparison.Ordinal)) {
                // FxButtonClicked opens the data-function popout for one expression, or for all of
                // them when the tray is collapsed.
                FxButtonClicked(JsonBundle.Deserialize(args));
            } else if ("newDisplayName".Equals(method, StringComparison.Ordinal)) {
                var jsonBundle = JsonBundle.Deserialize(args);
                var newDisplayName = jsonBundle.GetString("newDisplayName", null);
                var index = jsonBundle.GetInt("index", 0);

                // A blank name strips all aliases from the expression. Any other name replaces
                // every alias with that name.
                var oldExpression = GetExpression(this.liveAdapter, index).AsPlotExpressionWithoutPreprocessor();
                var handle = string.IsNullOrWhiteSpace(newDisplayName)
                  ? oldExpression.WithoutAliases()
                  : oldExpression.ReplaceAliases(a => newDisplayName);
                this.Model.Transactions.ExecuteTransaction(() =>
                ExpressionAdapterExtensions.SetExpression(handle, this.LiveAdapter, ref index, false));
                // Unlike the other branches, this one also passes the call on to the base handler
                // after setting the expression.
                base.InvokeModifyImpl(method, args);
            } else if ("RemoveColumnFromMarked".Equals(method, StringComparison.Ordinal)) {
                // Only an Axis model has its binding cleared. For any other node type the
                // transaction makes no change.
                this.Model.Transactions.ExecuteTransaction(() => {
                    var axis = this.Model as Axis;
                    if (axis != null) {
                        axis.Binding = null;
                    }
                });
            } else
  {
                base.InvokeModifyImpl(method, args);
            }
        }
        #endregion

        private void FxButtonClicked(JsonBundle argsBundle) {
            // Without a main data table there is nothing to qualify names against, so no popout is
            // shown.
            if (this.LiveAdapter.DataTable == null) {
                return;
            }

            Dictionary<DataFunction, HashSet<DataColumn>> dataFunctions;

            // A collapsed tray checks every expression at once. Otherwise only the expression at
            // the sent index is checked, and an out-of-range index shows nothing.
            if (argsBundle.GetBool("isCollapsed", false)) {
                if (!DataFunctionInputWebView.TryGetDataFunctions(((DocumentNode)this.LiveAdapter.DataTable).Context.GetAncestor<DataManager>(),
                      this.LiveAdapter.InternalExpressions.AxisExpressions.Select(ae => ae.QualifyNames(this.LiveAdapter.DataTable.Name)), out dataFunctions)) {
                    return;
                }
            } else {
                var index = argsBundle.GetInt("index", 0);
                if (index < 0 || index >= this.LiveAdapter.InternalExpressions.AxisExpressions.Count)
                    return;

                var qualifiedAxisExpression = this.LiveAdapter.InternalExpressions.AxisExpressions[index].
                    QualifyNames(this.LiveAdapter.DataTable.Name);

                if (!DataFunctionInputWebView.TryGetDataFunctions(((DocumentNode)this.LiveAdapter.DataTable).Context.GetAncestor<DataManager>(),
                      qualifiedAxisExpression, out dataFunctions)) {
                    return;
                }
            }

            // Each data function becomes a bundle with its name and the names of the referenced
            // columns, in dictionary order.
            var dataFunctionRefs = new List<JsonBundle>();
            foreach (var dataFunction in dataFunctions) {
                var kvp = new JsonBundle();
                dataFunctionRefs.Add(kvp);
                kvp["name"] = dataFunction.Key.Name;
                var references = new List<string>();
                kvp["references"] = references;
                foreach (var reference in dataFunction.Value) {
                    references.Add(reference.Name);
                }
            }

            // The serialized list and the anchor bundle from the request are formatted into the
            // popout script as its two arguments.
            this.Update("Elteno.Controls.FxPopout.showFxPopout({0},{1});", JsonSerializer.Serialize(dataFunctionRefs),
              JsonSerializer.Serialize(argsBundle.GetBundle("anchor")));
        }

        /// <summary>
        /// When an update is detected, the web control is updated using <see cref="EnqueueUpdate()"></see>.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming) {
            // Updates are handled the same way whether or not the source is streaming.
            this.EnqueueUpdate();
        }

        /// <summary>
        /// Validate the container box supplied. Should normally be a Section box or a top level box.
        /// </summary>
        /// <param name="box">The box to validate.</param>
        /// <exception cref="Exception">Thrown when the box is not valid.</exception>
        /// <remarks>
        /// This is used to validate <see cref="ContainerBox"/>. If the box is invalid, it will not be assigned if set
        /// using that property.</remarks>
        protected override void ValidateContainerBox(Box box) {
            // The base checks run first. This view then also requires the style rules to allow an
            // axis tray under the box's style node.
            base.ValidateContainerBox(box);

            if (!AxisTray.CanHaveParent(box.StyleNode))
                throw ExceptionHelper.InvalidOperation("Attempt to set a container box that is not a valid parent.");
        }

        /// <summary>
        /// Builds autocomplete suggestions for a single-line expression with the caret at location.
        /// line and generation are only echoed back, and valid is always true.
        /// </summary>
        private static JsonBundle ProvideIntellisense(string args, IExpressionAdapter adapter) {
            var argsBundle = JsonBundle.Deserialize(args);
            var expression = argsBundle.GetString("expression", null);
            var location = argsBundle.GetInt("location", 0);
            var line = argsBundle.GetInt("line", 0);
            var generation = argsBundle.GetInt("generation", 0);

            // The editor wrapper presents the whole expression as one line with the caret at
            // location. Styler and intellisense then work on it as if it were a real editor.
            var scintilla = new DummyScintilla(expression, location);

            var rules = new NcfeStyler(scintilla);
            var intellisense = new NcfeIntellisense(scintilla, rules);

            // The intellisense gets its context from the adapter before the styler is linked to
            // it.
            intellisense.SetNcfeContext(adapter.DataTable, adapter.TypeCheckContext, adapter.LicensedMethodRegistry, adapter.AllowsPreProcessorSyntax);
            if (adapter.AllowCategorical) {
                intellisense.EnableCategoricalKeywordsAutoComplete();
            }
            rules.SetNcfeContext(intellisense);

            NcfeIntellisenseContext ic;
            var autoCompleteList = intellisense.GetAutoCompleteListEx(out ic);
            // A partial word filters suggestions by case-insensitive prefix, so "su" keeps "Sum"
            // and "SUM". Without a partial word outside a column, the list is emptied. Inside a
            // column with no partial word, the full list is kept.
            if (!string.IsNullOrWhiteSpace(ic.PartialWord)) { // "where" (and "in [calc...")
                var filtered = new List<NcfeIntellisense.Item>();
                foreach (var item in autoCompleteList) {
                    if (item.Text.StartsWith(ic.PartialWord, StringComparison.OrdinalIgnoreCase))
                        filtered.Add(item);
                }
                autoCompleteList = filtered;
            } else if (!ic.InColumn) { // example: double[ asdasd
                autoCompleteList = new List<NcfeIntellisense.Item>();
            }

            // The texts and tooltips are parallel lists in the same order.
            var result = autoCompleteList.Select(i => i.Text).ToList();
            var tooltips = autoCompleteList.Select(i => i.Description).ToList();

            return new JsonBundle {
                ["valid"] = true,
                ["result"] = result,
                ["tooltips"] = tooltips,
                ["expression"] = expression,
                ["line"] = line,
                ["generation"] = generation,
                ["location"] = location,
                ["inColumn"] = ic.InColumn,
                ["partialWord"] = ic.PartialWord
            };
        }

        private class DummyScintilla : IScintilla {
            private readonly string expression;
            private readonly int location;

            public DummyScintilla(string expression, int location) {
                this.expression = expression;
                this.location = location;
            }

            public Encoding Encoding {
                get { return Encoding.UTF8; }
            }

            public void SetStyling(int lengthInBytes, int style) {
            }

            /// <summary>
            /// CharAt indexes the string by character position.
            /// </summary>
            public char CharAt(int position) {
                return this.expression[position];
            }

            public void StartStyling(int position, int mask) {
            }

            public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber) {
                lineNumber = 0;
                startPositionInBytesAbsolute = this.location;
                caretPositionInBytesRelative = this.location;
                return this.expression;
            }

            public string GetLine(int lineNumber) {
                return this.expression;
            }
        }

        #region Private helpers for ProvideIntellisense

        /// <summary>
        /// Get the DataTable for the controller at the given index. Null then the DataTable for the controller is returned.
        /// Also provides out the index for which DataTable that was returned. (0 if the controller's DataTable was returned)
        ///
        /// From this state: axisIndex of a string column in a secondary data table, this method will return the DataTable for
        /// the secondary data table and tableIndex out arg = 1. Another example: axisIndex of an int column in main data table,
        /// this method will return the main data table and tableIndex out arg = 0.
        /// </summary>
        /// <remarks>
        /// Here are some indices: 0: LiveAdapter.DataTable, 1: secondary data table 1, 2: secondary data table 2, etc. The mappings here
        /// are important because of how the (data) columns are organized client side.
        /// </remarks>
        /// <param name="adapter">The adapter.</param>
        /// <param name="axisIndex">The axis index.</param>
        /// <param name="tableIndex">Index for the returned DataTable.</param>
        /// <returns>See discussion.</returns>
        private static DataTable GetDataTable(IExpressionAdapter adapter, int axisIndex, out int tableIndex) {
            // Table indices follow the dataTables ordering used by the reads: 0 is the main table,
            // then only the secondaries included in axis controls, counted from 1.
            var dataTable = adapter.DataTable;
            var expression = GetExpression(adapter, axisIndex);

            // With no expression at axisIndex, the main table and index 0 are returned.
            if (expression == null) {
                tableIndex = 0;
                return dataTable;
            }

            var firstColumnQualifiedName = expression.FirstColumnNameQualified;
            // A first column without a table name also falls back to the main table and index 0.
            if (firstColumnQualifiedName == null ||
              string.IsNullOrEmpty(firstColumnQualifiedName.TableName)) {
                tableIndex = 0;
                return dataTable;
            }

            // Table names are compared ordinally, so the match is case-sensitive.
            if (firstColumnQualifiedName.TableName.Equals(dataTable.Name, StringComparison.Ordinal)) {
                tableIndex = 0;
                return dataTable;
            }

            var index = 1;

            // With secondaries A (excluded) and B (included), a column from B yields index 1,
            // because excluded tables are not counted.
            foreach (var t in adapter.SecondaryDataTables.Where(dt => dt.IncludeInAxisControls)) {
                if (firstColumnQualifiedName.TableName.Equals(t.Name, StringComparison.Ordinal)) {
                    tableIndex = index;
                    return t;
                }
                index++;
            }

            // A table that matches neither the main table nor an included secondary falls back to
            // index 0.
            tableIndex = 0;
            return dataTable;
        }

        /// <summary>
        /// Returns the adapters expression at the index. Null if index is outside of index range.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="index">The axis expression index.</param>
        /// <returns>Null or the adapter's expression at the given index.</returns>
        private static AxisExpressionParsed GetExpression(IExpressionAdapter adapter, int index) {
            // Out-of-range indices, including -1, return null. Callers use that null to mean no
            // current expression.
            if (index >= 0 && index < adapter.InternalExpressions.AxisExpressions.Count) {
                var axisExpression = adapter.InternalExpressions.AxisExpressions[index];
                // When the first table name is null, the expression is qualified with the main
                // table's name, so callers always receive table-qualified names.
                if (axisExpression.TableNames.FirstOrDefault() == null) {
                    // adapter.InternalExpressions can be partially unqualified, need column from type system to have table name
                    return axisExpression.QualifyNames(adapter.DataTable.Name);
                } else {
                    return axisExpression;
                }
            }
            return null;
        }
        #endregion

        private void EnqueueUpdate() {
            // A detached model returns at once, before pending reads are cancelled.
            if (!this.Model.IsAttached) {
                return; // Detached => discard all pending events and exit
            }

            // Pending reads are cancelled before the visibility and container checks, so even a
            // hidden tray stops answering reads that were started earlier.
            this.CancelAllReadOperations();

            if (!this.Settings.IsVisible()) {
                return;
            }

            // CreateSettings throws without a container box, so this check keeps updates before
            // layout silent.
            if (this.ContainerBox == null) {
                return;
            }

            var settings = this.CreateSettings();

            // OnUpdate fires after the bundle is built and before the script reaches the page.
            if (OnUpdate != null) {
                OnUpdate();
            }

            // The script calls the client-side update with this view's Id and the serialized
            // bundle, formatted with invariant culture.
            var scriptPart =
              Localization.FormatInvariant("Elteno.Visuals.AxisTrayControl.update('{0}',{1});", Id, JsonSerializer.Serialize(settings));
            this.Update(scriptPart);
        }
    }
}
