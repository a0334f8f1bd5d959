/*
 * Holds one immutable set of visibility flags for parts of an analysis user interface and converts
 * it to and from several encodings: an option string of code-dash-value entries, an integer-keyed
 * map, a name-keyed map and a mashup dictionary keyed by field name. AllFieldNames is the table
 * that links each field name to its numeric code. Parsing and mapping both go through that table,
 * and the outgoing mappings read the public fields by reflection. And combines two instances, and
 * UpdateDocument pushes the two nullable panel flags into a document's filter and
 * details-on-demand panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Customization
{
    /// <summary>
    /// Customization of an analysis containing properties for
    /// - customizable header
    /// - status bar
    /// - toolbar
    /// - page navigation
    /// - filter/DoD panel
    /// - undo/redo
    /// - export 
    /// - analysis information tool
    /// - exportfile
    /// - help menu item
    /// - about menu item
    /// - close button
    /// - logout
    /// - collaboration
    /// - open/save/save as
    /// </summary>
    [EltenoInternal]
    public sealed class Customization
    {
        #region Public Members 
        /// <summary>
        /// Every plain flag defaults to visible, so a freshly constructed instance hides nothing.
        /// </summary>
        public readonly bool showAnalysisInformationTool = true;
        public readonly bool showClose = true;
        public readonly bool showCustomizableHeader = true;
        public readonly bool showExportFile = true;
        public readonly bool showExportVisualization = true;
        public readonly bool showPageNavigation = true;
        public readonly bool showStatusBar = true;
        public readonly bool showToolBar = true;
        public readonly bool showUndoRedo = true;
        /// <summary>
        /// The two panel flags are nullable, and null means no choice. UpdateDocument then leaves
        /// those panels as the document has them, and the option mappings omit them.
        /// </summary>
        public readonly bool? showDodPanel;
        public readonly bool? showFilterPanel;
        public readonly bool showHelp = true;
        public readonly bool showAbout = true;
        public readonly bool showLogout = true;
        public readonly bool showAuthor = true;
        public readonly bool showCollaboration = true;
        public readonly bool showMenu = true;
        public readonly bool showLogin = true;

        public Customization()
        {
            // Default: show everything!
        }

        /// <summary>
        /// The parameters are not in field declaration order. FromDictionary and
        /// FromMashupDictionaryImpl pass arguments positionally, so they must follow this sequence:
        /// header, close, analysis information tool, toolbar, and so on.
        /// </summary>
        public Customization(
            bool showCustomizableHeader,
            bool showClose,
            bool showAnalysisInformationTool,
            bool showToolBar,
            bool showExportFile,
            bool showExportVisualization,
            bool showUndoRedo,
            bool? showDodPanel,
            bool? showFilterPanel,
            bool showPageNavigation,
            bool showStatusBar,
            bool showHelp,
            bool showAbout,
            bool showLogout,
            bool showAuthor,
            bool showCollaboration,
            bool showMenu,
            bool showLogin)
        {
            this.showCustomizableHeader = showCustomizableHeader;
            this.showClose = showClose;
            this.showAnalysisInformationTool = showAnalysisInformationTool;
            this.showToolBar = showToolBar;
            this.showExportFile = showExportFile;
            this.showExportVisualization = showExportVisualization;
            this.showUndoRedo = showUndoRedo;
            this.showDodPanel = showDodPanel;
            this.showFilterPanel = showFilterPanel;
            this.showPageNavigation = showPageNavigation;
            this.showStatusBar = showStatusBar;
            this.showHelp = showHelp;
            this.showAbout = showAbout;
            this.showLogout = showLogout;
            this.showAuthor = showAuthor;
            this.showCollaboration = showCollaboration;
            this.showMenu = showMenu;
            this.showLogin = showLogin;
        }

        /// <summary>
        /// Utility method that joins the settings from two Customization objects.
        /// </summary>
        public static Customization And(Customization settings, Customization customization)
        {
            // Plain flags use a non-short-circuit AND, so a flag stays visible only if both inputs
            // show it. The panel flags follow a three-state rule: settings false always wins,
            // settings true defers to customization, and settings null adopts customization false
            // or null but not true. For example, settings null with customization true gives null,
            // and settings true with customization false gives false.
            return new Customization(
                showCustomizableHeader: settings.showCustomizableHeader & customization.showCustomizableHeader,
                showClose: settings.showClose & customization.showClose,
                showAnalysisInformationTool: settings.showAnalysisInformationTool &
                                            customization.showAnalysisInformationTool,
                showToolBar: settings.showToolBar & customization.showToolBar,
                showExportFile: settings.showExportFile & customization.showExportFile,
                showExportVisualization: settings.showExportVisualization & customization.showExportVisualization,
                showUndoRedo: settings.showUndoRedo & customization.showUndoRedo,
                showDodPanel: settings.showDodPanel == true || (customization.showDodPanel != true && settings.showDodPanel == null)
                    ? customization.showDodPanel
                    : settings.showDodPanel,
                showFilterPanel: settings.showFilterPanel == true || (customization.showFilterPanel != true && settings.showFilterPanel == null)
                    ? customization.showFilterPanel
                    : settings.showFilterPanel,
                showPageNavigation: settings.showPageNavigation & customization.showPageNavigation,
                showStatusBar: settings.showStatusBar & customization.showStatusBar,
                showHelp: settings.showHelp & customization.showHelp,
                showAbout: settings.showAbout & customization.showAbout,
                showLogout: settings.showLogout & customization.showLogout,
                showAuthor: settings.showAuthor & customization.showAuthor,
                showCollaboration: settings.showCollaboration & customization.showCollaboration,
                showMenu: settings.showMenu & customization.showMenu,
                showLogin: settings.showLogin & customization.showLogin);
        }

        /// <summary>
        /// Static equals method. Returns false if any argument is null,
        /// otherwise compares all settings.
        /// </summary>
        public static bool Equals(Customization left, Customization right)
        {
            // Null is checked first, so two null arguments also compare unequal. The nullable
            // panel flags treat null as equal only to null.
            return left != null && right != null &&
                left.showCustomizableHeader == right.showCustomizableHeader &&
                left.showClose == right.showClose &&
                left.showAnalysisInformationTool == right.showAnalysisInformationTool &&
                left.showToolBar == right.showToolBar &&
                left.showExportFile == right.showExportFile &&
                left.showExportVisualization == right.showExportVisualization &&
                left.showUndoRedo == right.showUndoRedo &&
                left.showDodPanel == right.showDodPanel &&
                left.showFilterPanel == right.showFilterPanel &&
                left.showPageNavigation == right.showPageNavigation &&
                left.showStatusBar == right.showStatusBar &&
                left.showHelp == right.showHelp &&
                left.showAbout == right.showAbout &&
                left.showLogout == right.showLogout &&
                left.showAuthor == right.showAuthor &&
                left.showCollaboration == right.showCollaboration &&
                left.showMenu == right.showMenu &&
                left.showLogin == right.showLogin;
        }

        /// <summary>
        /// Creates a customization from an option string that is typically provided as query args to the analyses web service.
        /// Example input would be (in encoded form): "3-0,4-1...". The first integer is the bitmask position and -0 or -1 indicating if the
        /// mask is turned off or on respectively. A customization can only override the settings server-side.
        /// If the customization is null it will show everything.
        /// </summary>
        public static Customization Create(string optionParameterFromPath)
        {
            // Null or empty input yields the default instance, which shows everything and leaves
            // the panel flags unset.
            if (string.IsNullOrEmpty(optionParameterFromPath))
            {
                return new Customization();
            }

            var values = new Dictionary<int, bool>();

            // Each comma-separated entry is expected as a code, a dash and a value, for example
            // "3-0,5-1".
            foreach (var parameter in optionParameterFromPath.Split(OptionSeparator))
            {
                var parts = parameter.Split(ValueSeparator);

                // Malformed entries are skipped without error, whether they have a missing or
                // extra dash ("3--1" splits into three parts) or a non-numeric part.
                if (parts.Length == 2 && int.TryParse(parts[0], out var key) && int.TryParse(parts[1], out var value))
                {
                    // Any non-zero value means show. A repeated code keeps its last occurrence, so
                    // "3-0,3-1" ends with code 3 set to true.
                    values[key] = value != 0;
                }
            }

            // Codes absent from AllFieldNames, such as 16, are never looked up and so have no
            // effect. Example: "5-0,15-1" gives showFilterPanel false, showAuthor true,
            // showDodPanel null and every other flag true.
            return FromDictionary(values);
        }

        /// <summary>
        /// The mapping has the form of (1, true), (2, false) etc.
        /// </summary>
        public Dictionary<int, bool> ToIntegerMapping()
        {
            var dictionary = new Dictionary<int, bool>();
            foreach (string key in AllFieldNames.Keys)
            {
                // Reads the public field named by each table key through reflection. If a key does
                // not name a field of this class, GetField returns null and the GetValue call
                // throws.
                var value = GetType().GetField(key).GetValue(this);
                // An unset nullable flag boxes to null and a set one boxes to a plain bool. Unset
                // panel flags are therefore left out of the mapping, and set ones are included.
                if (value is bool boolValue)
                {
                    dictionary[AllFieldNames[key]] = boolValue;
                }
            }

            return dictionary;
        }

        public string ToOptionsParameter()
        {
            // Produces the format that Create parses, for example "1-1,2-0,...". Passing the
            // result back to Create yields an equal instance, because omitted panel flags come
            // back as null.
            return string.Join(",", ToIntegerMapping().Select(pair => pair.Key.ToString() + ValueSeparator + (pair.Value ? "1" : "0")));
        }

        public override string ToString()
        {
            // Uses the invariant culture so the text does not depend on the current culture; unset
            // panel flags format as empty text.
            return string.Format(
                Localization.InvariantCulture,
                "showCustomizableHeader={0}, showClose={1}, showAnalysisInformationTool={2}, showToolBar={3}, showExportFile={4}, showExportVisualization={5}, showUndoRedo={6}, showDodPanel={7}, showFilterPanel={8}, showPageNavigation={9}, showStatusBar={10}, showHelp={11}, showAbout={12}, showLogout={13}, showAuthor={14}, showCollaboration={15}, showMenu={16}, showLogin={17}",
                showCustomizableHeader, showClose, showAnalysisInformationTool, showToolBar, showExportFile,
                showExportVisualization, showUndoRedo, showDodPanel, showFilterPanel, showPageNavigation, showStatusBar, showHelp,
                showAbout, showLogout, showAuthor, showCollaboration, showMenu, showLogin);
        }

        /// <summary>
        /// The mapping has the form of ("showCustomizableHeader", true), ("showClose", false) etc.
        /// </summary>
        public Dictionary<string, bool> ToStringMapping()
        {
            var dictionary = new Dictionary<string, bool>();
            var thisType = GetType();
            foreach (string key in AllFieldNames.Keys)
            {
                // Uses the same reflection walk as ToIntegerMapping, keyed by field name instead
                // of code, so unset panel flags are omitted here as well.
                var value = thisType.GetField(key).GetValue(this);
                if (value is bool booleanValue)
                {
                    dictionary[key] = booleanValue;
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Updates the supplied document with the new values 
        /// </summary>
        /// <param name="document">document to update</param>
        public void UpdateDocument(Document document)
        {
            // All panel changes are grouped in one invisible transaction, and the panels of every
            // page in the document are visited.
            document.Transactions.ExecuteInvisibleTransaction((Executor)(delegate
            {
                foreach (var page in document.Pages)
                {              
                    foreach (var panel in page.Panels)
                    {
                        // A flag without a value leaves the panel's current visibility untouched.
                        if (panel is FilterPanel && showFilterPanel.HasValue)
                        {
                            panel.Visible = showFilterPanel.Value;
                        }

                        if (panel is DetailsOnDemandPanel && showDodPanel.HasValue)
                        {
                            panel.Visible = showDodPanel.Value;
                        }
                    }
                }
            }));
        }

        #endregion Public Members

        #region Internal Members
        /// <summary>
        /// Creates a customization from a mashup object, typically provided by web.
        /// </summary>
        internal static Customization FromMashupDictionary(IDictionary<string, object> customization)
        {
            return FromMashupDictionaryImpl(customization);
        }

        #endregion
        
        #region Private Members
        private static Customization FromDictionary(Dictionary<int, bool> customization)
        {
            // An absent code falls back to visible, with two exceptions: showAuthor falls back to
            // hidden, and the two panel flags fall back to null.
            return new Customization(
                GetCustomizationOrDefault(customization, "showCustomizableHeader", true),
                GetCustomizationOrDefault(customization, "showClose", true),
                GetCustomizationOrDefault(customization, "showAnalysisInformationTool", true),
                GetCustomizationOrDefault(customization, "showToolBar", true),
                GetCustomizationOrDefault(customization, "showExportFile", true),
                GetCustomizationOrDefault(customization, "showExportVisualization", true),
                GetCustomizationOrDefault(customization, "showUndoRedo", true),
                GetCustomizationOrNull(customization, "showDodPanel"),
                GetCustomizationOrNull(customization, "showFilterPanel"),
                GetCustomizationOrDefault(customization, "showPageNavigation", true),
                GetCustomizationOrDefault(customization, "showStatusBar", true),
                GetCustomizationOrDefault(customization, "showHelp", true),
                GetCustomizationOrDefault(customization, "showAbout", true),
                GetCustomizationOrDefault(customization, "showLogout", true),
                GetCustomizationOrDefault(customization, "showAuthor", false),
                GetCustomizationOrDefault(customization, "showCollaboration", true),
                GetCustomizationOrDefault(customization, "showMenu", true),
                GetCustomizationOrDefault(customization, "showLogin", true));
        }
        private static Customization FromMashupDictionaryImpl(IDictionary<string, object> customization)
        {
            // Uses the same defaults as FromDictionary, including showAuthor false and null for
            // both panel flags, but keys the dictionary by field name rather than by code.
            return new Customization(
                GetCustomizationOrDefault(customization, "showCustomizableHeader", true),
                GetCustomizationOrDefault(customization, "showClose", true),
                GetCustomizationOrDefault(customization, "showAnalysisInformationTool", true),
                GetCustomizationOrDefault(customization, "showToolBar", true),
                GetCustomizationOrDefault(customization, "showExportFile", true),
                GetCustomizationOrDefault(customization, "showExportVisualization", true),
                GetCustomizationOrDefault(customization, "showUndoRedo", true),
                GetCustomizationOrDefault<bool?>(customization, "showDodPanel", null),
                GetCustomizationOrDefault<bool?>(customization, "showFilterPanel", null),
                GetCustomizationOrDefault(customization, "showPageNavigation", true),
                GetCustomizationOrDefault(customization, "showStatusBar", true),
                GetCustomizationOrDefault(customization, "showHelp", true),
                GetCustomizationOrDefault(customization, "showAbout", true),
                GetCustomizationOrDefault(customization, "showLogout", true),
                GetCustomizationOrDefault(customization, "showAuthor", false),
                GetCustomizationOrDefault(customization, "showCollaboration", true),
                GetCustomizationOrDefault(customization, "showMenu", true),
                GetCustomizationOrDefault(customization, "showLogin", true));
        }

        private static bool GetCustomizationOrDefault(Dictionary<int, bool> customization, string key,
            bool defaultValue)
        {
            // Translates the field name to its code through AllFieldNames, then looks the code up
            // in the parsed options. If either lookup misses, the default is returned.
            return AllFieldNames.TryGetValue(key, out var intKey) && customization.TryGetValue(intKey, out var value) ? value : defaultValue;
        }

        private static T GetCustomizationOrDefault<T>(IDictionary<string, object> customization, string key,
            T defaultValue)
        {
            // The stored value is cast directly. A present entry must hold a boxed bool, or null
            // under the two panel keys. Any other type throws InvalidCastException, and null under
            // a plain flag key throws NullReferenceException during unboxing.
            return customization.TryGetValue(key, out var value) ? (T)value : defaultValue;
        }

        private static bool? GetCustomizationOrNull(Dictionary<int, bool> customization, string key)
        {
            // Performs the same lookup as the integer-keyed overload above, but reports absence as
            // null so unset panel flags stay unset.
            return AllFieldNames.TryGetValue(key, out var intKey) && customization.TryGetValue(intKey, out var value) ? value : (bool?)null;
        }

        /// <summary>
        /// Maps each of the 18 field names to its option code, with 16 unused. Create,
        /// ToIntegerMapping and ToStringMapping all depend on these pairs.
        /// </summary>
        private static readonly Dictionary<string, int> AllFieldNames = new Dictionary<string, int>
        {
            {"showCustomizableHeader", 1},
            {"showStatusBar", 2},
            {"showToolBar", 3},
            {"showPageNavigation", 4},
            {"showFilterPanel", 5},
            {"showDodPanel", 6},                
            {"showUndoRedo", 7},
            {"showExportVisualization", 8},
            {"showAnalysisInformationTool", 9},
            {"showExportFile", 10},               
            {"showHelp", 11},
            {"showAbout", 12},
            {"showClose", 13},
            {"showLogout", 14},
            {"showAuthor", 15},
            {"showCollaboration", 17},
            {"showMenu", 18},
            {"showLogin", 19}
        };

        private static readonly Dictionary<string, int> ObsoleteFieldNames = new Dictionary<string, int>
        {
            { "showExportVisualization", 8 },
        };

        /// <summary>
        /// Except compares whole key-value pairs, so this removes ("showExportVisualization", 8)
        /// and leaves 17 entries. The conversions in this class still use the full AllFieldNames
        /// table.
        /// </summary>
        internal static readonly Dictionary<string, int> AvailableFieldNames = AllFieldNames
            .Except(ObsoleteFieldNames).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);


        /// <summary>
        /// Separates entries in the option string; ValueSeparator separates a code from its value
        /// inside one entry.
        /// </summary>
        private const char OptionSeparator = ',';
        private const char ValueSeparator = '-';

        #endregion
    }
}
