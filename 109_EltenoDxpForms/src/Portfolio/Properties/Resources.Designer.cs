namespace Elteno.Dxp.Forms.Portfolio.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Forms.Portfolio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap AddColumn {
            get {
                object obj = ResourceManager.GetObject("AddColumn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string AddItemsFailedMessage {
            get {
                return ResourceManager.GetString("AddItemsFailedMessage", resourceCulture);
            }
        }
        
        internal static string AddItemsFailedTitle {
            get {
                return ResourceManager.GetString("AddItemsFailedTitle", resourceCulture);
            }
        }
        
        internal static string AddMarkedItemsToListMenuText {
            get {
                return ResourceManager.GetString("AddMarkedItemsToListMenuText", resourceCulture);
            }
        }
        
        internal static string addMarkedListElementsViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("addMarkedListElementsViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string AddMarkedToListFailedMessage {
            get {
                return ResourceManager.GetString("AddMarkedToListFailedMessage", resourceCulture);
            }
        }
        
        internal static string AddMarkedToListFailedTitle {
            get {
                return ResourceManager.GetString("AddMarkedToListFailedTitle", resourceCulture);
            }
        }
        
        internal static string addMarkedToListToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("addMarkedToListToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap AND {
            get {
                object obj = ResourceManager.GetObject("AND", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string autoMarkMenuItem_Text {
            get {
                return ResourceManager.GetString("autoMarkMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string CannotRunListLogic {
            get {
                return ResourceManager.GetString("CannotRunListLogic", resourceCulture);
            }
        }
        
        internal static string CannotRunNewListFromMarked {
            get {
                return ResourceManager.GetString("CannotRunNewListFromMarked", resourceCulture);
            }
        }
        
        internal static string CannotRunPortfolioRole {
            get {
                return ResourceManager.GetString("CannotRunPortfolioRole", resourceCulture);
            }
        }
        
        internal static string ChangeSelectedColumnFailedMessage {
            get {
                return ResourceManager.GetString("ChangeSelectedColumnFailedMessage", resourceCulture);
            }
        }
        
        internal static string ChangeSelectedColumnFailedTitle {
            get {
                return ResourceManager.GetString("ChangeSelectedColumnFailedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Close {
            get {
                object obj = ResourceManager.GetObject("Close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string copyElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("copyElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string CopyFailedMessage {
            get {
                return ResourceManager.GetString("CopyFailedMessage", resourceCulture);
            }
        }
        
        internal static string CopyFailedTitle {
            get {
                return ResourceManager.GetString("CopyFailedTitle", resourceCulture);
            }
        }
        
        internal static string copyListViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("copyListViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string createListUsingListLogicToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("createListUsingListLogicToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string createNewListFromMarkToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("createNewListFromMarkToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string CreatePortfolioRoleColumnFailedMessage {
            get {
                return ResourceManager.GetString("CreatePortfolioRoleColumnFailedMessage", resourceCulture);
            }
        }
        
        internal static string CreatePortfolioRoleColumnFailedTitle {
            get {
                return ResourceManager.GetString("CreatePortfolioRoleColumnFailedTitle", resourceCulture);
            }
        }
        
        internal static string createPortfolioRoleColumnToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("createPortfolioRoleColumnToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string cutElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("cutElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string CutFailedMessage {
            get {
                return ResourceManager.GetString("CutFailedMessage", resourceCulture);
            }
        }
        
        internal static string CutFailedTitle {
            get {
                return ResourceManager.GetString("CutFailedTitle", resourceCulture);
            }
        }
        
        internal static string cutListViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("cutListViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string DefaultNewListLogicListName {
            get {
                return ResourceManager.GetString("DefaultNewListLogicListName", resourceCulture);
            }
        }
        
        internal static string DefaultNewListName {
            get {
                return ResourceManager.GetString("DefaultNewListName", resourceCulture);
            }
        }
        
        internal static string deleteElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("deleteElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string DeleteFailedMessage {
            get {
                return ResourceManager.GetString("DeleteFailedMessage", resourceCulture);
            }
        }
        
        internal static string DeleteFailedTitle {
            get {
                return ResourceManager.GetString("DeleteFailedTitle", resourceCulture);
            }
        }
        
        internal static string deleteListViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("deleteListViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string DialogTitleExportPortfolioStructureToFile {
            get {
                return ResourceManager.GetString("DialogTitleExportPortfolioStructureToFile", resourceCulture);
            }
        }
        
        internal static string DialogTitleExportSelectedItemsToFile {
            get {
                return ResourceManager.GetString("DialogTitleExportSelectedItemsToFile", resourceCulture);
            }
        }
        
        internal static string DialogTitleImportListItemsFromFile {
            get {
                return ResourceManager.GetString("DialogTitleImportListItemsFromFile", resourceCulture);
            }
        }
        
        internal static string DialogTitleImportPortfolioStructureFromFile {
            get {
                return ResourceManager.GetString("DialogTitleImportPortfolioStructureFromFile", resourceCulture);
            }
        }
        
        internal static string EditAnnotationDialogTitle {
            get {
                return ResourceManager.GetString("EditAnnotationDialogTitle", resourceCulture);
            }
        }
        
        internal static string EmptyAnnotationErrorString {
            get {
                return ResourceManager.GetString("EmptyAnnotationErrorString", resourceCulture);
            }
        }
        
        internal static string exportElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("exportElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string ExportFailedMessage {
            get {
                return ResourceManager.GetString("ExportFailedMessage", resourceCulture);
            }
        }
        
        internal static string ExportFailedTitle {
            get {
                return ResourceManager.GetString("ExportFailedTitle", resourceCulture);
            }
        }
        
        internal static string ExportItemsDialogFileFilter {
            get {
                return ResourceManager.GetString("ExportItemsDialogFileFilter", resourceCulture);
            }
        }
        
        internal static string ExportListDialogFileFilter {
            get {
                return ResourceManager.GetString("ExportListDialogFileFilter", resourceCulture);
            }
        }
        
        internal static string exportSelectedItemsMenuItem_Text {
            get {
                return ResourceManager.GetString("exportSelectedItemsMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string exportSelectedListsMenuItem_Text {
            get {
                return ResourceManager.GetString("exportSelectedListsMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string exportToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("exportToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string importElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("importElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string importListItemsFromFileToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("importListItemsFromFileToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string importPortfolioStructureFromFileToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("importPortfolioStructureFromFileToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string importToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("importToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap List {
            get {
                object obj = ResourceManager.GetObject("List", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ListPathSeparator {
            get {
                return ResourceManager.GetString("ListPathSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Locked {
            get {
                object obj = ResourceManager.GetObject("Locked", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string LockedPortfolioReloadToolTip {
            get {
                return ResourceManager.GetString("LockedPortfolioReloadToolTip", resourceCulture);
            }
        }
        
        internal static string LockedPortfolioUnlockToolTip {
            get {
                return ResourceManager.GetString("LockedPortfolioUnlockToolTip", resourceCulture);
            }
        }
        
        internal static string markItemsInDatasetToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("markItemsInDatasetToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string markItemsListViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("markItemsListViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string markSelectedItemsElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("markSelectedItemsElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string MarkSelectedItemsFailedMessage {
            get {
                return ResourceManager.GetString("MarkSelectedItemsFailedMessage", resourceCulture);
            }
        }
        
        internal static string MarkSelectedItemsFailedTitle {
            get {
                return ResourceManager.GetString("MarkSelectedItemsFailedTitle", resourceCulture);
            }
        }
        
        internal static string MoreAnnotationsIndicator {
            get {
                return ResourceManager.GetString("MoreAnnotationsIndicator", resourceCulture);
            }
        }
        
        internal static string NewAnnotationDialogTitle {
            get {
                return ResourceManager.GetString("NewAnnotationDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap NewList {
            get {
                object obj = ResourceManager.GetObject("NewList", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string NewListFromMarkingFailedMessage {
            get {
                return ResourceManager.GetString("NewListFromMarkingFailedMessage", resourceCulture);
            }
        }
        
        internal static string NewListFromMarkingFailedTitle {
            get {
                return ResourceManager.GetString("NewListFromMarkingFailedTitle", resourceCulture);
            }
        }
        
        internal static string NewListFromMarkingMenuText {
            get {
                return ResourceManager.GetString("NewListFromMarkingMenuText", resourceCulture);
            }
        }
        
        internal static string NewListUsingListLogicFailedMessage {
            get {
                return ResourceManager.GetString("NewListUsingListLogicFailedMessage", resourceCulture);
            }
        }
        
        internal static string NewListUsingListLogicFailedTitle {
            get {
                return ResourceManager.GetString("NewListUsingListLogicFailedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ONLY {
            get {
                object obj = ResourceManager.GetObject("ONLY", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string OpenPortfolioFileItemsFilter {
            get {
                return ResourceManager.GetString("OpenPortfolioFileItemsFilter", resourceCulture);
            }
        }
        
        internal static string OpenPortfolioFileStructureFilter {
            get {
                return ResourceManager.GetString("OpenPortfolioFileStructureFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap OR {
            get {
                object obj = ResourceManager.GetObject("OR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string pasteElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("pasteElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string PasteFailedMessage {
            get {
                return ResourceManager.GetString("PasteFailedMessage", resourceCulture);
            }
        }
        
        internal static string PasteFailedTitle {
            get {
                return ResourceManager.GetString("PasteFailedTitle", resourceCulture);
            }
        }
        
        internal static string pasteListViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("pasteListViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PortfolioTree {
            get {
                object obj = ResourceManager.GetObject("PortfolioTree", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string propertiesElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("propertiesElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string propertiesListViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("propertiesListViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string RemoveItemsFailedTitle {
            get {
                return ResourceManager.GetString("RemoveItemsFailedTitle", resourceCulture);
            }
        }
        
        internal static string removeMarkedFromListElementsViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("removeMarkedFromListElementsViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string RemoveMarkedFromListFailedMessage {
            get {
                return ResourceManager.GetString("RemoveMarkedFromListFailedMessage", resourceCulture);
            }
        }
        
        internal static string removeMarkedFromListToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("removeMarkedFromListToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string RemoveMarkedItemsToListMenuText {
            get {
                return ResourceManager.GetString("RemoveMarkedItemsToListMenuText", resourceCulture);
            }
        }
        
        internal static string ResourceMissingMessage {
            get {
                return ResourceManager.GetString("ResourceMissingMessage", resourceCulture);
            }
        }
        
        internal static string ResourceMissingTitle {
            get {
                return ResourceManager.GetString("ResourceMissingTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Search {
            get {
                object obj = ResourceManager.GetObject("Search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string searchMarkedFromListsToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("searchMarkedFromListsToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string SearchMarkedInListsCaption {
            get {
                return ResourceManager.GetString("SearchMarkedInListsCaption", resourceCulture);
            }
        }
        
        internal static string searchMarkedInListsElementsViewContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("searchMarkedInListsElementsViewContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string SearchMarkedInListsFailedMessage {
            get {
                return ResourceManager.GetString("SearchMarkedInListsFailedMessage", resourceCulture);
            }
        }
        
        internal static string SearchMarkedInListsFailedTitle {
            get {
                return ResourceManager.GetString("SearchMarkedInListsFailedTitle", resourceCulture);
            }
        }
        
        internal static string SearchMarkedItemsInListsMenuText {
            get {
                return ResourceManager.GetString("SearchMarkedItemsInListsMenuText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SearchPortfolioNext {
            get {
                object obj = ResourceManager.GetObject("SearchPortfolioNext", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SearchPortfolioPrevious {
            get {
                object obj = ResourceManager.GetObject("SearchPortfolioPrevious", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string searchToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("searchToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string selectAllElementsListContextToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("selectAllElementsListContextToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string showAllSubListsToolStripMenuItem_Text {
            get {
                return ResourceManager.GetString("showAllSubListsToolStripMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string SortFailedMessage {
            get {
                return ResourceManager.GetString("SortFailedMessage", resourceCulture);
            }
        }
        
        internal static string SortFailedTitle {
            get {
                return ResourceManager.GetString("SortFailedTitle", resourceCulture);
            }
        }
        
        internal static string sortListsContextMenuItem_Text {
            get {
                return ResourceManager.GetString("sortListsContextMenuItem.Text", resourceCulture);
            }
        }
        
        internal static string TooManyUniqueMarkedItems {
            get {
                return ResourceManager.GetString("TooManyUniqueMarkedItems", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Unlock {
            get {
                object obj = ResourceManager.GetObject("Unlock", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
