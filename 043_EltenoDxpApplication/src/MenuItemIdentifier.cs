/*
 * Gives menu items and commands a string identity that compares by value. One class wraps an
 * identifier string, built from a raw string, a tool's type, a panel factory or a help item, and
 * the static class holds the shared instances for built-in commands. Every constructor funnels
 * into the string constructor, which validates the input and applies the optional "Elteno."
 * prefix, so the stored Identifier is final once construction ends. Equality and hashing look only
 * at that string, compared ordinally, so two separately built instances for the same command match
 * in dictionaries and sets. InternalId converts the same string into a PreferenceIds.InternalId on
 * demand.
 */
using System;
using System.Diagnostics;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Debugger windows show the stored Identifier, prefix included, so a tool entry reads as
    /// "MenuItem: type-" followed by the type's assembly-qualified name. The class is sealed and
    /// Identifier has no setter, so an instance never changes after construction. That keeps its
    /// hash stable while it sits in a dictionary.
    /// </summary>
    [DebuggerDisplay("MenuItem: {Identifier}")]
    internal sealed class MenuItemIdentifier
    {
        /// <summary>
        /// By default the string is stored as given; with internalId false it is prefixed with
        /// "Elteno.", so "Save" becomes "Elteno.Save". Both forms must be kept distinct, because
        /// "Save" and "Elteno.Save" never compare equal.
        /// </summary>
        public MenuItemIdentifier(String identifier, bool internalId = true)
        {
            // Validation runs on the raw argument, before any prefix is added. The chained
            // constructors below reach this line with their own prefix already attached, so for
            // them the string checked is never empty.
            Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);
            // No trimming or case folding is done, so "Find" and "find" give distinct identifiers
            // under the ordinal Equals.
            this.Identifier = internalId ? identifier : "Elteno." + identifier;
        }

        /// <summary>
        /// A tool is identified by its runtime type, not by the instance. GetType returns the most
        /// derived class, so two instances of one tool class give the same identifier and a
        /// subclass gives a different one. A null tool throws NullReferenceException here, before
        /// the string validation runs.
        /// </summary>
        public MenuItemIdentifier(Tool tool)
            : this(tool.GetType())
        { }

        /// <summary>
        /// Produces "type-" plus the assembly-qualified name, which holds the namespace, class and
        /// the assembly's full display name. The same class name in two assemblies therefore gives
        /// two identifiers. No "Elteno." prefix is added, because the default internalId is true.
        /// </summary>
        public MenuItemIdentifier(System.Type type)
            : this("type-" + type.AssemblyQualifiedName)
        { }

        /// <summary>
        /// Keyed on panelFactory.TypeId.Name, so a factory whose TypeId.Name is "Foo" yields
        /// "panel-Foo". Distinct factory objects that share that name compare equal.
        /// </summary>
        public MenuItemIdentifier(PanelFactory panelFactory)
            : this("panel-" + panelFactory.TypeId.Name)
        { }

        /// <summary>
        /// Keyed on the help item's ResourceName: a ResourceName of "Guide" gives
        /// "customHelp-Guide". The "type-", "panel-" and "customHelp-" leads keep these three
        /// sources apart even when their names coincide. A raw string already starting with one of
        /// them would still match.
        /// </summary>
        public MenuItemIdentifier(HelpRegistry.HelpItem item)
            : this("customHelp-" + item.ResourceName)
        { }

        /// <summary>
        /// The full identifier, including any "Elteno." or "type-"/"panel-"/"customHelp-" prefix
        /// added during construction.
        /// </summary>
        public String Identifier { get; }

        /// <summary>
        /// Gets the identifier as an InternalId.
        /// </summary>
        public PreferenceIds.InternalId InternalId
        {
            // Computed on every read from the full Identifier. Whatever FromInternalString
            // receives includes any "Elteno.", "type-", "panel-" or "customHelp-" prefix, so
            // entries created with internalId false hand over "Elteno.Find" rather than "Find".
            get { return PreferenceIds.InternalId.FromInternalString(this.Identifier); }
        }
        
        /// <summary>
        /// Identity is the Identifier string alone, so separately constructed objects for the same
        /// command are equal. For example, new MenuItemIdentifier("fileOpen") equals
        /// MenuItemIdentifiers.FileOpen.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Ordinal comparison is case-sensitive and culture-independent, so "fileOpen" and
            // "FileOpen" differ. A null obj, or one of another type, fails the pattern and falls
            // through to base.Equals, which compares references and so returns false for those.
            if (obj is MenuItemIdentifier other)
                return String.Equals(this.Identifier, other.Identifier, StringComparison.Ordinal);
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same string that Equals compares, so equal identifiers hash alike, as
            // dictionaries and hash sets require.
            return this.Identifier.GetHashCodeOrdinal();
        }
    }

    /// <summary>
    /// Shared identifiers for the built-in commands and menus. Each string must be unique within
    /// its form, since equality is by identifier alone. Entries created with internalId false carry
    /// the "Elteno." prefix, and the rest are stored as written.
    /// </summary>
    internal static class MenuItemIdentifiers
    {
        #region Commands

        /// <summary>
        /// Each field is built once during type initialization, in the order written, and shared by
        /// all code that refers to it. Bare entries keep the string exactly as written, e.g.
        /// "addNewComment".
        /// </summary>
        public static readonly MenuItemIdentifier AddNewComment = new MenuItemIdentifier("addNewComment");
        public static readonly MenuItemIdentifier AddShowInsightsForMarking = new MenuItemIdentifier("addShowInsightsForMarking");
        public static readonly MenuItemIdentifier AnalysisInformation = new MenuItemIdentifier("analysisInformation");
        public static readonly MenuItemIdentifier ArrangeVisualizationsSubMenu = new MenuItemIdentifier("arrangeVisualizationsSubMenu");
        public static readonly MenuItemIdentifier DevelopmentSubMenu = new MenuItemIdentifier("developmentSubMenu");
        public static readonly MenuItemIdentifier Edit = new MenuItemIdentifier("edit");
        public static readonly MenuItemIdentifier EditApplyFilterOrganization = new MenuItemIdentifier("editApplyFilterOrganization");
        public static readonly MenuItemIdentifier EditCopy = new MenuItemIdentifier("editCopy");
        public static readonly MenuItemIdentifier EditCopySpecial = new MenuItemIdentifier("editCopySpecial");
        public static readonly MenuItemIdentifier EditCopySpecialActivePageBookmark = new MenuItemIdentifier("editCopySpecialActivePageBookmark");
        public static readonly MenuItemIdentifier EditCopySpecialActiveVisualization = new MenuItemIdentifier("editCopySpecialActiveVisualization");
        public static readonly MenuItemIdentifier EditCopySpecialActiveVisualizationBookmark = new MenuItemIdentifier("editCopySpecialActiveVisualizationBookmark");
        public static readonly MenuItemIdentifier EditCopySpecialAllRows = new MenuItemIdentifier("editCopySpecialAllRows");
        public static readonly MenuItemIdentifier EditCopySpecialDataForAllItems = new MenuItemIdentifier("editCopySpecialDataForAllItems");
        public static readonly MenuItemIdentifier EditCopySpecialDataForMarkedItems = new MenuItemIdentifier("editCopySpecialDataForMarkedItems");
        public static readonly MenuItemIdentifier EditCopySpecialFilteredRows = new MenuItemIdentifier("editCopySpecialFilteredRows");
        public static readonly MenuItemIdentifier EditCopySpecialMarkedRows = new MenuItemIdentifier("editCopySpecialMarkedRows");
        /// <summary>
        /// EditCopySpecialSubMenu and EditCopySpecial are separate identifiers,
        /// "editCopySpecialSubMenu" versus "editCopySpecial", so a lookup by one never finds the
        /// other.
        /// </summary>
        public static readonly MenuItemIdentifier EditCopySpecialSubMenu = new MenuItemIdentifier("editCopySpecialSubMenu");
        public static readonly MenuItemIdentifier EditDataAdapterProperties = new MenuItemIdentifier("editDataAdapterProperties");
        /// <summary>
        /// This is one of the entries with internalId false, so its stored identifier is
        /// "Elteno.DataFunctionProperties" rather than the bare string.
        /// </summary>
        public static readonly MenuItemIdentifier EditDataFunctions = new MenuItemIdentifier("DataFunctionProperties", internalId: false);
        public static readonly MenuItemIdentifier EditDataProperties = new MenuItemIdentifier("editDataProperties");
        public static readonly MenuItemIdentifier EditDataTableProperties = new MenuItemIdentifier("editDataTableProperties");
        public static readonly MenuItemIdentifier EditDeletePage = new MenuItemIdentifier("editDeletePage");
        /// <summary>
        /// Stored as "Elteno.DocumentProperties"; an identifier built from the bare
        /// "DocumentProperties" would not match it.
        /// </summary>
        public static readonly MenuItemIdentifier EditDocumentProperties = new MenuItemIdentifier("DocumentProperties", internalId: false);
        public static readonly MenuItemIdentifier EditExpressionFunctions = new MenuItemIdentifier("editExpressionFunctions");
        public static readonly MenuItemIdentifier EditFilterPanelProperties = new MenuItemIdentifier("editFilterPanelProperties");
        public static readonly MenuItemIdentifier EditMarkedRows = new MenuItemIdentifier("editMarkedRows");
        public static readonly MenuItemIdentifier EditMarkedRowsDelete = new MenuItemIdentifier("editMarkedRowsDelete");
        public static readonly MenuItemIdentifier EditMarkedRowsFilterOut = new MenuItemIdentifier("editMarkedRowsFilterOut");
        public static readonly MenuItemIdentifier EditMarkedRowsFilterTo = new MenuItemIdentifier("editMarkedRowsFilterTo");
        public static readonly MenuItemIdentifier EditMarkedRowsInvert = new MenuItemIdentifier("editMarkedRowsInvert");
        public static readonly MenuItemIdentifier EditMarkedRowsUnmark = new MenuItemIdentifier("editMarkedRowsUnmark");
        public static readonly MenuItemIdentifier EditMarkFilteredRows = new MenuItemIdentifier("editMarkFilteredRows");
        public static readonly MenuItemIdentifier EditMarkings = new MenuItemIdentifier("editMarkings");
        public static readonly MenuItemIdentifier EditPaste = new MenuItemIdentifier("editPaste");
        /// <summary>
        /// These three reset entries are prefixed: their stored identifiers are
        /// "Elteno.ResetAllFilters", "Elteno.ResetAllMarkings" and "Elteno.ResetVisibleFilters".
        /// </summary>
        public static readonly MenuItemIdentifier EditResetAllFilters = new MenuItemIdentifier("ResetAllFilters", internalId: false);
        public static readonly MenuItemIdentifier EditResetAllMarkings = new MenuItemIdentifier("ResetAllMarkings", internalId: false);
        public static readonly MenuItemIdentifier EditResetVisibleFilters = new MenuItemIdentifier("ResetVisibleFilters", internalId: false);
        public static readonly MenuItemIdentifier EditVisualizationProperties = new MenuItemIdentifier("VisualizationProperties", internalId: false);
        /// <summary>
        /// Differs from EditVisualizationProperties only by the "Panel" suffix. Stored as
        /// "Elteno.VisualizationPropertiesPanel", so the two stay separate under ordinal equality.
        /// </summary>
        public static readonly MenuItemIdentifier VisualizationPropertiesPanel = new MenuItemIdentifier("VisualizationPropertiesPanel", internalId: false);
        public static readonly MenuItemIdentifier EngineeringInternalSubMenu = new MenuItemIdentifier("engineeringInternalSubMenu");
        public static readonly MenuItemIdentifier FeatureTogglesSubMenu = new MenuItemIdentifier("featureTogglesSubMenu");
        public static readonly MenuItemIdentifier ExportSubMenu = new MenuItemIdentifier("exportSubMenu");
        public static readonly MenuItemIdentifier ExportTableWithFormattedValues = new MenuItemIdentifier("exportTableWithFormattedValues");
        public static readonly MenuItemIdentifier ExportTableWithInvariantValues = new MenuItemIdentifier("exportTableWithInvariantValues");
        public static readonly MenuItemIdentifier File = new MenuItemIdentifier("file");
        public static readonly MenuItemIdentifier FileAddData = new MenuItemIdentifier("fileAddData");
        public static readonly MenuItemIdentifier FileClose = new MenuItemIdentifier("fileClose");
        public static readonly MenuItemIdentifier FileCreateInformationLink = new MenuItemIdentifier("fileCreateInformationLink");
        public static readonly MenuItemIdentifier FileExit = new MenuItemIdentifier("fileExit");
        public static readonly MenuItemIdentifier FileExportData = new MenuItemIdentifier("fileExportData");
        public static readonly MenuItemIdentifier FileExportDataToLibrary = new MenuItemIdentifier("fileExportDataToLibrary");
        /// <summary>
        /// The field name and the string differ: the stored identifier is "Elteno.ViewLibrary", and
        /// only that string counts for equality.
        /// </summary>
        public static readonly MenuItemIdentifier FileLibraryBrowser = new MenuItemIdentifier("ViewLibrary", internalId: false);
        public static readonly MenuItemIdentifier FileOpen = new MenuItemIdentifier("fileOpen");
        public static readonly MenuItemIdentifier FileOpenFile = new MenuItemIdentifier("fileOpenFile");
        public static readonly MenuItemIdentifier FileOpenToolsSubMenu = new MenuItemIdentifier("fileOpenToolsSubMenu");
        public static readonly MenuItemIdentifier FileReplaceToolsSubMenu = new MenuItemIdentifier("fileReplaceToolsSubMenu");
        public static readonly MenuItemIdentifier FileRevert = new MenuItemIdentifier("fileRevert");
        public static readonly MenuItemIdentifier FileSave = new MenuItemIdentifier("Save", internalId: false);
        public static readonly MenuItemIdentifier FileSaveAsFile = new MenuItemIdentifier("SaveAsFile", internalId: false);
        /// <summary>
        /// Stores "Elteno.SaveAsLibraryItem", with an "Item" ending that the field name lacks.
        /// </summary>
        public static readonly MenuItemIdentifier FileSaveAsLibrary = new MenuItemIdentifier("SaveAsLibraryItem", internalId: false);
        public static readonly MenuItemIdentifier FileSaveAsSubMenu = new MenuItemIdentifier("fileSaveAsSubMenu");
        /// <summary>
        /// The save-copy pair mixes forms. FileSaveCopyFile stays "fileSaveCopyFile", while
        /// FileSaveCopyLibrary on the next line becomes "Elteno.SaveCopyLibraryItem". An identifier
        /// built elsewhere for either item must use the matching form to compare equal.
        /// </summary>
        public static readonly MenuItemIdentifier FileSaveCopyFile = new MenuItemIdentifier("fileSaveCopyFile");
        public static readonly MenuItemIdentifier FileSaveCopyLibrary = new MenuItemIdentifier("SaveCopyLibraryItem", internalId: false);
        public static readonly MenuItemIdentifier FileSaveCopySubMenu = new MenuItemIdentifier("fileSaveCopySubMenu");
        /// <summary>
        /// Stored as "Elteno.ManageTrustAndScripts".
        /// </summary>
        public static readonly MenuItemIdentifier FileScriptTrust = new MenuItemIdentifier("ManageTrustAndScripts", internalId: false);
        public static readonly MenuItemIdentifier FileShareToolsSubMenu = new MenuItemIdentifier("fileShareToolsSubMenu");
        public static readonly MenuItemIdentifier HelpAbout = new MenuItemIdentifier("helpAbout");
        public static readonly MenuItemIdentifier HelpDownloads = new MenuItemIdentifier("helpDownloads");
        public static readonly MenuItemIdentifier HelpIntroduction = new MenuItemIdentifier("helpIntroduction");
        public static readonly MenuItemIdentifier HelpEltenoDiagnostics = new MenuItemIdentifier("helpEltenoDiagnostics");
        public static readonly MenuItemIdentifier HelpEltenoSupport = new MenuItemIdentifier("helpEltenoSupport");
        public static readonly MenuItemIdentifier HelpTibcoCommunity = new MenuItemIdentifier("helpTibcoCommunity");
        public static readonly MenuItemIdentifier InsertAnnotation = new MenuItemIdentifier("insertAnnotation");
        public static readonly MenuItemIdentifier InsertBinnedColumn = new MenuItemIdentifier("insertBinnedColumn");
        /// <summary>
        /// Stored as "Elteno.AddCalculatedColumn", while its Insert neighbours keep bare lowercase
        /// strings such as "insertBinnedColumn".
        /// </summary>
        public static readonly MenuItemIdentifier InsertCalculatedColumn = new MenuItemIdentifier("AddCalculatedColumn", internalId: false);
        public static readonly MenuItemIdentifier InsertDuplicatePage = new MenuItemIdentifier("insertDuplicatePage");
        public static readonly MenuItemIdentifier InsertDuplicateVisualization = new MenuItemIdentifier("insertDuplicateVisualization");
        public static readonly MenuItemIdentifier InsertHierarchy = new MenuItemIdentifier("insertHierarchy");
        public static readonly MenuItemIdentifier InsertNewPage = new MenuItemIdentifier("insertNewPage");
        public static readonly MenuItemIdentifier InsertPredictedColumns = new MenuItemIdentifier("insertPredictedColumns");
        public static readonly MenuItemIdentifier InsertTransformations = new MenuItemIdentifier("insertTransformations");
        public static readonly MenuItemIdentifier MainFormAdditionalHelpTopicsSubMenu = new MenuItemIdentifier("mainFormAdditionalHelpTopicsSubMenu");
        public static readonly MenuItemIdentifier MainFormDataMenu = new MenuItemIdentifier("mainFormDataMenu");
        public static readonly MenuItemIdentifier MainFormEditMenu = new MenuItemIdentifier("mainFormEditMenu");
        public static readonly MenuItemIdentifier MainFormFileMenu = new MenuItemIdentifier("mainFormFileMenu");
        public static readonly MenuItemIdentifier MainFormHelpMenu = new MenuItemIdentifier("mainFormHelpMenu");
        public static readonly MenuItemIdentifier MainFormToolsMenu = new MenuItemIdentifier("mainFormToolsMenu");
        public static readonly MenuItemIdentifier MainFormUserMenu = new MenuItemIdentifier("mainFormUserMenu");
        public static readonly MenuItemIdentifier MainFormViewMenu = new MenuItemIdentifier("mainFormViewMenu");
        public static readonly MenuItemIdentifier MainFormVisualizeMenu = new MenuItemIdentifier("mainFormVisualizeMenu");
        public static readonly MenuItemIdentifier MaximizeCanvas = new MenuItemIdentifier("MaximizeCanvas", internalId: false);
        public static readonly MenuItemIdentifier OpenAnalysisInProfessionalClient = new MenuItemIdentifier("openAnalysisInProfessionalClient");
        public static readonly MenuItemIdentifier OpenNewWindow = new MenuItemIdentifier("openNewWindow");
        public static readonly MenuItemIdentifier PageContextExportSubMenu = new MenuItemIdentifier("pageContextExportSubMenu");
        public static readonly MenuItemIdentifier PageContextMenu = new MenuItemIdentifier("pageContextMenu");
        public static readonly MenuItemIdentifier PageContextShareSubMenu = new MenuItemIdentifier("pageContextShareSubMenu");
        public static readonly MenuItemIdentifier PageLayoutOptions = new MenuItemIdentifier("pageLayoutOptions");
        public static readonly MenuItemIdentifier ProfileAccount = new MenuItemIdentifier("profileAccount");
        public static readonly MenuItemIdentifier ProfileChangePassword = new MenuItemIdentifier("profileChangePassword");
        public static readonly MenuItemIdentifier ProfileLogout = new MenuItemIdentifier("profileLogout");
        public static readonly MenuItemIdentifier ProfileServerAdmin = new MenuItemIdentifier("profileServerAdmin");
        public static readonly MenuItemIdentifier ProfileSubscriptions = new MenuItemIdentifier("profileSubscriptions");
        public static readonly MenuItemIdentifier ProfileTeamMembers = new MenuItemIdentifier("profileTeamMembers");
        public static readonly MenuItemIdentifier ReloadAllData = new MenuItemIdentifier("ReloadAllData", internalId: false);
        public static readonly MenuItemIdentifier ReloadLinkedData = new MenuItemIdentifier("reloadLinkedData");
        public static readonly MenuItemIdentifier ShareToTwitter = new MenuItemIdentifier("shareToTwitter");
        public static readonly MenuItemIdentifier ShowContentFlyout = new MenuItemIdentifier("showContentFlyout");
        public static readonly MenuItemIdentifier ShowDataCanvas = new MenuItemIdentifier("showDataCanvas");
        public static readonly MenuItemIdentifier ShowDataFlyout = new MenuItemIdentifier("showDataFlyout");
        public static readonly MenuItemIdentifier ShowVisualizationAreaSize = new MenuItemIdentifier("showVisualizationAreaSize");
        /// <summary>
        /// The string is plural, "showVisualizationsFlyout", though the field name is singular; the
        /// string is what equality uses.
        /// </summary>
        public static readonly MenuItemIdentifier ShowVisualizationFlyout = new MenuItemIdentifier("showVisualizationsFlyout");
        public static readonly MenuItemIdentifier ThemeSubMenu = new MenuItemIdentifier("themeSubMenu");
        /// <summary>
        /// ToggleCommentMode is stored as "Elteno.Collaboration", a string unrelated to the field
        /// name.
        /// </summary>
        public static readonly MenuItemIdentifier ToggleCommentMode = new MenuItemIdentifier("Collaboration", internalId: false);
        public static readonly MenuItemIdentifier ToggleMarkingsPanel = new MenuItemIdentifier("MarkingsPanel", internalId: false);
        public static readonly MenuItemIdentifier ToggleFilteringSchemesPanel = new MenuItemIdentifier("FilteringSchemesPanel", internalId: false);
        /// <summary>
        /// Stored as "Elteno.LockVisualizationArea".
        /// </summary>
        public static readonly MenuItemIdentifier ToggleFixedSplitterEditMode = new MenuItemIdentifier("LockVisualizationArea", internalId: false);
        public static readonly MenuItemIdentifier ToggleTheme = new MenuItemIdentifier("toggleTheme");
        public static readonly MenuItemIdentifier ToolsAdministration = new MenuItemIdentifier("toolsAdministration");
        public static readonly MenuItemIdentifier ToolsBrowserReload = new MenuItemIdentifier("toolsBrowserReload");
        public static readonly MenuItemIdentifier ToolsCopyBrowserUrl = new MenuItemIdentifier("toolsCopyBrowserUrl");
        /// <summary>
        /// ToolsCreateInformationLink and FileCreateInformationLink carry different strings,
        /// "toolsCreateInformationLink" and "fileCreateInformationLink", so they never compare
        /// equal.
        /// </summary>
        public static readonly MenuItemIdentifier ToolsCreateInformationLink = new MenuItemIdentifier("toolsCreateInformationLink");
        /// <summary>
        /// Stored as "Elteno.CreateMod", and the next entry as "Elteno.ToggleModDeveloperMode".
        /// </summary>
        public static readonly MenuItemIdentifier ToolsModCreate = new MenuItemIdentifier("CreateMod", internalId: false);
        public static readonly MenuItemIdentifier ToolsModDeveloperMode = new MenuItemIdentifier("ToggleModDeveloperMode", internalId: false);
        public static readonly MenuItemIdentifier ToolsDeveloperTools = new MenuItemIdentifier("toolsDeveloperTools");
        public static readonly MenuItemIdentifier ToolsEditDataAccessConnectionsAndDataSources = new MenuItemIdentifier("toolsEditDataAccessConnectionsAndDataSources");
        public static readonly MenuItemIdentifier ToolsFind = new MenuItemIdentifier("Find", internalId: false);
        public static readonly MenuItemIdentifier ToolsLibraryAdministration = new MenuItemIdentifier("LibraryAdministration", internalId: false);
        public static readonly MenuItemIdentifier ToolsOptions = new MenuItemIdentifier("toolsOptions");
        public static readonly MenuItemIdentifier ToolsRegisterDataFunctions = new MenuItemIdentifier("toolsRegisterDataFunctions");
        public static readonly MenuItemIdentifier View = new MenuItemIdentifier("view");
        /// <summary>
        /// The four arrange entries are prefixed, and their strings differ from the field names.
        /// For example, ViewArrangeVisualizationsMaximizeActive stores
        /// "Elteno.MaximizeActiveVisualization".
        /// </summary>
        public static readonly MenuItemIdentifier ViewArrangeVisualizationsEvenly = new MenuItemIdentifier("ArrangeVisualizationsEvenly", internalId: false);
        public static readonly MenuItemIdentifier ViewArrangeVisualizationsMaximizeActive = new MenuItemIdentifier("MaximizeActiveVisualization", internalId: false);
        public static readonly MenuItemIdentifier ViewArrangeVisualizationsSideBySide = new MenuItemIdentifier("ArrangeVisualizationsSideBySide", internalId: false);
        public static readonly MenuItemIdentifier ViewArrangeVisualizationsStacked = new MenuItemIdentifier("ArrangeVisualizationsStacked", internalId: false);
        /// <summary>
        /// The string is "customizeToolbar", without the "view" lead used by the nearby entries.
        /// </summary>
        public static readonly MenuItemIdentifier ViewCustomizeToolbar = new MenuItemIdentifier("customizeToolbar");
        public static readonly MenuItemIdentifier ViewImportThemeFileEdit = new MenuItemIdentifier("viewImportThemeFileEdit");
        public static readonly MenuItemIdentifier ViewImportThemeLibraryEdit = new MenuItemIdentifier("viewImportThemeLibraryEdit");
        public static readonly MenuItemIdentifier ViewThemeCustom = new MenuItemIdentifier("viewThemeCustom");
        public static readonly MenuItemIdentifier ViewThemeDark = new MenuItemIdentifier("viewThemeDark");
        public static readonly MenuItemIdentifier ViewThemeDarkLegacy = new MenuItemIdentifier("viewThemeDarkLegacy");
        /// <summary>
        /// Stored as "Elteno.EditCanvasCustomTheme", unlike the bare lowercase strings of the other
        /// theme entries.
        /// </summary>
        public static readonly MenuItemIdentifier ViewThemeEdit = new MenuItemIdentifier("EditCanvasCustomTheme", internalId: false);
        public static readonly MenuItemIdentifier ViewThemeLight = new MenuItemIdentifier("viewThemeLight");
        public static readonly MenuItemIdentifier ViewThemeLightLegacy = new MenuItemIdentifier("viewThemeLightLegacy");
        public static readonly MenuItemIdentifier VisualContentContextExportSubMenu = new MenuItemIdentifier("visualContentContextExportSubMenu");
        public static readonly MenuItemIdentifier VisualContentContextMenu = new MenuItemIdentifier("visualContentContextMenu");
        public static readonly MenuItemIdentifier VisualContentContextShareSubMenu = new MenuItemIdentifier("visualContentContextShareSubMenu");
        public static readonly MenuItemIdentifier ViewVersionHistory = new MenuItemIdentifier("viewVersionHistory");
        /// <summary>
        /// Stored bare as "showConsentsModal", with no "tools" lead in the string.
        /// </summary>
        public static readonly MenuItemIdentifier ToolsDeveloperShowConsents = new MenuItemIdentifier("showConsentsModal");

        /// <summary>
        /// Bare entry stored as "switchGraphicsBackend". Like every field here it is static
        /// readonly, so the reference cannot be replaced after type initialization.
        /// </summary>
        public static readonly MenuItemIdentifier SwitchGraphicsBackend = new MenuItemIdentifier("switchGraphicsBackend");

        #endregion
    }
}
