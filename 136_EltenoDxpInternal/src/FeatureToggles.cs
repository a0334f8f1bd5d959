/*
 * Holds the program's feature switches as named nodes that back static properties, and builds from
 * those nodes the tree shown in a feature toggle menu. Each switch is a private static Toggle,
 * created once during type initialization with its starting value. The public properties read that
 * Toggle's Value, and some also write it, so code and the menu share one state. Per-area builder
 * methods group the toggles into Category nodes, GetMenuNodes gathers the areas and sorts the
 * nodes inside each category by name, and ToggledTogglesAsString walks that tree to list every
 * leaf whose value differs from its starting value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Internal
{
    /// <summary>
    /// Static, so all toggle state lives in static fields that are initialized once, in textual
    /// order, when the class is first used, and then shared by every caller for the rest of the
    /// process.
    /// </summary>
    internal static class FeatureToggles
    {
        #region Official release settings

        private const bool IsOfficial = true;
        private const bool IsDebug = false;

        #endregion Official release settings


        /// <summary>
        /// The setter writes into the same Toggle object the menu tree holds. A value set from code
        /// therefore shows in the menu, and ToggledTogglesAsString reports it as soon as it differs
        /// from the starting false.
        /// </summary>
        public static bool CefDebugKeyEvents
        {
            get { return cefDebugKeyEvents.Value; }
            set { cefDebugKeyEvents.Value = value; }
        }

        /// <summary>
        /// Reads and writes useWindowLessCef, which is declared further down. A property may refer
        /// to a later field because its body only runs after type initialization has assigned every
        /// field.
        /// </summary>
        public static bool UseWindowlessCef
        {
            get { return useWindowLessCef.Value; }
            set { useWindowLessCef.Value = value; }
        }

        /// <summary>
        /// The child order given here does not matter to the menu: GetMenuNodes sorts by name, so
        /// "Cef: Debug key events" comes before "Use Windowless CEF".
        /// </summary>
        private static MenuNode CreateCefMenu()
        {
            return
                new Category(
                    "CEF",
                    useWindowLessCef,
                    cefDebugKeyEvents);
        }

        #region Support for menu tree in feature toggle menu.

        /// <summary>
        /// A constant false. The initial value of showAllLibraryItemPropertiesInDetailsPane is
        /// ANDed with it, so that toggle starts false and the user name check is never evaluated.
        /// </summary>
        public static bool IsInternalBuild => false;

        /// <summary>
        /// Builds a fresh tree on each call, with new Category objects every time. The leaf Toggle
        /// objects are the shared static fields, though, so a value changed through one tree
        /// appears in every later tree and in the static properties.
        /// </summary>
        public static IEnumerable<MenuNode> GetMenuNodes() { return SortMenuNodes(GetMenuNodesUnsorted()); }

        /// <summary>
        /// Returns the changed leaves in menu order, as name = value pairs joined by "; ". It
        /// returns an empty string when every leaf still matches its starting value.
        /// </summary>
        public static string ToggledTogglesAsString()
        {
            // Captured and extended by the local function below, so all recursion levels append to
            // one string.
            var result = string.Empty;
            // Depth-first walk over the sorted tree. A node with children is descended into, and a
            // node without children is compared against its starting value.
            void HandleFeatureToggleNodes(IEnumerable<MenuNode> nodes)
            {
                foreach (var it in nodes)
                {
                    // A non-null Children marks a container (a Category or an Enumeration). Toggle
                    // and enum value items pass null to the base constructor, which is what makes
                    // them leaves here.
                    if (it.Children != null)
                        HandleFeatureToggleNodes(it.Children);
                    else if (it.Value != it.PrecompiledValue)
                    {
                        // Adds the separator only when something is already written, so the result
                        // never starts with "; ".
                        if (!string.IsNullOrEmpty(result))
                        {
                            result += "; ";
                        }
                        // Worked example: if "Render raster grid" was turned on and "Enable
                        // Direct2d" turned off, the result is "Render raster grid = True; Enable
                        // Direct2d = False". Debug sorts before Visuals, and bool.ToString gives
                        // "True" and "False".
                        result += it.Name + " = " + it.Value.ToString();
                    }
                }
            }
            // Walks the sorted tree, so the pairs follow alphabetical category and item order, not
            // the order of the builder methods.
            HandleFeatureToggleNodes(GetMenuNodes());
            return result;
        }
        /// <summary>
        /// A lazy iterator, so each area builder runs only when the sequence is enumerated. The
        /// order here has no effect on the menu because GetMenuNodes sorts it; a new area builder
        /// must be listed here to appear at all.
        /// </summary>
        private static IEnumerable<MenuNode> GetMenuNodesUnsorted()
        {
            yield return CreateDebugMenu();
            yield return CreateCefMenu();
            yield return CreateWebServerMenu();
            yield return CreatePlotCanvasMenu();
            yield return CreateExportMenu();
            yield return CreateStreamingMenu();
            yield return CreateVisualsMenu();
            yield return CreateDrawingMenu();
            yield return CreateFiltersMenu();
            yield return CreateDataMenu();
            yield return CreateScriptTrustMenu();
            yield return CreateWebViewMenu();
        }

        /// <summary>
        /// Lazily sorts one level by Name and recurses into each Category, rebuilding it with a
        /// sorted child sequence. The rebuilt category is a new object, so a Value set on the
        /// unsorted one is not carried over. Its Children is itself a lazy iterator that sorts
        /// again each time it is enumerated.
        /// </summary>
        internal static IEnumerable<MenuNode> SortMenuNodes(IEnumerable<MenuNode> menuNodes)
        {
            // OrderBy is stable, so nodes with equal names keep their relative order. Worked
            // example for Export: "Enable Map Chart SVG export", "Excel: Ask for unzip", "Excel:
            // Export data as formatted text", "Export Renderer debug output", "Use the deprecated
            // PDF export for apps".
            foreach (var node in menuNodes.OrderBy(mn => mn.Name))
            {
                // Only Category is recursed into. An Enumeration is a different subclass and is
                // returned unchanged, so its value items keep the declaration order of the enum
                // members.
                if (node is Category category)
                    yield return new Category(category.Name, SortMenuNodes(category.Children));
                else
                    yield return node;
            }
        }

        /// <summary>
        /// Base of every menu entry. A container passes its children, and a leaf passes null, which
        /// is the test ToggledTogglesAsString uses to tell the two apart.
        /// </summary>
        public abstract class MenuNode
        {
            /// <summary>
            /// Stores the children sequence as given, without copying it. A lazy sequence passed
            /// here is re-enumerated by each reader of Children.
            /// </summary>
            protected MenuNode(string name, IEnumerable<MenuNode> children)
            {
                Name = name;
                Children = children;
                // Derived from the display name, e.g. "FeatureToggle Enable Direct2d". Two nodes
                // with the same name therefore get the same Id.
                Id = "FeatureToggle " + name;
            }

            /// <summary>
            /// The value the node had when created. ToggledTogglesAsString reports a leaf only when
            /// Value differs from this.
            /// </summary>
            public abstract bool PrecompiledValue { get; }

            /// <summary>
            /// The current state, which is read and written by the menu and, through the static
            /// properties, by code.
            /// </summary>
            public abstract bool Value { get; set; }

            public IEnumerable<MenuNode> Children { get; }

            public string Id { get; }

            public string Name { get; }
        }

        /// <summary>
        /// A pure grouping node. Its own Value is stored but never passed to its children, and
        /// toggling a category does not switch its members.
        /// </summary>
        private sealed class Category : MenuNode
        {
            public Category(string name, IEnumerable<MenuNode> children)
                : base(name, children)
            {
            }

            /// <summary>
            /// The cast makes this overload forward to the IEnumerable constructor. Without it the
            /// array would bind back to this same params overload.
            /// </summary>
            public Category(string name, params MenuNode[] children)
                : this(name, (IEnumerable<MenuNode>)children)
            {
            }

            /// <summary>
            /// Fixed at false. Categories have children, so ToggledTogglesAsString never compares
            /// this value.
            /// </summary>
            public override bool PrecompiledValue => false;

            public override bool Value { get; set; }
        }

        /// <summary>
        /// The leaf node behind every boolean property in this class.
        /// </summary>
        private sealed class Toggle : MenuNode
        {
            /// <summary>
            /// Passes null as children, which marks the node as a leaf for ToggledTogglesAsString.
            /// </summary>
            public Toggle(string name, bool initialValue)
                : base(name, null)
            {
                // Both values start equal, so a toggle is reported as changed only after its Value
                // is set to the other bool.
                PrecompiledValue = initialValue;
                Value = initialValue;
            }

            public override bool PrecompiledValue { get; }

            public override bool Value { get; set; }
        }

        /// <summary>
        /// Represents a choice among the members of enum T. The current member is EnumValue, and
        /// each member appears as a child ValueItem whose Value reads true while it is the current
        /// one.
        /// </summary>
        private sealed class Enumeration<T> : MenuNode where T : struct
        {
            /// <summary>
            /// The children are built before this constructor body runs, then wired to this owner
            /// below. Each ValueItem needs that link before its Value can be read.
            /// </summary>
            public Enumeration(string name, T enumValue)
                : base(name, CreateChildren())
            {
                if (!typeof(T).IsEnum)
                {
                    throw new InvalidOperationException("Type not enum.");
                }

                // Sets the current member. Every child compares itself with this value whenever it
                // is read, so nothing else has to be updated.
                EnumValue = enumValue;
                // Gives each item its owner. This works only because CreateChildren returns a
                // List: enumerating Children again yields the same item objects that later readers
                // will see.
                foreach (var child in Children)
                {
                    ((ValueItem)child).InitOwner(this);
                }
            }

            /// <summary>
            /// Settable both by ShapeRendering and by selecting a value item. Items read it live,
            /// so either path is reflected at once.
            /// </summary>
            public T EnumValue { get; set; }

            public override bool PrecompiledValue => false;

            /// <summary>
            /// Stored only; value items read EnumValue, not this flag.
            /// </summary>
            public override bool Value { get; set; }

            /// <summary>
            /// Static because it runs as a base constructor argument, before this instance can be
            /// used. It adds one item per member returned by Enum.GetValues, in that order.
            /// </summary>
            private static IEnumerable<MenuNode> CreateChildren()
            {
                var children = new List<MenuNode>();
                foreach (T item in Enum.GetValues(typeof(T)))
                {
                    children.Add(new ValueItem(item));
                }
                return children;
            }

            /// <summary>
            /// One selectable member of the enum, acting like a radio button inside its owner.
            /// </summary>
            private sealed class ValueItem : MenuNode
            {
                /// <summary>
                /// Holds the same member as value. Both are fixed at construction.
                /// </summary>
                private readonly T initialValue;
                private readonly T value;
                /// <summary>
                /// Set once by the owner's constructor. Until then, reading Value or
                /// PrecompiledValue would dereference null.
                /// </summary>
                private Enumeration<T> ownerEnumeration;

                public ValueItem(T value)
                    : base(CreateName(value), null)
                {
                    initialValue = value;
                    this.value = value;
                }

                /// <summary>
                /// Compares the owner's current member with this item's own member, so it reads
                /// true for whichever item is currently selected.
                /// </summary>
                public override bool PrecompiledValue => object.Equals(ownerEnumeration.EnumValue, initialValue);

                public override bool Value
                {
                    // True when the owner's current member equals this item's member. For
                    // ImageShapeRendering the four members are distinct, so exactly one item reads
                    // true.
                    get { return object.Equals(this.value, ownerEnumeration.EnumValue); }
                    set
                    {
                        // Only true selects. Setting false is ignored, so an item is deselected by
                        // selecting another member.
                        if (value)
                        {
                            ownerEnumeration.EnumValue = this.value;
                        }
                    }
                }

                /// <summary>
                /// Called by Enumeration's constructor for every child right after construction.
                /// </summary>
                public void InitOwner(Enumeration<T> owner)
                {
                    ownerEnumeration = owner;
                }

                /// <summary>
                /// Makes a display name by splitting before each capital letter that is not the
                /// first character, then joining the parts with spaces.
                /// </summary>
                private static string CreateName(T value)
                {
                    // The pattern is zero-width, so no characters are lost. "NoCaching" gives "No
                    // Caching", "MipMap" gives "Mip Map", and "Default" stays "Default".
                    return string.Join(" ", Regex.Split(value.ToString(), "(?<!^)(?=[A-Z])"));
                }
            }
        }

        #endregion Support for menu tree in feature toggle menu.


        #region Data

        /// <summary>
        /// Read-only from code. The value changes only through the node in the Data functions
        /// category.
        /// </summary>
        public static bool AllowDragAndDropDfd => allowDragAndDropDfd.Value;

        /// <summary>
        /// Whether visualizations offer their actions in the web user interface; off by default.
        /// </summary>
        public static bool ActionsWebUI => actionsWebUI.Value;

        /// <summary>
        /// Starts false and is listed in the CEF category built by CreateCefMenu.
        /// </summary>
        private static readonly Toggle cefDebugKeyEvents = new Toggle("Cef: Debug key events", initialValue: false);

        /// <summary>
        /// Starts false; shown in the CEF category under this display name.
        /// </summary>
        private static readonly Toggle useWindowLessCef = new Toggle("Use Windowless CEF", initialValue: false);

        /// <summary>
        /// A get/set wrapper: code may switch the toggle directly, and the menu reflects the change
        /// because both share the field.
        /// </summary>
        public static bool AllowZeroDataTables
        {
            get { return allowZeroDataTables.Value; }
            set { allowZeroDataTables.Value = value; }
        }
        /// <summary>
        /// Read and written through asyncDataLoadDebugging, a Data category toggle that starts
        /// false.
        /// </summary>
        public static bool AsyncDataLoadDebugging
        {
            get { return asyncDataLoadDebugging.Value; }
            set { asyncDataLoadDebugging.Value = value; }
        }
        /// <summary>
        /// Backed by a toggle that starts false; its display name is what ToggledTogglesAsString
        /// prints on the left of "=".
        /// </summary>
        public static bool DataCanvasDetailsGuidsAreClickableToSearchTheLibrary
        {
            get { return dataCanvasDetailsGuidsAreClickableToSearchTheLibrary.Value; }
            set { dataCanvasDetailsGuidsAreClickableToSearchTheLibrary.Value = value; }
        }
        public static bool DebugDataSourcesMockInformationServices
        {
            get { return debugDataSourcesMockInformationServices.Value; }
            set { debugDataSourcesMockInformationServices.Value = value; }
        }
        /// <summary>
        /// Read-only properties like those that follow have no setter, so only the menu node can
        /// change their value.
        /// </summary>
        public static bool EnableMouseDwellCalltips => enableMouseDwellCalltips.Value;
        public static bool EnableMostCommonCasingInsight => enableMostCommonCasingInsight.Value;
        public static bool EnablePrototypeInsights => enablePrototypeInsights.Value;
        public static bool EnableViewsInConnectionFlyoutForms => enableViewsInConnectionFlyoutForms.Value;
        public static bool EnableViewsInConnectionFlyout => enableViewsInConnectionFlyout.Value;
        public static bool EnableDataTableOverview => enableDataTableOverview.Value;
        public static bool EnableGeocodingInDataPanel => enableGeocodingInDataPanel.Value;
        /// <summary>
        /// Writable from code. Setting it true makes ToggledTogglesAsString list "Use WIP faster
        /// SBDF import = True".
        /// </summary>
        public static bool FasterSBDFImport
        {
            get { return fasterSBDFImport.Value; }
            set { fasterSBDFImport.Value = value; }
        }
        /// <summary>
        /// Reads a toggle shown in the Data functions sub-category of Data.
        /// </summary>
        public static bool IgnoreForceLocalEngineFlag => ignoreForceLocalEngineFlag.Value;
        public static bool InDbColumnHeuristics => inDbColumnHeuristics.Value;
        public static bool InDbDataFunctions => inDbDataFunctions.Value;
        public static bool AllowEltenoNotificationsForPython => allowEltenoNotificationsForPython.Value;
        public static bool PythonHotSpares => pythonHotSpares.Value;
        /// <summary>
        /// A get/set wrapper over a Data category toggle that starts false.
        /// </summary>
        public static bool InformationFlowDebugging
        {
            get { return informationFlowDebugging.Value; }
            set { informationFlowDebugging.Value = value; }
        }
        public static bool ReplaceCorruptEmbeddedDataWithEmptyData => replaceCorruptEmbeddedDataWithEmptyData.Value;
        public static bool ShowMockExternalLibraries => mockExternalLibraries.Value;




        /// <summary>
        /// Backed by a toggle shown in the "Data relations overview" sub-category, under the name
        /// "Enable debug panel".
        /// </summary>
        public static bool EnableRelationsDebugPanel
        {
            get { return enableRelationsDebugPanel.Value; }
            set { enableRelationsDebugPanel.Value = value; }
        }

        /// <summary>
        /// Its toggle sits next to the debug panel toggle in "Data relations overview" and starts
        /// false.
        /// </summary>
        public static bool EnableRelationsOverviewFilteringSchemes
        {
            get { return enableRelationsOverviewFilteringSchemes.Value; }
            set { enableRelationsOverviewFilteringSchemes.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper; its toggle is a direct child of the Data category.
        /// </summary>
        public static bool EnableDataDependencyGraphOverview
        {
            get { return enableDataDependencyGraphOverview.Value; }
            set { enableDataDependencyGraphOverview.Value = value; }
        }
        /// <summary>
        /// Read-only; its toggle is in the Data functions sub-category and starts false.
        /// </summary>
        public static bool TablePlotDataFunctionTool => tablePlotDataFunctionTool.Value;

        /// <summary>
        /// Whether the data tray of a visualization lists the data functions that can be tuned
        /// from it. Read-only from code; the value changes only through the menu node in the Data
        /// functions category.
        /// </summary>
        public static bool InteractiveDataFunctionTuning => interactiveDataFunctionTuning.Value;

        /// <summary>
        /// Whether the optional input parameters of a data function are grouped apart from the
        /// required ones. Read-only from code; the value changes only through the menu node in the
        /// Data functions category.
        /// </summary>
        public static bool GroupOptionalInputParameters => groupOptionalInputParameters.Value;

        /// <summary>
        /// A get/set wrapper over a Data toggle that starts false.
        /// </summary>
        public static bool EnableParallellReload
        {
            get { return enableParallellReload.Value; }
            set { enableParallellReload.Value = value; }
        }

        /// <summary>
        /// Whether the data tables of a document being opened are loaded in parallel; off, they
        /// load one after another.
        /// </summary>
        public static bool ParallelDataLoadingOnDocumentLoad
        {
            // Starts true, so ToggledTogglesAsString lists it only after it is switched off, as
            // "Parallel data loading on document load = False".
            get { return parallelDataLoadingOnDocumentLoad.Value; }
            set { parallelDataLoadingOnDocumentLoad.Value = value; }
        }

        /// <summary>
        /// Static field initializers like this one run once, in declaration order, during type
        /// initialization, before any property or menu builder can read them.
        /// </summary>
        private static readonly Toggle informationFlowDebugging = new Toggle("Information flow debugging", initialValue: false);

        private static readonly Toggle mockExternalLibraries = new Toggle("Show mock external libraries", initialValue: false);

        private static readonly Toggle dataCanvasDetailsGuidsAreClickableToSearchTheLibrary = new Toggle(
                "Clicking GUIDs in the Data Canvas searches the Library (TS-50033)", initialValue: false);

        private static readonly Toggle allowDragAndDropDfd = new Toggle(
                "Allow DFD drag-and-drop from f(x) panel (TS-64218) [requires browser refresh]", initialValue: false);

        private static readonly Toggle actionsWebUI = new Toggle(
                "Actions web UI", initialValue: false);

        private static readonly Toggle allowZeroDataTables = new Toggle(
                "Allow zero DataTables", initialValue: false);

        private static readonly Toggle asyncDataLoadDebugging = new Toggle(
                "Async data load debugging", initialValue: false);

        private static readonly Toggle debugDataSourcesMockInformationServices = new Toggle(
                "Use debug datasources as a mock information services", initialValue: false);

        private static readonly Toggle tablePlotDataFunctionTool = new Toggle(
                "f(x) data functions from table plot column headers", initialValue: false);

        private static readonly Toggle interactiveDataFunctionTuning = new Toggle(
                "Tune data functions from the data tray of a visualization", initialValue: false);

        private static readonly Toggle groupOptionalInputParameters = new Toggle(
                "Group optional data function input parameters", initialValue: false);

        private static readonly Toggle fasterSBDFImport = new Toggle(
                "Use WIP faster SBDF import", initialValue: false);

        private static readonly Toggle ignoreForceLocalEngineFlag = new Toggle(
                "Data Functions: Ignore Force Local flag", initialValue: false);

        private static readonly Toggle inDbDataFunctions = new Toggle(
                "In-DB inputs to data functions", initialValue: false);

        private static readonly Toggle allowEltenoNotificationsForPython = new Toggle(
                "Allow EltenoNotifications for Python", initialValue: false);

        private static readonly Toggle pythonHotSpares = new Toggle(
                "Data Functions: Keep started Python processes ready (hot spares)", initialValue: false);

        private static readonly Toggle replaceCorruptEmbeddedDataWithEmptyData = new Toggle(
                "Replace corrupt embedded data with empty data", initialValue: false);

        private static readonly Toggle inDbColumnHeuristics = new Toggle(
                "Column heuristics for in-db data", initialValue: false);

        private static readonly Toggle enableMostCommonCasingInsight = new Toggle(
                "Enable MostCommonCasing Insight (SPOT-883)", initialValue: false);

        private static readonly Toggle enablePrototypeInsights = new Toggle(
                "Enable Prototype Insights", initialValue: false);

        /// <summary>
        /// Starts true. Turning it off is therefore what ToggledTogglesAsString reports, as "Enable
        /// views in connection flyout forms = False".
        /// </summary>
        private static readonly Toggle enableViewsInConnectionFlyoutForms = new Toggle(
                "Enable views in connection flyout forms", initialValue: true);

        private static readonly Toggle enableViewsInConnectionFlyout = new Toggle(
                "Enable views in connection flyout", initialValue: false);

        /// <summary>
        /// Starts true, read through EnableDataTableOverview.
        /// </summary>
        private static readonly Toggle enableDataTableOverview = new Toggle(
                "Enable data table overview", initialValue: true);

        /// <summary>
        /// Starts true, read through EnableGeocodingInDataPanel.
        /// </summary>
        private static readonly Toggle enableGeocodingInDataPanel = new Toggle(
                "Enable geocoding in data panel", initialValue: true);

        private static readonly Toggle enableMouseDwellCalltips = new Toggle(
                "Enable mouse dwell calltips in the Forms custom expression dialog", initialValue: false);

        private static readonly Toggle enableRelationsDebugPanel = new Toggle(
                "Enable debug panel", initialValue: false);

        private static readonly Toggle enableRelationsOverviewFilteringSchemes = new Toggle(
                "Enable filtering schemes", initialValue: false);

        private static readonly Toggle enableDataDependencyGraphOverview = new Toggle(
                "Enable data dependency graph overview", initialValue: false);

        /// <summary>
        /// Starts false; its display name sorts under E among the Data children.
        /// </summary>
        private static readonly Toggle enableParallellReload = new Toggle(
                "Enable parallell reload", initialValue: false);

        /// <summary>
        /// Starts true, unlike most toggles in this area.
        /// </summary>
        private static readonly Toggle parallelDataLoadingOnDocumentLoad = new Toggle(
                "Parallel data loading on document load", initialValue: true);

        /// <summary>
        /// Nests three sub-categories inside Data. After sorting, sub-categories and toggles are
        /// mixed alphabetically by name, e.g. "Data functions" and "Data relations overview" sit
        /// among the plain toggles starting with D.
        /// </summary>
        private static MenuNode CreateDataMenu()
        {
            return new Category(
                "Data",
                enableViewsInConnectionFlyoutForms,
                new Category(
                    "Insights",
                    enableMostCommonCasingInsight,
                    enablePrototypeInsights
                ),
                inDbColumnHeuristics,
                fasterSBDFImport,
                replaceCorruptEmbeddedDataWithEmptyData,
                new Category(
                        "Data functions",
                        ignoreForceLocalEngineFlag,
                        inDbDataFunctions,
                        allowEltenoNotificationsForPython,
                        pythonHotSpares,
                        tablePlotDataFunctionTool,
                        interactiveDataFunctionTuning,
                        groupOptionalInputParameters,
                        allowDragAndDropDfd),
                asyncDataLoadDebugging,
                enableParallellReload,
                parallelDataLoadingOnDocumentLoad,
                debugDataSourcesMockInformationServices,
                dataCanvasDetailsGuidsAreClickableToSearchTheLibrary,
                mockExternalLibraries,
                informationFlowDebugging,
                allowZeroDataTables,
                new Category(
                        "Data relations overview",
                        enableRelationsOverviewFilteringSchemes,
                        enableRelationsDebugPanel),
                enableDataDependencyGraphOverview,
                enableMouseDwellCalltips);
        }

        #endregion Data


        #region Debug

        /// <summary>
        /// Declared ahead of the Debug properties and menu builder that use it. Both run only after
        /// type initialization, so its position does not matter.
        /// </summary>
        private static readonly Toggle renderModsStatic = new Toggle("Render mods static (mimic export)", initialValue: false);

        /// <summary>
        /// A get/set wrapper over "Allow mods from the future", which starts false.
        /// </summary>
        public static bool AllowFutureMods
        {
            get { return allowFutureMods.Value; }
            set { allowFutureMods.Value = value; }
        }
        public static bool RenderModsStatic
        {
            get { return renderModsStatic.Value; }
            set { renderModsStatic.Value = value; }
        }

        /// <summary>
        /// Read-only from code; its toggle starts false and is the first child given to the Debug
        /// category.
        /// </summary>
        public static bool CaptureInvocationAttemptCallstack => captureInvocationAttemptCallstack.Value;

        /// <summary>
        /// A get/set wrapper; the toggle starts false.
        /// </summary>
        public static bool CatchErrorsInPropertyChangedScripts
        {
            get { return catchErrorsInPropertyChangedScripts.Value; }
            set { catchErrorsInPropertyChangedScripts.Value = value; }
        }

        /// <summary>
        /// Read-only; its toggle starts true, so it is reported only after being turned off.
        /// </summary>
        public static bool CheckForIllegalCrossThreadCalls => checkForIllegalCrossThreadCalls.Value;

        public static bool DebugCustomHeader => debugCustomHeader.Value;

        public static bool DontHideCrashesInUiCode => dontHideCrashesInUiCode.Value;

        /// <summary>
        /// A plain auto-property with no Toggle behind it. It starts false, appears in no menu and
        /// is never listed by ToggledTogglesAsString.
        /// </summary>
        public static bool EnableDesktopClientTestMarkups { get; set; }

        public static bool EnableDragDropDebugging => enableDragDropDebugging.Value;

        public static bool EnableSlowDataMaterialization => enableSlowDataMaterialization.Value;
        /// <summary>
        /// Read-only; its toggle starts true.
        /// </summary>
        public static bool EnableWindowShuffle => enableWindowShuffle.Value;

        /// <summary>
        /// A get/set wrapper; the toggle starts false and lives in the Debug category.
        /// </summary>
        public static bool RenderRasterGrid
        {
            get { return renderRasterGrid.Value; }
            set { renderRasterGrid.Value = value; }
        }

        /// <summary>
        /// Paired with the UI thread variant below; each has its own toggle, so both can be on at
        /// once.
        /// </summary>
        public static bool ReportDataViewEvaluationOnAppThread
        {
            get { return reportDataViewEvaluationOnAppThread.Value; }
            set { reportDataViewEvaluationOnAppThread.Value = value; }
        }

        public static bool ReportDataViewEvaluationOnUiThread
        {
            get { return reportDataViewEvaluationOnUiThread.Value; }
            set { reportDataViewEvaluationOnUiThread.Value = value; }
        }

        /// <summary>
        /// Its toggle starts true, so code setting it false shows up as "Set sandbox attribute on
        /// mod iframes = False".
        /// </summary>
        public static bool SandboxMods
        {
            get { return sandboxMods.Value; }
            set { sandboxMods.Value = value; }
        }

        /// <summary>
        /// Read-only; its toggle starts false.
        /// </summary>
        public static bool ShowAllBookmarks => showAllBookmarks.Value;
        /// <summary>
        /// Read-only; its toggle starts true.
        /// </summary>
        public static bool ShowPrototypeTools => showPrototypeTools.Value;

        /// <summary>
        /// Both warning flags are read-only and start false.
        /// </summary>
        public static bool WarnIfChunkedMemoryStreamNotDisposedProperly => warnIfChunkedMemoryStreamNotDisposedProperly.Value;
        public static bool WarnIfAggregatedTransactionHandleIsNotDisposed => warnIfAggregatedTransactionHandleIsNotDisposed.Value;

        /// <summary>
        /// A get/set wrapper. Its starting value is computed once at type initialization, not on
        /// each read.
        /// </summary>
        public static bool ShowAllLibraryItemPropertiesInDetailsPane
        {
            get { return showAllLibraryItemPropertiesInDetailsPane.Value; }
            set { showAllLibraryItemPropertiesInDetailsPane.Value = value; }
        }

        private static readonly Toggle allowFutureMods = new Toggle(
                "Allow mods from the future", initialValue: false);

        private static readonly Toggle debugCustomHeader = new Toggle(
                "Debug custom header (see src/CustomHeaderDebugging)", initialValue: false);

        /// <summary>
        /// Starts true, one of the few Debug toggles that do.
        /// </summary>
        private static readonly Toggle sandboxMods = new Toggle(
                "Set sandbox attribute on mod iframes", initialValue: true);

        private static readonly Toggle captureInvocationAttemptCallstack = new Toggle(
                "Capture Callstack for Application Thread Invocations", initialValue: false);

        private static readonly Toggle catchErrorsInPropertyChangedScripts = new Toggle(
                "Catch Errors In Property Changed Scripts", initialValue: false);

        /// <summary>
        /// Starts true.
        /// </summary>
        private static readonly Toggle checkForIllegalCrossThreadCalls = new Toggle(
                "Check for illegal cross thread calls while prompting", initialValue: true);

        private static readonly Toggle enableDragDropDebugging = new Toggle(
                "Enable Drag Drop Debugging", initialValue: false);

        private static readonly Toggle enableSlowDataMaterialization = new Toggle(
                "Data Column Values: Materialize with delay", initialValue: false);

        /// <summary>
        /// Starts true.
        /// </summary>
        private static readonly Toggle enableWindowShuffle = new Toggle(
            "Enable Window Shuffle", initialValue: true);
        private static readonly Toggle renderRasterGrid = new Toggle(
                "Render raster grid", initialValue: false);

        private static readonly Toggle reportDataViewEvaluationOnAppThread = new Toggle(
                "Report data view evaluation on application thread", initialValue: false);

        private static readonly Toggle reportDataViewEvaluationOnUiThread = new Toggle(
                "Report data view evaluation on UI thread", initialValue: false);

        private static readonly Toggle dontHideCrashesInUiCode = new Toggle(
                "Don't Hide Crashes in UI Code", initialValue: false);

        private static readonly Toggle showAllBookmarks = new Toggle(
                "Show Bookmarks for all users", initialValue: false);

        /// <summary>
        /// Starts true.
        /// </summary>
        private static readonly Toggle showPrototypeTools = new Toggle(
                "Show prototype tools", initialValue: true);

        private static readonly Toggle warnIfChunkedMemoryStreamNotDisposedProperly = new Toggle(
                "Warn if ChunkedMemoryStream is not disposed properly", initialValue: false);
        private static readonly Toggle warnIfAggregatedTransactionHandleIsNotDisposed = new Toggle(
                "Warn if AggregatedTransactionHandle is not disposed properly", initialValue: false);

        /// <summary>
        /// Must stay declared above the toggle that uses it: static initializers run in textual
        /// order, so a list declared below would still be null when that initializer runs.
        /// </summary>
        private static readonly List<string> TheLibraryItemPropertiesClub
            = new List<string> { "AliceExample", "BobExample", "CarolExample" };
        /// <summary>
        /// The starting value is evaluated once. Because IsInternalBuild is false, the &amp;&amp;
        /// stops there, so the user name lookup is skipped and the toggle starts false.
        /// </summary>
        private static readonly Toggle showAllLibraryItemPropertiesInDetailsPane = new Toggle(
                "Show LibraryEntry properties in Details pane",
                initialValue: IsInternalBuild && TheLibraryItemPropertiesClub.Contains(Environment.UserName));

        /// <summary>
        /// Lists every Debug toggle as a flat category; the sorting in GetMenuNodes decides the
        /// order shown.
        /// </summary>
        private static MenuNode CreateDebugMenu()
        {
            return new Category(
                "Debug",
                captureInvocationAttemptCallstack,
                enableDragDropDebugging,
                enableSlowDataMaterialization,
                enableWindowShuffle,
                renderRasterGrid,
                reportDataViewEvaluationOnAppThread,
                reportDataViewEvaluationOnUiThread,
                checkForIllegalCrossThreadCalls,
                dontHideCrashesInUiCode,
                showPrototypeTools,
                sandboxMods,
                allowFutureMods,
                renderModsStatic,
                catchErrorsInPropertyChangedScripts,
                showAllBookmarks,
                warnIfChunkedMemoryStreamNotDisposedProperly,
                warnIfAggregatedTransactionHandleIsNotDisposed,
                debugCustomHeader,
                showAllLibraryItemPropertiesInDetailsPane);
        }

        #endregion Debug

        #region Drawing

        /// <summary>
        /// A get/set wrapper over a Drawing toggle that starts false.
        /// </summary>
        public static bool DrawDrawStringRectangles
        {
            get { return drawDrawStringRectangles.Value; }
            set { drawDrawStringRectangles.Value = value; }
        }

        public static bool DrawGraphicsBackendIndicator
        {
            get { return drawGraphicsBackendIndicator.Value; }
            set { drawGraphicsBackendIndicator.Value = value; }
        }

        /// <summary>
        /// A constant false that does not read the gammaCorrectColorInterpolation toggle.
        /// </summary>
        public static bool GammaCorrectColorInterpolation => false;

        /// <summary>
        /// Whether Windows metafile images (EMF, WMF) are accepted; when off they count as unsupported.
        /// </summary>
        public static bool SupportWindowsMetaFiles => supportWindowsMetaFiles.Value;

        /// <summary>
        /// Its toggle starts true; the GDI+ fallback below starts false.
        /// </summary>
        public static bool SkiaFallbackImageMagick
        {
            get { return skiaFallbackImageMagick.Value; }
            set { skiaFallbackImageMagick.Value = value; }
        }

        public static bool SkiaFallbackSystemDrawing
        {
            get { return skiaFallbackSystemDrawing.Value; }
            set { skiaFallbackSystemDrawing.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper over a toggle that starts true.
        /// </summary>
        public static bool UseDirectXWithSkia
        {
            get { return useDirectXWithSkia.Value; }
            set { useDirectXWithSkia.Value = value; }
        }

        private static readonly Toggle drawDrawStringRectangles = new Toggle(
                "Draw DrawString rectangles", initialValue: false);

        private static readonly Toggle drawGraphicsBackendIndicator = new Toggle(
            "Draw graphics backend indicator", initialValue: false);

        private static readonly Toggle gammaCorrectColorInterpolation = new Toggle(
                "Gamma correct color interpolation", initialValue: false);

        private static readonly Toggle skiaFallbackImageMagick = new Toggle(
                "Skia fallback: ImageMagick", initialValue: true);

        private static readonly Toggle skiaFallbackSystemDrawing = new Toggle(
                "Skia fallback: GDI+", initialValue: false);

        private static readonly Toggle useDirectXWithSkia = new Toggle(
            "Use DirectX with Skia (Windows .Net Framework only)", initialValue: true);

        /// <summary>
        /// References supportWindowsMetaFiles, which is declared below. That is fine because this
        /// method only runs after every static field has been initialized.
        /// </summary>
        private static MenuNode CreateDrawingMenu()
        {
            return new Category(
                "Drawing",
                gammaCorrectColorInterpolation,
                useDirectXWithSkia,
                drawDrawStringRectangles,
                drawGraphicsBackendIndicator,
                skiaFallbackSystemDrawing,
                skiaFallbackImageMagick,
                supportWindowsMetaFiles);
        }

        /// <summary>
        /// Starts false, so metafile support is off until switched on in the Drawing menu.
        /// </summary>
        private static readonly Toggle supportWindowsMetaFiles = new Toggle("Support Windows metafiles", initialValue: false);

        #endregion Drawing


        #region Export

        /// <summary>
        /// Read-only; its toggle starts false and is in the Export category.
        /// </summary>
        public static bool DebugExportRenderer => debugExportRenderer.Value;

        /// <summary>
        /// A get/set wrapper; the toggle starts true.
        /// </summary>
        public static bool EnableMapChartSvgExport
        {
            get { return enableMapChartSvgExport.Value; }
            set { enableMapChartSvgExport.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper; the toggle starts false.
        /// </summary>
        public static bool ExcelExportAskForUnzip
        {
            get { return excelExportAskForUnzip.Value; }
            set { excelExportAskForUnzip.Value = value; }
        }

        public static bool ExcelExportTabularDataAsText
        {
            get { return excelExportTabularDataAsText.Value; }
            set { excelExportTabularDataAsText.Value = value; }
        }

        /// <summary>
        /// Its toggle starts true.
        /// </summary>
        public static bool UseDeprecatedExportForApps
        {
            get { return useDeprecatedExportForApps.Value; }
            set { useDeprecatedExportForApps.Value = value; }
        }

        private static readonly Toggle debugExportRenderer = new Toggle(
                "Export Renderer debug output", initialValue: false);

        private static readonly Toggle enableMapChartSvgExport = new Toggle(
                "Enable Map Chart SVG export", initialValue: true);

        private static readonly Toggle excelExportAskForUnzip = new Toggle(
                "Excel: Ask for unzip", initialValue: false);

        private static readonly Toggle excelExportTabularDataAsText = new Toggle(
                "Excel: Export data as formatted text", initialValue: false);

        private static readonly Toggle useDeprecatedExportForApps = new Toggle(
                "Use the deprecated PDF export for apps", initialValue: true);


        /// <summary>
        /// The given order differs from the displayed one; see SortMenuNodes for how these five
        /// names end up sorted.
        /// </summary>
        private static MenuNode CreateExportMenu()
        {
            return new Category(
                "Export",
                debugExportRenderer,
                enableMapChartSvgExport,
                useDeprecatedExportForApps,
                excelExportTabularDataAsText,
                excelExportAskForUnzip);
        }

        #endregion Export


        #region Filters

        /// <summary>
        /// A get/set wrapper; the toggle starts true.
        /// </summary>
        public static bool EnableFilteredByOthersExternal
        {
            get { return enableFilteredByOthersExternal.Value; }
            set { enableFilteredByOthersExternal.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper; the toggle starts true.
        /// </summary>
        public static bool ShowDiscreetFilterProgress
        {
            get { return showDiscreetFilterProgress.Value; }
            set { showDiscreetFilterProgress.Value = value; }
        }


        private static readonly Toggle enableFilteredByOthersExternal = new Toggle(
                "Enable Filtererd By Others for external tables", initialValue: true);

        private static readonly Toggle showDiscreetFilterProgress = new Toggle(
                "Show discreet filter progress", initialValue: true);


        /// <summary>
        /// Both Filters toggles start true, so this category contributes to ToggledTogglesAsString
        /// only when one is turned off.
        /// </summary>
        private static MenuNode CreateFiltersMenu()
        {
            return new Category(
                "Filters",
                enableFilteredByOthersExternal,
                showDiscreetFilterProgress);
        }

        #endregion Filters


        #region Plot Canvas

        /// <summary>
        /// Read-only; its toggle starts false.
        /// </summary>
        public static bool ShowRenderingStatistics => showRenderingStatistics.Value;

        public static bool ShowScriptErrors => showScriptErrors.Value;

        /// <summary>
        /// Read-only; its toggle starts true.
        /// </summary>
        public static bool UsePlotCanvasWebSockets => usePlotCanvasWebSockets.Value;

        private static readonly Toggle showRenderingStatistics = new Toggle(
                "PlotCanvas: Show rendering statistics", initialValue: false);

        private static readonly Toggle usePlotCanvasWebSockets = new Toggle(
                "PlotCanvas: Use WebSockets", initialValue: true);

        private static readonly Toggle showScriptErrors = new Toggle(
                "Show Script Errors", initialValue: false);

        /// <summary>
        /// After sorting, "PlotCanvas: Show rendering statistics" comes before "PlotCanvas: Use
        /// WebSockets", which comes before "Show Script Errors".
        /// </summary>
        private static MenuNode CreatePlotCanvasMenu()
        {
            return new Category(
                "Plot Canvas",
                usePlotCanvasWebSockets,
                showRenderingStatistics,
                showScriptErrors);
        }

        #endregion Plot Canvas

        #region ReferenceElement

        /// <summary>
        /// Read-only; its toggle starts false.
        /// </summary>
        public static bool EnableCalculateOnPlotView => enableCalculateOnPlotView.Value;

        private static readonly Toggle enableCalculateOnPlotView = new Toggle(
                "Enable calculate on plot view", initialValue: false);

        /// <summary>
        /// Returns a Category rather than MenuNode because it is nested inside the Visuals category
        /// instead of being a top-level area.
        /// </summary>
        private static Category CreateReferenceElementsCategory()
        {
            return new Category(
                "Reference elements",
                enableCalculateOnPlotView);
        }

        #endregion ReferenceElement


        #region Script Trust

        /// <summary>
        /// Read-only; its toggle is shown in Script Trust under "Data Functions: Force T-REX
        /// execution".
        /// </summary>
        public static bool ForceDaldatroRestrictedExecution => forceDaldatroRestrictedExecution.Value;

        /// <summary>
        /// A get/set wrapper; the toggle starts false.
        /// </summary>
        public static bool MockTrustService
        {
            get { return mockTrustService.Value; }
            set { mockTrustService.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper over a Script Trust toggle that starts false.
        /// </summary>
        public static bool ShowUntrustScripts
        {
            get { return showUntrustScripts.Value; }
            set { showUntrustScripts.Value = value; }
        }

        /// <summary>
        /// Read-only; its toggle starts false.
        /// </summary>
        public static bool SimulateSlowDataProtectionApi => simulateSlowDataProtectionApi.Value;

        private static readonly Toggle forceDaldatroRestrictedExecution = new Toggle(
                "Data Functions: Force T-REX execution", initialValue: false);

        private static readonly Toggle mockTrustService = new Toggle(
                "MockTrustService", initialValue: false);

        private static readonly Toggle showUntrustScripts = new Toggle(
                "Show untrust script button", initialValue: false);

        private static readonly Toggle simulateSlowDataProtectionApi = new Toggle(
                "Simulate slow data protection API", initialValue: false);


        /// <summary>
        /// A flat category of three toggles, all starting false.
        /// </summary>
        private static MenuNode CreateScriptTrustMenu()
        {
            return new Category(
                "Script Trust",
                forceDaldatroRestrictedExecution,
                showUntrustScripts,
                simulateSlowDataProtectionApi);
        }

        #endregion Script Trust


        #region Streaming

        /// <summary>
        /// Read-only; its toggle starts false.
        /// </summary>
        public static bool AllowStreamingEverywhere => allowStreamingEverywhere.Value;

        /// <summary>
        /// A get/set wrapper; the toggle starts true.
        /// </summary>
        public static bool StopStreamingWhenNotVisible
        {
            get { return stopStreamingWhenNotVisible.Value; }
            set { stopStreamingWhenNotVisible.Value = value; }
        }

        private static readonly Toggle allowStreamingEverywhere = new Toggle(
                "Allow streamning everywhere", initialValue: false);

        private static readonly Toggle stopStreamingWhenNotVisible = new Toggle(
                "Stop streaming when not visible", initialValue: true);

        /// <summary>
        /// Sorted, "Allow streamning everywhere" comes before "Stop streaming when not visible".
        /// </summary>
        private static MenuNode CreateStreamingMenu()
        {
            return new Category(
                "Streaming",
                allowStreamingEverywhere,
                stopStreamingWhenNotVisible);
        }

        #endregion Streaming


        #region Visuals

        /// <summary>
        /// Read-only; both bar chart border flags start false and sit in the "Bar Chart"
        /// sub-category.
        /// </summary>
        public static bool BarChartsCollapseSegmentBorders => barChartsCollapseSegmentBorders.Value;

        public static bool BarChartsTransparentSegmentBorders => barChartsTransparentSegmentBorders.Value;

        /// <summary>
        /// A get/set wrapper over the "Color by card" toggle, which starts true and sits in the
        /// "Cards" sub-category.
        /// </summary>
        public static bool ColorByConfigurationCard
        {
            get { return colorByConfigurationCard.Value; }
            set { colorByConfigurationCard.Value = value; }
        }

        public static bool HighlightRulesCard
        {
            get { return highlightRulesCard.Value; }
            set { highlightRulesCard.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper; the toggle starts false.
        /// </summary>
        public static bool FlushTimer10S
        {
            get { return flushTimer10S.Value; }
            set { flushTimer10S.Value = value; }
        }

        /// <summary>
        /// Its toggle starts true.
        /// </summary>
        public static bool Direct2dEnabled
        {
            get { return direct2dEnabled.Value; }
            set { direct2dEnabled.Value = value; }
        }

        public static bool DrawBorderForImageShapes
        {
            get { return drawBorderForImageShapes.Value; }
            set { drawBorderForImageShapes.Value = value; }
        }

        public static bool DoItVisualizationAreaLayout
        {
            get { return doItVisualizationAreaLayout.Value; }
            set { doItVisualizationAreaLayout.Value = value; }
        }

        /// <summary>
        /// Its toggle starts true and sits in the "Map Chart" sub-category.
        /// </summary>
        public static bool DontReprojectImageLayersWhenProjectionsAreSame
        {
            get { return dontReprojectImageLayersWhenProjectionsAreSame.Value; }
            set { dontReprojectImageLayersWhenProjectionsAreSame.Value = value; }
        }

        /// <summary>
        /// Read-only; its toggle starts true.
        /// </summary>
        public static bool DynamicPageLayout => dynamicPageLayout.Value;

        public static bool EnableGeoTiffGeneratedProjections
        {
            get { return enableGeoTiffGeneratedProjections.Value; }
            set { enableGeoTiffGeneratedProjections.Value = value; }
        }

        public static bool EnableShapefileProjectionDetectionService
        {
            get { return enableShapefileProjectionDetectionService.Value; }
            set { enableShapefileProjectionDetectionService.Value = value; }
        }

        /// <summary>
        /// Unlike the bool properties, this reads and writes the Enumeration node's EnumValue.
        /// Setting it changes which value item reads true.
        /// </summary>
        public static ImageShapeRendering ShapeRendering
        {
            get { return imageShapeRendering.EnumValue; }
            set { imageShapeRendering.EnumValue = value; }
        }

        public static bool IgnoreAxisTrayCollapseLimit => ignoreAxisTrayCollapseLimit.Value;

        /// <summary>
        /// Its toggle starts true.
        /// </summary>
        public static bool ImprovedEvenlySpacedLabelAlgorithm
        {
            get { return improvedEvenlySpacedLabelAlgorithm.Value; }
            set { improvedEvenlySpacedLabelAlgorithm.Value = value; }
        }

        public static bool KpiChartShowActiveKpi => kpiChartShowActiveKpi.Value;

        /// <summary>
        /// Its toggle starts true.
        /// </summary>
        public static bool LockEmbeddedResourceTempFiles
        {
            get { return lockEmbeddedResourceTempFiles.Value; }
            set { lockEmbeddedResourceTempFiles.Value = value; }
        }

        /// <summary>
        /// Read-only; its toggle starts true.
        /// </summary>
        public static bool ScatterLayerNoLimitOnNumberOfLabels => scatterLayerNoLimitOnNumberOfLabels.Value;

        public static bool ShowDownloadButton => showDownloadButton.Value;

        public static bool ShowScreenColorPicker => showScreenColorPicker.Value;

        public static bool ShowStylingPropertyPages => showStylingPropertyPages.Value;

        public static bool ShowTableNextMarkedRowMenu => showTableNextMarkedRowMenu.Value;

        /// <summary>
        /// Its toggle starts true and sits under "Map Chart".
        /// </summary>
        public static bool WmsOauth
        {
            get { return wmsOauth.Value; }
            set { wmsOauth.Value = value; }
        }

        public static bool SupportHighDpiWhenRenderingImages
        {
            get { return supportHighDpiWhenRenderingImages.Value; }
            set { supportHighDpiWhenRenderingImages.Value = value; }
        }

        public static bool UseNewContextMenu
        {
            get { return useNewContextMenu.Value; }
            set { useNewContextMenu.Value = value; }
        }

        /// <summary>
        /// Both data science mod flags are get/set and start false.
        /// </summary>
        public static bool AllModsAreDataScience
        {
            get { return allModsAreDataScience.Value; }
            set { allModsAreDataScience.Value = value; }
        }

        public static bool DisableDataScienceMods
        {
            get { return disableDataScienceMods.Value; }
            set { disableDataScienceMods.Value = value; }
        }

        /// <summary>
        /// Its toggle starts true.
        /// </summary>
        public static bool UseNaturalColoringInBoxPlot
        {
            get { return useNaturalColoringInBoxPlot.Value; }
            set { useNaturalColoringInBoxPlot.Value = value; }
        }


        /// <summary>
        /// Its members become child items of imageShapeRendering, named through CreateName:
        /// "Default", "No Caching", "Cache One" and "Mip Map".
        /// </summary>
        public enum ImageShapeRendering
        {
            Default,
            NoCaching,
            CacheOne,
            MipMap
        }

        private static readonly Toggle barChartsCollapseSegmentBorders = new Toggle(
                "BarCharts : Collapse segment borders", initialValue: false);

        private static readonly Toggle barChartsTransparentSegmentBorders = new Toggle(
                "BarCharts : Transparent segment borders", initialValue: false);

        private static readonly Toggle colorByConfigurationCard = new Toggle(
            "Color by card", initialValue: true);

        private static readonly Toggle highlightRulesCard = new Toggle(
            "Highlight rules card", initialValue: false);

        private static readonly Toggle flushTimer10S = new Toggle(
                "Sets flush timer to 10s", initialValue: false);

        private static readonly Toggle direct2dEnabled = new Toggle(
                "Enable Direct2d", initialValue: true);

        private static readonly Toggle drawBorderForImageShapes = new Toggle(
                "Draw borders for image shapes", initialValue: false);

        private static readonly Toggle doItVisualizationAreaLayout = new Toggle(
                "DoIt VisualizationAreaLayout ", initialValue: false);

        private static readonly Toggle dontReprojectImageLayersWhenProjectionsAreSame = new Toggle(
                "Don't reproject image layers when projection is same as map", initialValue: true);

        private static readonly Toggle dynamicPageLayout = new Toggle(
                "Dynamic Page Layout ", initialValue: true);

        private static readonly Toggle enableGeoTiffGeneratedProjections = new Toggle(
                "Enable GeoTIFF images generated projections", initialValue: false);

        private static readonly Toggle enableShapefileProjectionDetectionService = new Toggle(
                "Enable Shapefile projection detection service", initialValue: true);

        private static readonly Toggle ignoreAxisTrayCollapseLimit = new Toggle(
                "Disable hard coded axis tray collapse limit.", initialValue: false);

        /// <summary>
        /// Builds four value items, one per member. The "Default" item reads true at first because
        /// EnumValue starts at ImageShapeRendering.Default.
        /// </summary>
        private static readonly Enumeration<ImageShapeRendering> imageShapeRendering = new Enumeration<ImageShapeRendering>(
                "Image shape rendering", ImageShapeRendering.Default);

        private static readonly Toggle improvedEvenlySpacedLabelAlgorithm = new Toggle(
                "Use improved evenly spaced label algorithm in barcharts", initialValue: true);

        private static readonly Toggle kpiChartShowActiveKpi = new Toggle(
                $"KpiChart: Show active kpi", initialValue: false);

        private static readonly Toggle lockEmbeddedResourceTempFiles = new Toggle(
                "Lock embedded resource temp files", initialValue: true);

        private static readonly Toggle scatterLayerNoLimitOnNumberOfLabels = new Toggle(
                "ScatterLayer : No Label Count Limits", initialValue: true);

        private static readonly Toggle showDownloadButton = new Toggle(
                "Show download button ", initialValue: false);

        private static readonly Toggle showScreenColorPicker = new Toggle(
                "Show screen color picker", initialValue: true);

        private static readonly Toggle showStylingPropertyPages = new Toggle(
                "Show Styling Property Pages", initialValue: false);

        private static readonly Toggle supportHighDpiWhenRenderingImages = new Toggle(
                "Support High Dpi Image Rendering", initialValue: false);

        private static readonly Toggle useNewContextMenu = new Toggle(
                "New context menu", initialValue: false);

        private static readonly Toggle showTableNextMarkedRowMenu = new Toggle(
                "Show menu items to go to next marked row in table", initialValue: false);

        private static readonly Toggle wmsOauth = new Toggle(
                "WMS OAuth", initialValue: true);

        private static readonly Toggle allModsAreDataScience = new Toggle(
                "Treat all mods as data science", initialValue: false);

        private static readonly Toggle disableDataScienceMods = new Toggle(
                "Disable data science mods", initialValue: false);

        /// <summary>
        /// Starts true.
        /// </summary>
        private static readonly Toggle useNaturalColoringInBoxPlot = new Toggle(
                "Use natural coloring in box plot", initialValue: true);

        /// <summary>
        /// The largest area. Sub-categories and toggles are sorted together, so "Bar Chart" and
        /// "Cards" come before "Disable hard coded axis tray collapse limit.", and the reference
        /// elements sub-category built by CreateReferenceElementsCategory lands under R.
        /// </summary>
        private static MenuNode CreateVisualsMenu()
        {
            return new Category(
                "Visuals",
                new Category(
                        "Data Science Mods",
                        allModsAreDataScience,
                        disableDataScienceMods),
                dynamicPageLayout,
                showDownloadButton,
                doItVisualizationAreaLayout,
                supportHighDpiWhenRenderingImages,
                direct2dEnabled,
                new Category(
                        "Scatter Layer",
                        scatterLayerNoLimitOnNumberOfLabels),
                new Category(
                        "Bar Chart",
                        barChartsCollapseSegmentBorders,
                        barChartsTransparentSegmentBorders,
                        improvedEvenlySpacedLabelAlgorithm),
                new Category(
                        "Map Chart",
                        enableShapefileProjectionDetectionService,
                        enableGeoTiffGeneratedProjections,
                        dontReprojectImageLayersWhenProjectionsAreSame,
                        wmsOauth),
                ignoreAxisTrayCollapseLimit,
                kpiChartShowActiveKpi,
                showScreenColorPicker,
                lockEmbeddedResourceTempFiles,
                useNewContextMenu,
                new Category("Cards",
                        colorByConfigurationCard,
                        highlightRulesCard),
                new Category(
                        "Table",
                        showTableNextMarkedRowMenu),
                CreateReferenceElementsCategory(),
                showStylingPropertyPages,
                flushTimer10S,
                useNaturalColoringInBoxPlot);
        }

        #endregion Visuals


        #region Web Server

        /// <summary>
        /// A get/set wrapper; the toggle starts false.
        /// </summary>
        public static bool EnableWebServerDebug
        {
            get { return enableWebServerDebug.Value; }
            set { enableWebServerDebug.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper; the toggle starts false.
        /// </summary>
        public static bool EnableWebServerRandomFailures
        {
            get { return enableWebServerRandomFailures.Value; }
            set { enableWebServerRandomFailures.Value = value; }
        }

        /// <summary>
        /// Read-only; its toggle starts true.
        /// </summary>
        public static bool EnableWebServerZipCompression => enableWebServerZipCompression.Value;

        private static readonly Toggle enableWebServerDebug = new Toggle(
                "Enable Web Server Debug Mode", initialValue: false);

        private static readonly Toggle enableWebServerRandomFailures = new Toggle(
                "Enable Web Server random failures", initialValue: false);

        private static readonly Toggle enableWebServerZipCompression = new Toggle(
                "Enable Web Server GZip Compression", initialValue: true);

        /// <summary>
        /// After sorting: "Enable Web Server Debug Mode", then "Enable Web Server GZip
        /// Compression", then "Enable Web Server random failures".
        /// </summary>
        private static MenuNode CreateWebServerMenu()
        {
            return new Category(
                "Web Server",
                enableWebServerDebug,
                enableWebServerZipCompression,
                enableWebServerRandomFailures);
        }

        #endregion Web Server

        #region Web View
        /// <summary>
        /// A get/set wrapper; the toggle starts true.
        /// </summary>
        public static bool EnableWebViewDecoupling
        {
            get { return enableWebViewDecoupling.Value; }
            set { enableWebViewDecoupling.Value = value; }
        }

        /// <summary>
        /// A get/set wrapper; the toggle starts true.
        /// </summary>
        public static bool ExchangeWebViewSnapshotsOnTransactionCompleted
        {
            get { return exchangeWebViewSnapshotsOnTransactionCompleted.Value; }
            set { exchangeWebViewSnapshotsOnTransactionCompleted.Value = value; }
        }

        private static readonly Toggle enableWebViewDecoupling = new Toggle(
                "Enable Web View Read Decoupling", initialValue: true);
        private static readonly Toggle exchangeWebViewSnapshotsOnTransactionCompleted = new Toggle(
                "Exchange Web View snapshots on transaction completed", initialValue: true);

        /// <summary>
        /// The "Panels" sub-category references three fields declared further down. This works
        /// because the method runs only after type initialization has assigned them.
        /// </summary>
        private static MenuNode CreateWebViewMenu()
        {
            return new Category(
                "Web View",
                enableWebViewDecoupling,
                exchangeWebViewSnapshotsOnTransactionCompleted,
                new Category(
                        "Panels",
                        visualizationPropertiesPanel,
                        markingsPanel,
                        filteringSchemesPanel));
        }

        /// <summary>
        /// Whether the visualization properties panel is offered; the menu item is hidden while off.
        /// </summary>
        public static bool VisualizationPropertiesPanel => visualizationPropertiesPanel.Value;

        /// <summary>
        /// Whether the markings panel is offered; the menu item is hidden while off.
        /// </summary>
        public static bool MarkingsPanel => markingsPanel.Value;

        /// <summary>
        /// Whether the filtering schemes panel is offered; the menu item is hidden while off.
        /// </summary>
        public static bool FilteringSchemesPanel => filteringSchemesPanel.Value;

        /// <summary>
        /// Starts false; the three panel toggles are grouped under "Panels" in the Web View area.
        /// </summary>
        private static readonly Toggle visualizationPropertiesPanel = new Toggle("Visualization properties panel", initialValue: false);

        private static readonly Toggle markingsPanel = new Toggle("Markings panel", initialValue: false);

        private static readonly Toggle filteringSchemesPanel = new Toggle("Filtering schemes panel", initialValue: false);

        #endregion Web View
    }
}
